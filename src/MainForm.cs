/*
 * Runs a serial terminal window: bytes from the port are drawn into a text box and can also go to
 * a log file, while typed keys and commands defined in an INI file are written back to the port.
 * The constructor reads settings and command sections from the INI file, builds the Commands menu
 * and opens the port through OpenPort; every settings menu handler also calls OpenPort to reopen
 * the port with one value changed. Received data arrives on a serial pool thread in
 * ComPort_DataReceived and reaches the UI thread through Log, WriteLogFile and the Invoke helpers.
 * Binary and semi-text modes buffer output in _curLine and flush it from an idle timer, while the
 * text modes redraw the current line in place. In display mode 4 the handler watches for the
 * configured prompt and startup strings, which pace the comma-separated commands queued in
 * _commands and drive reading and rewriting the device's network settings through a TCPIP dialog.
 * Settings are written back to the INI file when the form closes.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO.Ports;

namespace EZTerm
{
    public class MainForm : System.Windows.Forms.Form
    {
		/// <summary>
		/// Pending action for CommandTimer_Tick: Next_CMD sends the next queued command, CR_CMD
		/// writes a single 0xA byte, and Null_CMD does nothing.
		/// </summary>
		private enum CommandType
		{
			Null_CMD, Next_CMD, CR_CMD
		}

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.TextBox LogTB;
		private System.Windows.Forms.MenuItem PortMenu;
		private System.Windows.Forms.MenuItem BPSMenu;
		private System.Windows.Forms.MenuItem ParityMenu;
		private System.Windows.Forms.MenuItem StopBitsMenu;
		private System.Windows.Forms.MenuItem ModeMenu;
		private System.Windows.Forms.MenuItem LogFileMenu;
		private System.Windows.Forms.MenuItem Com1MI;
		private System.Windows.Forms.MenuItem Com2MI;
		private System.Windows.Forms.MenuItem Com3MI;
		private System.Windows.Forms.MenuItem Com4MI;
		private System.Windows.Forms.MenuItem Com5MI;
		private System.Windows.Forms.MenuItem Com6MI;
		private System.Windows.Forms.MenuItem Com7MI;
		private System.Windows.Forms.MenuItem Com8MI;
		private System.Windows.Forms.MenuItem Com9MI;
		private System.Windows.Forms.MenuItem Com10MI;
		private System.Windows.Forms.MenuItem BPS1200MI;
		private System.Windows.Forms.MenuItem BPS2400MI;
		private System.Windows.Forms.MenuItem BPS4800MI;
		private System.Windows.Forms.MenuItem BPS9600MI;
		private System.Windows.Forms.MenuItem BPS19200MI;
		private System.Windows.Forms.MenuItem BPS38400MI;
		private System.Windows.Forms.MenuItem BPSotherMI;
		private System.Windows.Forms.MenuItem OddMI;
		private System.Windows.Forms.MenuItem EvenMI;
		private System.Windows.Forms.MenuItem NoneMI;
		private System.Windows.Forms.MenuItem SB1MI;
		private System.Windows.Forms.MenuItem SB15MI;
		private System.Windows.Forms.MenuItem SB2MI;
		private System.Windows.Forms.MenuItem BinaryMI;
		private System.Windows.Forms.MenuItem TextMI;
		private System.Windows.Forms.MenuItem StartMI;
		private System.Windows.Forms.MenuItem StopMI;
		private System.Windows.Forms.MenuItem RS232MI;
		private System.Windows.Forms.MenuItem RS485MI;
		private System.Windows.Forms.MenuItem DataBitsMenu;
		private System.Windows.Forms.MenuItem DB7MI;
		private System.Windows.Forms.MenuItem DB8MI;
		private System.Windows.Forms.MenuItem DB6MI;
		private System.Windows.Forms.MenuItem DB5MI;
		private System.Windows.Forms.MenuItem ClearScreenMI;
		private System.Windows.Forms.MenuItem NewLineDelayMI;
		private System.Windows.Forms.MenuItem ModeSeparatorMI;
		private System.Windows.Forms.MenuItem LogFileSeparatorMI;
		private System.Windows.Forms.MenuItem NewLineSequenceMI;

		/// <summary>
		/// Serial settings in effect. OpenPort overwrites each of them with the value it applies,
		/// and MainForm_Closed saves them back to the INI file.
		/// </summary>
		private short _commPort = 1;
        private char _parity = 'E';
        private int _bps = 9600;
        private int _dataBits = 8;
        private double _stopBits = 1;
        /// <summary>
        /// Kept for the RS232/RS485 menu ticks and the saved CommsMode value; OpenPort does not
        /// pass it to ComPort.
        /// </summary>
        private bool _rs485Mode;
		/// <summary>
		/// Set by a TCPIP_PARS command. While it is true, lines received in mode 4 are scanned for
		/// netmask=, DHCP=, ipaddr=, DNS= and serverip=, and the next prompt seen with an empty
		/// queue opens the TCPIP dialog.
		/// </summary>
		private bool _settingTCPIP;
		/// <summary>
		/// Position in LogTB where the line now being received began; text-mode redraws select from
		/// here, so a backspace can overwrite characters already shown.
		/// </summary>
		private int _curLineStart;

		/// <summary>
		/// Length of LogTB's text after the last write; each new line copies it into _curLineStart.
		/// </summary>
		private int _logLen;
		/// <summary>
		/// The CR or LF that ended the last line in the text modes, or 0 after the second of a pair.
		/// </summary>
		private int _lineEnd;

		/// <summary>
		/// 1 binary, 2 semi-text, 3 text, 4 text with A9M2410 prompt handling. Values up to 2 go
		/// through ShowBinaryChar; 3 and above go through the line editor in ComPort_DataReceived.
		/// </summary>
		private int _displayMode = 3;
		/// <summary>
		/// Set by InvokeCommand and acted on once by CommandTimer_Tick.
		/// </summary>
		private CommandType _command = CommandType.Null_CMD;
		/// <summary>
		/// True from the moment a command is sent until an LF is received. While it is true, prompt
		/// matches in mode 4 are ignored, so each queued command waits for the device's reply line
		/// before a prompt can release the next one.
		/// </summary>
		private bool _commandSent;

		private CINIFile _iniFile;

		// display parms
		private string _curLine = "";
		/// <summary>
		/// Commands still to send, separated by commas; NextCommand removes the first. While this
		/// is non-empty, a new MACRO command refuses to start.
		/// </summary>
		private string _commands = "";
		/// <summary>
		/// Read chunk for the receive loop; each pass reads at most 8192 bytes.
		/// </summary>
		private byte [] RxBuff = new byte [8192];
		/// <summary>
		/// True while a quoted run of digits or printable characters is open in the binary modes.
		/// The closing quote is added when a byte outside the run arrives, when a long line is
		/// flushed, or when the idle timer fires.
		/// </summary>
		private bool _rxingNums;

		// logging
		private System.IO.StreamWriter _logFile;

		// timers
		private int _newLineDelay = 100;

		// new line character sequence detection
		private int _char1 = -1;
		private int _char2 = -1;
		private int _char3 = -1;
		private int _char4 = -1;
		/// <summary>
		/// The last four bytes received, newest in _lastChar1. They are compared with
		/// _char1.._char4, where -1 marks an unused slot, to break lines in the binary modes.
		/// </summary>
		private int _lastChar1 = -1;
		private int _lastChar2 = -1;
		private int _lastChar3 = -1;
		private int _lastChar4 = -1;

		// detecting the A9M2410 boot process
		private bool _developerEnabled;
		/// <summary>
		/// Text that, at the start of a received line in mode 4, counts as the device's prompt.
		/// </summary>
		private string _prompt = "";
		/// <summary>
		/// Text that, at the start of a received line in mode 4, triggers writing a single 0xA
		/// byte.
		/// </summary>
		private string _startup = "";
		/// <summary>
		/// Network values read from printenv output, then edited in the TCPIP dialog.
		/// </summary>
		private string _netmask = "";
		private string _dhcp = "";
		private string _ipAddress = "";
		private string _dns = "";
		private string _serverAddress = "";
		/// <summary>
		/// Set when closing starts, so the serial handlers stop marshalling work to the form.
		/// </summary>
		private bool _closing;
        private System.Windows.Forms.MenuItem CommandsMenu;
        private System.Windows.Forms.Timer CommandTimer;
        private System.Windows.Forms.MenuItem A9M2410MI;
        private System.Windows.Forms.Timer IncomingTimer;
        private IContainer components;
        private System.IO.Ports.SerialPort ComPort;
		private System.Windows.Forms.MenuItem SemiTextMI;

        /// <summary>
        /// Loads settings from the named file under \EZServerCE\EZTerm\, applies the developer
        /// lockdown, builds the Commands menu and opens the port. The numeric values are parsed
        /// with Convert, so the Parameters section must hold parseable numbers.
        /// </summary>
        public MainForm(string IniFileName)
        {
            InitializeComponent();
            // get parameters
            _iniFile = new CINIFile("\\EZServerCE\\EZTerm\\" + IniFileName);
            _iniFile.GoToSection("Parameters");
            _commPort = Convert.ToInt16(_iniFile.GetValue("CommPort"));
            _bps = Convert.ToInt32(_iniFile.GetValue("BPS"));
            // Convert.ToChar accepts only a one-character string, so Parity must be a single
            // letter; OpenPort maps E, O and N.
            _parity = Convert.ToChar(_iniFile.GetValue("Parity").ToUpper());
            _dataBits = Convert.ToInt32(_iniFile.GetValue("DataBits"));
            _stopBits = Convert.ToDouble(_iniFile.GetValue("StopBits"));
            _rs485Mode = _iniFile.GetValue("CommsMode") == "RS485";
            _newLineDelay = Convert.ToInt32(_iniFile.GetValue("NewLineDelay"));
            // A delay below 10 ms read from the file is raised to 10. The menu setter applies no
            // such limit.
            if (_newLineDelay < 10)
            {
                _newLineDelay = 10;
            }
            _displayMode = Convert.ToInt32(_iniFile.GetValue("DisplayMode"));
            _developerEnabled = _iniFile.GetValue("Developer") == "RalvaTo Only";
            // Ticks the mode item for the value read from the file; this runs before the lockdown
            // below can change _displayMode.
            if (_displayMode == 1) { BinaryMI.Checked = true; }
            else if (_displayMode == 2) { SemiTextMI.Checked = true; }
            else if (_displayMode == 3) { TextMI.Checked = true; }
            else if (_displayMode == 4) { A9M2410MI.Checked = true; }
            _prompt = _iniFile.GetValue("Prompt");
            _startup = _iniFile.GetValue("Startup");

            // Without developer access the port is forced to 38400 bps, 8 data bits, no parity,
            // one stop bit, RS232 and display mode 4, and the menus that could change these are
            // hidden.
            if (!_developerEnabled)
            {
                _bps = 38400;
                _parity = 'N';
                _dataBits = 8;
                _stopBits = 1;
                _displayMode = 4;
                _rs485Mode = false;
                // no menu stuff
                BPSMenu.Visible = false;
                DataBitsMenu.Visible = false;
                ParityMenu.Visible = false;
                StopBitsMenu.Visible = false;
                ModeMenu.Visible = false;
                LogFileMenu.Visible = false;
            }

            // fill commands menu
            string sections = "";
			// sections receives the section names separated by zero characters, and len is the
			// length to scan. For example "Parameters\0F1\0\0" yields Parameters, F1 and an empty
			// segment that is skipped.
			int len = _iniFile.GetSections(ref sections);
			int p = 0;
			int pStart = 0;
			// Each pass scans from pStart to the next zero or to len, so the last name needs no
			// trailing zero.
			while (pStart < len)
			{
				// move to next zero byte
				for (p = pStart; p < len && sections[p] != 0; ++p) ;
				if (p > pStart)
				{
					// got a non-zero section name
					string sectionName = sections.Substring(pStart, p - pStart);
					// Application and Parameters hold settings, not commands. Any other section
					// appears in the menu only if it has a non-empty name value.
					if (sectionName != "Application" && sectionName != "Parameters")
					{
						_iniFile.GoToSection(sectionName);
						// get the name of the menu item so there can be a sensible name in the menu
						string mName = _iniFile.GetValue("name");
						if (mName.Length > 0)
						{
							// The menu text is 'Section - name'; CommandClick recovers the section
							// from the part before ' - '.
							mName = sectionName + " - " + mName;
							MenuItem mi = new MenuItem(mName, new System.EventHandler(CommandClick));
							CommandsMenu.MenuItems.Add(mi);
						}
					}
				}

				// move past this segment
				pStart = p + 1;
			}

            // Also sets the menu ticks. If the port fails to open, the form still runs with the
            // port closed.
            OpenPort(_commPort, _bps, _dataBits, _parity, _stopBits, _rs485Mode);
        }

        /// <summary>
        /// A command has been selected from the menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandClick(object sender, System.EventArgs e)
        {
            // Takes the text before the first ' - ', so 'Ctrl-F2 - Reset' gives section 'Ctrl-F2'.
            // The constructor builds every item in this menu with that separator.
            MenuItem mi = (MenuItem)sender;
            string cmd = mi.Text;
            int p = cmd.IndexOf(" - ");
            cmd = cmd.Substring(0, p).Trim();

            if (cmd.Length > 0)
            {
                ProcessCommand(cmd);
            }
        }

        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The log file is closed before the components are released, whichever way Dispose is
			// called.
			CloseLogFile();
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.LogTB = new System.Windows.Forms.TextBox();
            this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this.PortMenu = new System.Windows.Forms.MenuItem();
            this.Com1MI = new System.Windows.Forms.MenuItem();
            this.Com2MI = new System.Windows.Forms.MenuItem();
            this.Com3MI = new System.Windows.Forms.MenuItem();
            this.Com4MI = new System.Windows.Forms.MenuItem();
            this.Com5MI = new System.Windows.Forms.MenuItem();
            this.Com6MI = new System.Windows.Forms.MenuItem();
            this.Com7MI = new System.Windows.Forms.MenuItem();
            this.Com8MI = new System.Windows.Forms.MenuItem();
            this.Com9MI = new System.Windows.Forms.MenuItem();
            this.Com10MI = new System.Windows.Forms.MenuItem();
            this.BPSMenu = new System.Windows.Forms.MenuItem();
            this.BPS1200MI = new System.Windows.Forms.MenuItem();
            this.BPS2400MI = new System.Windows.Forms.MenuItem();
            this.BPS4800MI = new System.Windows.Forms.MenuItem();
            this.BPS9600MI = new System.Windows.Forms.MenuItem();
            this.BPS19200MI = new System.Windows.Forms.MenuItem();
            this.BPS38400MI = new System.Windows.Forms.MenuItem();
            this.BPSotherMI = new System.Windows.Forms.MenuItem();
            this.DataBitsMenu = new System.Windows.Forms.MenuItem();
            this.DB5MI = new System.Windows.Forms.MenuItem();
            this.DB6MI = new System.Windows.Forms.MenuItem();
            this.DB7MI = new System.Windows.Forms.MenuItem();
            this.DB8MI = new System.Windows.Forms.MenuItem();
            this.ParityMenu = new System.Windows.Forms.MenuItem();
            this.OddMI = new System.Windows.Forms.MenuItem();
            this.EvenMI = new System.Windows.Forms.MenuItem();
            this.NoneMI = new System.Windows.Forms.MenuItem();
            this.StopBitsMenu = new System.Windows.Forms.MenuItem();
            this.SB1MI = new System.Windows.Forms.MenuItem();
            this.SB15MI = new System.Windows.Forms.MenuItem();
            this.SB2MI = new System.Windows.Forms.MenuItem();
            this.ModeMenu = new System.Windows.Forms.MenuItem();
            this.BinaryMI = new System.Windows.Forms.MenuItem();
            this.SemiTextMI = new System.Windows.Forms.MenuItem();
            this.TextMI = new System.Windows.Forms.MenuItem();
            this.A9M2410MI = new System.Windows.Forms.MenuItem();
            this.ModeSeparatorMI = new System.Windows.Forms.MenuItem();
            this.RS232MI = new System.Windows.Forms.MenuItem();
            this.RS485MI = new System.Windows.Forms.MenuItem();
            this.LogFileMenu = new System.Windows.Forms.MenuItem();
            this.StartMI = new System.Windows.Forms.MenuItem();
            this.StopMI = new System.Windows.Forms.MenuItem();
            this.LogFileSeparatorMI = new System.Windows.Forms.MenuItem();
            this.ClearScreenMI = new System.Windows.Forms.MenuItem();
            this.NewLineDelayMI = new System.Windows.Forms.MenuItem();
            this.CommandsMenu = new System.Windows.Forms.MenuItem();
            this.CommandTimer = new System.Windows.Forms.Timer(this.components);
            this.IncomingTimer = new System.Windows.Forms.Timer(this.components);
            this.ComPort = new System.IO.Ports.SerialPort(this.components);
            this.NewLineSequenceMI = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // LogTB
            // 
            this.LogTB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LogTB.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LogTB.Location = new System.Drawing.Point(0, 0);
            this.LogTB.Multiline = true;
            this.LogTB.Name = "LogTB";
            this.LogTB.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.LogTB.Size = new System.Drawing.Size(941, 565);
            this.LogTB.TabIndex = 1;
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.PortMenu);
            this.mainMenu1.MenuItems.Add(this.BPSMenu);
            this.mainMenu1.MenuItems.Add(this.DataBitsMenu);
            this.mainMenu1.MenuItems.Add(this.ParityMenu);
            this.mainMenu1.MenuItems.Add(this.StopBitsMenu);
            this.mainMenu1.MenuItems.Add(this.ModeMenu);
            this.mainMenu1.MenuItems.Add(this.LogFileMenu);
            this.mainMenu1.MenuItems.Add(this.CommandsMenu);
            // 
            // PortMenu
            // 
            this.PortMenu.Index = 0;
            this.PortMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.Com1MI,
            this.Com2MI,
            this.Com3MI,
            this.Com4MI,
            this.Com5MI,
            this.Com6MI,
            this.Com7MI,
            this.Com8MI,
            this.Com9MI,
            this.Com10MI});
            this.PortMenu.Text = "Port";
            // 
            // Com1MI
            // 
            this.Com1MI.Index = 0;
            this.Com1MI.Text = "COM1";
            this.Com1MI.Click += new System.EventHandler(this.Com1MI_Click);
            // 
            // Com2MI
            // 
            this.Com2MI.Index = 1;
            this.Com2MI.Text = "COM2";
            this.Com2MI.Click += new System.EventHandler(this.Com2MI_Click);
            // 
            // Com3MI
            // 
            this.Com3MI.Index = 2;
            this.Com3MI.Text = "COM3";
            this.Com3MI.Click += new System.EventHandler(this.Com3MI_Click);
            // 
            // Com4MI
            // 
            this.Com4MI.Index = 3;
            this.Com4MI.Text = "COM4";
            this.Com4MI.Click += new System.EventHandler(this.Com4MI_Click);
            // 
            // Com5MI
            // 
            this.Com5MI.Index = 4;
            this.Com5MI.Text = "COM5";
            this.Com5MI.Click += new System.EventHandler(this.Com5MI_Click);
            // 
            // Com6MI
            // 
            this.Com6MI.Index = 5;
            this.Com6MI.Text = "COM6";
            this.Com6MI.Click += new System.EventHandler(this.Com6MI_Click);
            // 
            // Com7MI
            // 
            this.Com7MI.Index = 6;
            this.Com7MI.Text = "COM7";
            this.Com7MI.Click += new System.EventHandler(this.Com7MI_Click);
            // 
            // Com8MI
            // 
            this.Com8MI.Index = 7;
            this.Com8MI.Text = "COM8";
            this.Com8MI.Click += new System.EventHandler(this.Com8MI_Click);
            // 
            // Com9MI
            // 
            this.Com9MI.Index = 8;
            this.Com9MI.Text = "COM9";
            this.Com9MI.Click += new System.EventHandler(this.Com9MI_Click);
            // 
            // Com10MI
            // 
            this.Com10MI.Index = 9;
            this.Com10MI.Text = "COM10";
            this.Com10MI.Click += new System.EventHandler(this.Com10MI_Click);
            // 
            // BPSMenu
            // 
            this.BPSMenu.Index = 1;
            this.BPSMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.BPS1200MI,
            this.BPS2400MI,
            this.BPS4800MI,
            this.BPS9600MI,
            this.BPS19200MI,
            this.BPS38400MI,
            this.BPSotherMI});
            this.BPSMenu.Text = "BPS";
            // 
            // BPS1200MI
            // 
            this.BPS1200MI.Index = 0;
            this.BPS1200MI.Text = "1200";
            this.BPS1200MI.Click += new System.EventHandler(this.BPS1200MI_Click);
            // 
            // BPS2400MI
            // 
            this.BPS2400MI.Index = 1;
            this.BPS2400MI.Text = "2400";
            this.BPS2400MI.Click += new System.EventHandler(this.BPS2400MI_Click);
            // 
            // BPS4800MI
            // 
            this.BPS4800MI.Index = 2;
            this.BPS4800MI.Text = "4800";
            this.BPS4800MI.Click += new System.EventHandler(this.BPS4800MI_Click);
            // 
            // BPS9600MI
            // 
            this.BPS9600MI.Index = 3;
            this.BPS9600MI.Text = "9600";
            this.BPS9600MI.Click += new System.EventHandler(this.BPS9600MI_Click);
            // 
            // BPS19200MI
            // 
            this.BPS19200MI.Index = 4;
            this.BPS19200MI.Text = "19200";
            this.BPS19200MI.Click += new System.EventHandler(this.BPS19200MI_Click);
            // 
            // BPS38400MI
            // 
            this.BPS38400MI.Index = 5;
            this.BPS38400MI.Text = "38400";
            this.BPS38400MI.Click += new System.EventHandler(this.BPS38400MI_Click);
            // 
            // BPSotherMI
            // 
            this.BPSotherMI.Index = 6;
            this.BPSotherMI.Text = "other...";
            this.BPSotherMI.Click += new System.EventHandler(this.BPSotherMI_Click);
            // 
            // DataBitsMenu
            // 
            this.DataBitsMenu.Index = 2;
            this.DataBitsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.DB5MI,
            this.DB6MI,
            this.DB7MI,
            this.DB8MI});
            this.DataBitsMenu.Text = "Data Bits";
            // 
            // DB5MI
            // 
            this.DB5MI.Index = 0;
            this.DB5MI.Text = "5";
            this.DB5MI.Click += new System.EventHandler(this.DB5MI_Click);
            // 
            // DB6MI
            // 
            this.DB6MI.Index = 1;
            this.DB6MI.Text = "6";
            this.DB6MI.Click += new System.EventHandler(this.DB6MI_Click);
            // 
            // DB7MI
            // 
            this.DB7MI.Index = 2;
            this.DB7MI.Text = "7";
            this.DB7MI.Click += new System.EventHandler(this.DB7MI_Click);
            // 
            // DB8MI
            // 
            this.DB8MI.Index = 3;
            this.DB8MI.Text = "8";
            this.DB8MI.Click += new System.EventHandler(this.DB8MI_Click);
            // 
            // ParityMenu
            // 
            this.ParityMenu.Index = 3;
            this.ParityMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.OddMI,
            this.EvenMI,
            this.NoneMI});
            this.ParityMenu.Text = "Parity";
            // 
            // OddMI
            // 
            this.OddMI.Index = 0;
            this.OddMI.Text = "Odd";
            this.OddMI.Click += new System.EventHandler(this.OddMI_Click);
            // 
            // EvenMI
            // 
            this.EvenMI.Index = 1;
            this.EvenMI.Text = "Even";
            this.EvenMI.Click += new System.EventHandler(this.EvenMI_Click);
            // 
            // NoneMI
            // 
            this.NoneMI.Index = 2;
            this.NoneMI.Text = "None";
            this.NoneMI.Click += new System.EventHandler(this.NoneMI_Click);
            // 
            // StopBitsMenu
            // 
            this.StopBitsMenu.Index = 4;
            this.StopBitsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.SB1MI,
            this.SB15MI,
            this.SB2MI});
            this.StopBitsMenu.Text = "Stop  bits";
            // 
            // SB1MI
            // 
            this.SB1MI.Index = 0;
            this.SB1MI.Text = "1";
            this.SB1MI.Click += new System.EventHandler(this.SB1MI_Click);
            // 
            // SB15MI
            // 
            this.SB15MI.Index = 1;
            this.SB15MI.Text = "1.5";
            this.SB15MI.Click += new System.EventHandler(this.SB15MI_Click);
            // 
            // SB2MI
            // 
            this.SB2MI.Index = 2;
            this.SB2MI.Text = "2";
            this.SB2MI.Click += new System.EventHandler(this.SB2MI_Click);
            // 
            // ModeMenu
            // 
            this.ModeMenu.Index = 5;
            this.ModeMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.BinaryMI,
            this.SemiTextMI,
            this.TextMI,
            this.A9M2410MI,
            this.ModeSeparatorMI,
            this.RS232MI,
            this.RS485MI});
            this.ModeMenu.Text = "Mode";
            // 
            // BinaryMI
            // 
            this.BinaryMI.Index = 0;
            this.BinaryMI.Text = "Binary";
            this.BinaryMI.Click += new System.EventHandler(this.BinaryMI_Click);
            // 
            // SemiTextMI
            // 
            this.SemiTextMI.Index = 1;
            this.SemiTextMI.Text = "Semi-Text";
            this.SemiTextMI.Click += new System.EventHandler(this.SemiTextMI_Click);
            // 
            // TextMI
            // 
            this.TextMI.Index = 2;
            this.TextMI.Text = "Text";
            this.TextMI.Click += new System.EventHandler(this.TextMI_Click);
            // 
            // A9M2410MI
            // 
            this.A9M2410MI.Index = 3;
            this.A9M2410MI.Text = "A9M2410";
            this.A9M2410MI.Click += new System.EventHandler(this.A9M2410MI_Click);
            // 
            // ModeSeparatorMI
            // 
            this.ModeSeparatorMI.Index = 4;
            this.ModeSeparatorMI.Text = "-";
            // 
            // RS232MI
            // 
            this.RS232MI.Index = 5;
            this.RS232MI.Text = "RS232";
            this.RS232MI.Click += new System.EventHandler(this.RS232MI_Click);
            // 
            // RS485MI
            // 
            this.RS485MI.Index = 6;
            this.RS485MI.Text = "RS485";
            this.RS485MI.Click += new System.EventHandler(this.RS485MI_Click);
            // 
            // LogFileMenu
            // 
            this.LogFileMenu.Index = 6;
            this.LogFileMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.StartMI,
            this.StopMI,
            this.LogFileSeparatorMI,
            this.ClearScreenMI,
            this.NewLineDelayMI,
            this.NewLineSequenceMI});
            this.LogFileMenu.Text = "Log file";
            // 
            // StartMI
            // 
            this.StartMI.Index = 0;
            this.StartMI.Text = "Start";
            this.StartMI.Click += new System.EventHandler(this.StartMI_Click);
            // 
            // StopMI
            // 
            this.StopMI.Index = 1;
            this.StopMI.Text = "Stop";
            this.StopMI.Click += new System.EventHandler(this.StopMI_Click);
            // 
            // LogFileSeparatorMI
            // 
            this.LogFileSeparatorMI.Index = 2;
            this.LogFileSeparatorMI.Text = "-";
            // 
            // ClearScreenMI
            // 
            this.ClearScreenMI.Index = 3;
            this.ClearScreenMI.Text = "Clear screen";
            this.ClearScreenMI.Click += new System.EventHandler(this.ClearScreenMI_Click);
            // 
            // NewLineDelayMI
            // 
            this.NewLineDelayMI.Index = 4;
            this.NewLineDelayMI.Text = "New Line delay...";
            this.NewLineDelayMI.Click += new System.EventHandler(this.NewLineDelayMI_Click);
            // 
            // CommandsMenu
            // 
            this.CommandsMenu.Index = 7;
            this.CommandsMenu.Text = "Commands";
            // 
            // CommandTimer
            // 
            this.CommandTimer.Tick += new System.EventHandler(this.CommandTimer_Tick);
            // 
            // IncomingTimer
            // 
            this.IncomingTimer.Tick += new System.EventHandler(this.IncomingTimer_Tick);
            // 
            // ComPort
            // 
            this.ComPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.ComPort_DataReceived);
            this.ComPort.ErrorReceived += new System.IO.Ports.SerialErrorReceivedEventHandler(this.ComPort_ErrorReceived);
            // 
            // NewLineSequenceMI
            // 
            this.NewLineSequenceMI.Index = 5;
            this.NewLineSequenceMI.Text = "New line sequende...";
            this.NewLineSequenceMI.Click += new System.EventHandler(this.NewLineSequenceMI_Click);
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(941, 565);
            this.Controls.Add(this.LogTB);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.Name = "MainForm";
            this.Text = "EZTerm";
            this.Closed += new System.EventHandler(this.MainForm_Closed);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MainForm_KeyPress);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string [] args) 
		{
			// The first argument names the INI file; without one, EZTerm.ini is used.
			Application.Run(new MainForm(args.Length > 0 ? args [0] : "EZTerm.ini"));
		}

		/// <summary>
		/// Maps a nibble 0..15 to an upper-case hex digit; for example, 11 gives 'B'.
		/// </summary>
		private char ToHexChar(byte b)
		{
			if (b < 10)
			{
				return (char)('0' + b);
			}
			else
			{
				return (char)('A' + (b - 10));
			}
		}

		/// <summary>
		/// Renders one byte into _curLine for display modes 1 and 2. Mode 1 quotes runs of ASCII
		/// digits, mode 2 quotes runs of printable ASCII, and every other byte becomes two hex
		/// digits and a space.
		/// </summary>
		private void ShowBinaryChar(byte b)
		{
			// add new line when sequence matches chosen sequence
			_lastChar4 = _lastChar3;
			_lastChar3 = _lastChar2;
			_lastChar2 = _lastChar1;
			_lastChar1 = b;
			// Each clause matches a sequence of one to four bytes: the set _char fields form a
			// prefix and the unused ones are -1. The match is tested after b joins the history, so
			// the line break goes before b's own rendering. With sequence 0D 0A, bytes 41 0D 0A in
			// mode 1 show '41 0D ' and then a new line starting '0A '.
			if ((_char1 >= 0 && _char1 == _lastChar1 && _char2 < 0 && _char3 < 0 && _char4 < 0)
				|| (_char1 >= 0 && _char1 == _lastChar2 && _char2 >= 0 && _char2 == _lastChar1 && _char3 < 0 && _char4 < 0)
				|| (_char1 >= 0 && _char1 == _lastChar3 && _char2 >= 0 && _char2 == _lastChar2 && _char3 >= 0 && _char3 == _lastChar1 && _char4 < 0)
				|| (_char1 >= 0 && _char1 == _lastChar4 && _char2 >= 0 && _char2 == _lastChar3 && _char3 >= 0 && _char3 == _lastChar2 && _char4 >= 0 && _char4 == _lastChar1))
			{
				_curLine += "\r\n";
			}

			// For example, mode 1 with bytes 31 32 41 gives '"12" 41 ': the quote opens at the
			// first digit and closes before the hex byte.
			if ((_displayMode == 1 && b >= 0x30 && b <= 0x39)
				|| (_displayMode == 2 && b >= 0x20 && b <= 0x7E))
			{
				// output a number
				if (!_rxingNums)
				{
					_curLine += "\"";
					_rxingNums = true;
				}
				_curLine += (char) b;
			}
			else
			{
				// change from number mode?
				if (_rxingNums)
				{
					_curLine += "\" ";
					_rxingNums = false;
				}
				// High nibble first, so 0x3C shows as '3C'.
				_curLine += ToHexChar((byte)(b >> 4));
				_curLine += ToHexChar((byte)(b & 0xF));
				_curLine += ' ';
			}
		}

		/// <summary>
		/// Removes the first comma-separated command from _commands and writes it with a trailing
		/// LF; for example, 'a,b,' sends 'a' and leaves 'b,'. Further commands go out when a later
		/// prompt is seen in mode 4.
		/// </summary>
		private void NextCommand()
		{
			int p = _commands.IndexOf(',');
			if (p < 0)
			{
				p = _commands.Length;
			}
			string cmd = _commands.Substring(0, p);
			// With no comma, p equals the length, so the whole queue is taken and the queue
			// becomes empty.
			if (_commands.Length > p)
			{
				_commands = _commands.Substring(p + 1);
			}
			else
			{
				_commands = "";
			}

			// custom commands
			if (cmd == "setdatetime")
			{
				// do it
				System.DateTime CurDt = System.DateTime.Now;
				// Builds 'date ' followed by two-digit month, day, hour and minute, the four-digit
				// year, a dot and two-digit seconds, all from local time.
				cmd = "date " + 
					CurDt.Month.ToString("00") + CurDt.Day.ToString("00") + CurDt.Hour.ToString("00") + CurDt.Minute.ToString("00") +
					CurDt.Year.ToString("0000") + "." + CurDt.Second.ToString("00");
			}

			// convert to buffer and send
			_commandSent = true;
			// Each char is cut to its low byte, and one extra slot holds the 0xA terminator.
			byte [] buff = new byte [cmd.Length + 1];
			for (p = 0; p < cmd.Length; ++p)
			{
				buff [p] = (byte) cmd [p];
			}
			buff [p] = 0xA;
			// A port that failed to open stays closed: nothing is sent.
			if (ComPort.IsOpen)
			{
				ComPort.Write(buff, 0, buff.Length);
			}
		}

		/// <summary>
		/// Forwards each typed character to the port as its low byte. Marking the key handled keeps
		/// it out of LogTB, so the screen shows only what comes back from the port.
		/// </summary>
		private void MainForm_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
            // send key to serial port
            byte[] buff = new byte[1];
            buff[0] = (byte) e.KeyChar;
            if (ComPort.IsOpen)
            {
                ComPort.Write(buff, 0, buff.Length);
            }
			e.Handled = true;
		}

		/// <summary>
		/// Does nothing when no log is open. Setting the field to null stops WriteLogFile from
		/// writing after the close.
		/// </summary>
		private void CloseLogFile()
		{
			if (_logFile != null)
			{
				_logFile.Close();
				_logFile = null;
			}
		}

		private void WriteLogFile(string s)
		{
			// DataReceived runs on a pool thread: the file is written on the UI thread, where it is
			// also opened and closed.
			Invoke(new EventHandler(delegate
			{
				// Checked on the UI thread, so a log closed between the call and the write is
				// skipped.
				if (_logFile != null)
				{
					_logFile.WriteLine(s);
				}
			}
			));
		}

		/// <summary>
		/// Turns F1..F12 into section names such as 'F5' or 'Ctrl-F5'; only one prefix is used,
		/// with Alt taking precedence over Ctrl and Ctrl over Shift. A modifier held with a
		/// non-function key gives 'Alt-', 'Ctrl-' or 'Shift-' alone, and that name is still looked
		/// up.
		/// </summary>
		private void MainForm_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			string key = "";

			if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12)
			{
				// Keys.F1..F12 are consecutive values, so F3 gives 3.
				key = "F" + (e.KeyCode - Keys.F1 + 1);
			}

			if (e.Alt)
			{
				key = "Alt-" + key;
			}
			else if (e.Control)
			{
				key = "Ctrl-" + key;
			}
			else if (e.Shift)
			{
				key = "Shift-" + key;
			}
			if (key == "")
			{
				return;
			}

			ProcessCommand(key);
		}

		/// <summary>
		/// Runs the INI section named Section according to its Type: MACRO, STARTLOG, STOPLOG,
		/// TCPIP_PARS or DATETIME, compared case-insensitively. Any other type does nothing after
		/// the optional confirmation.
		/// </summary>
		private void ProcessCommand(string Section)
		{
			_iniFile.GoToSection(Section);
			string type = _iniFile.GetValue("Type");
			// A macro is refused while earlier commands are still queued, and no message is shown.
			if (type.ToUpper() == "MACRO" && _commands.Length > 0)
			{
				// Busy
				return;
			}
			string name = _iniFile.GetValue("Name");
			string confirm = _iniFile.GetValue("Confirm");
			if (confirm.ToUpper() == "Y" && MessageBox.Show(this, "Are you sure you want to '" + name + "' ?", "EZTerm", 
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
			{
				// Cancelled
				return;
			}

			if (type.ToUpper() == "MACRO")
			{
				// start sending macro commands
				string macroSec = _iniFile.GetValue("Macro");
				// The Macro value names another section, whose text becomes the comma-separated
				// queue. Only the first command goes out now.
				_commands = _iniFile.GetSection(macroSec);
				if (_commands.Length > 0)
				{
					NextCommand();
				}
			}
			else if (type.ToUpper() == "STARTLOG")
			{
				// start logging to file
				CloseLogFile();

				// Same steps as the Log file > Start menu item.
				SaveFileDialog sfd = new SaveFileDialog();  
				sfd.InitialDirectory = "c:\\" ;
				sfd.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*" ;
				sfd.FilterIndex = 1 ;
				sfd.RestoreDirectory = true ;
				if (sfd.ShowDialog() == DialogResult.OK) 
				{
					_logFile = new StreamWriter(sfd.OpenFile());
					_logFile.Write("Logging started - ");
					_logFile.WriteLine(DateTime.Now);
				}
			}
			else if (type.ToUpper() == "STOPLOG")
			{
				CloseLogFile();
			}
			else if (type.ToUpper() == "TCPIP_PARS")
			{
				// extract boot parameters
				_settingTCPIP = true;
				// printenv is sent now. The key=value lines it prints are picked up in
				// ComPort_DataReceived, and the prompt that follows opens the TCPIP dialog. Mode 4
				// is set because that handling runs only in mode 4.
				_commands = "printenv,";
				_displayMode = 4;
				// Cleared so that values missing from the output show as empty in the dialog.
				_netmask = _dhcp = _ipAddress = _dns = _serverAddress = "";
				NextCommand();
			}
			else if (type.ToUpper() == "DATETIME")
			{
				// NextCommand replaces setdatetime with a date command built from the current
				// local time.
				_commands = "setdatetime,";
				NextCommand();
			}
		}

        /// <summary>
        /// Closes and reopens ComPort with the given settings, ticks the matching menu items and
        /// stores each value in its field, so a later menu change reuses the rest. A value with no
        /// matching item leaves that group unticked: parity other than E, O or N opens with no
        /// parity, stop bits other than 1, 1.5 or 2 open with one, and a baud rate not in the list
        /// ticks 'other...'.
        /// </summary>
        private bool OpenPort(short PortNo, int BPS, int DataBits, char NewParity, double NewStopBits, bool RS485Mode)
        {
            if (ComPort.IsOpen)
            {
                ComPort.Close();
            }

            // turn off the _Timer
            IncomingTimer.Enabled = false;

            // clear all menu items
            Com1MI.Checked = false;
            Com2MI.Checked = false;
            Com3MI.Checked = false;
            Com4MI.Checked = false;
            Com5MI.Checked = false;
            Com6MI.Checked = false;
            Com7MI.Checked = false;
            Com8MI.Checked = false;
            Com9MI.Checked = false;
            Com10MI.Checked = false;

            //  check the one that has been selected
            switch (PortNo)
            {
                case 1:
                    Com1MI.Checked = true;
                    break;
                case 2:
                    Com2MI.Checked = true;
                    break;
                case 3:
                    Com3MI.Checked = true;
                    break;
                case 4:
                    Com4MI.Checked = true;
                    break;
                case 5:
                    Com5MI.Checked = true;
                    break;
                case 6:
                    Com6MI.Checked = true;
                    break;
                case 7:
                    Com7MI.Checked = true;
                    break;
                case 8:
                    Com8MI.Checked = true;
                    break;
                case 9:
                    Com9MI.Checked = true;
                    break;
                case 10:
                    Com10MI.Checked = true;
                    break;
            }
            _commPort = PortNo;

            //  set BPS
            BPS1200MI.Checked = false;
            BPS2400MI.Checked = false;
            BPS4800MI.Checked = false;
            BPS9600MI.Checked = false;
            BPS19200MI.Checked = false;
            BPS38400MI.Checked = false;
            BPSotherMI.Checked = false;
            switch (BPS)
            {
                case 1200:
                    BPS1200MI.Checked = true;
                    break;
                case 2400:
                    BPS2400MI.Checked = true;
                    break;
                case 4800:
                    BPS4800MI.Checked = true;
                    break;
                case 9600:
                    BPS9600MI.Checked = true;
                    break;
                case 19200:
                    BPS19200MI.Checked = true;
                    break;
                case 38400:
                    BPS38400MI.Checked = true;
                    break;
                default:
                    BPSotherMI.Checked = true;
                    break;
            }
            _bps = BPS;

            //  set parity
            OddMI.Checked = false;
            EvenMI.Checked = false;
            NoneMI.Checked = false;
            Parity par = Parity.None;
            switch (NewParity)
            {
                case 'E':
                    EvenMI.Checked = true;
                    par = Parity.Even;
                    break;
                case 'O':
                    OddMI.Checked = true;
                    par = Parity.Odd;
                    break;
                case 'N':
                    NoneMI.Checked = true;
                    par = Parity.None;
                    break;
            }
            _parity = NewParity;

            //  set stopbits
            SB1MI.Checked = false;
            SB15MI.Checked = false;
            SB2MI.Checked = false;
            StopBits sb = StopBits.One;
            if (NewStopBits == 1.0)
            {
                SB1MI.Checked = true;
            }
            else if (NewStopBits == 1.5)
            {
                SB15MI.Checked = true;
                sb = StopBits.OnePointFive;
            }
            else if (NewStopBits == 2.0)
            {
                SB2MI.Checked = true;
                sb = StopBits.Two;
            }
            _stopBits = NewStopBits;

            //  set RS485
            RS485MI.Checked = false;
            RS232MI.Checked = false;
            if (RS485Mode)
            {
                RS485MI.Checked = true;
            }
            else
            {
                RS232MI.Checked = true;
            }
            _rs485Mode = RS485Mode;

            //  set data bits
            DB5MI.Checked = false;
            DB6MI.Checked = false;
            DB7MI.Checked = false;
            DB8MI.Checked = false;
            switch (DataBits)
            {
                case 5:
                    DB5MI.Checked = true;
                    break;
                case 6:
                    DB6MI.Checked = true;
                    break;
                case 7:
                    DB7MI.Checked = true;
                    break;
                case 8:
                    DB8MI.Checked = true;
                    break;
            }
            _dataBits = DataBits;

            // open the port
            ComPort.BaudRate = _bps;
            ComPort.DataBits = _dataBits;
            ComPort.StopBits = sb;
            ComPort.Parity = par;
            // The name is built from the number even outside 1..10, where no Port item is ticked.
            ComPort.PortName = "COM" + _commPort.ToString();
            // RTS and DTR are raised when the port opens.
            ComPort.RtsEnable = true;
            ComPort.DtrEnable = true;
            try
            {
                ComPort.Open();
            }
            catch (Exception x)
            {
                // The error is shown and the port stays closed; key presses and NextCommand then
                // send nothing.
                MessageBox.Show(this, x.Message, "EZTerm", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return true;
        }

		/// <summary>
		/// Each Port, BPS, parity, stop-bit, mode and data-bit handler reopens the port with one
		/// value changed and takes the rest from the current fields.
		/// </summary>
		private void Com1MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(1, _bps, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		private void Com2MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(2, _bps, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		private void Com3MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(3, _bps, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		private void Com4MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(4, _bps, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		private void Com5MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(5, _bps, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		private void Com6MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(6, _bps, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		private void Com7MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(7, _bps, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		private void Com8MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(8, _bps, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		private void Com9MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(9, _bps, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		private void Com10MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(10, _bps, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		private void BPS1200MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, 1200, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		private void BPS2400MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, 2400, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		private void BPS4800MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, 4800, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		private void BPS9600MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, 9600, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		private void BPS19200MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, 19200, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		private void BPS38400MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, 38400, _dataBits, _parity, _stopBits, _rs485Mode);
		}

		/// <summary>
		/// Takes any number from the dialog; OpenPort ticks 'other...' unless it equals a listed
		/// rate.
		/// </summary>
		private void BPSotherMI_Click(object sender, System.EventArgs e)
		{
			EnterNum en = new EnterNum();
			en.Init("Enter BPS", _bps);
			if (en.ShowDialog(this) == DialogResult.OK)
			{
				OpenPort(_commPort, en.GetNum(), _dataBits, _parity, _stopBits, _rs485Mode);
			}
		}

		private void OddMI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, _bps, _dataBits, 'O', _stopBits, _rs485Mode);
		}

		private void EvenMI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, _bps, _dataBits, 'E', _stopBits, _rs485Mode);
		}

		private void NoneMI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, _bps, _dataBits, 'N', _stopBits, _rs485Mode);
		}

		private void SB1MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, _bps, _dataBits, _parity, 1, _rs485Mode);
		}

		private void SB15MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, _bps, _dataBits, _parity, 1.5, _rs485Mode);
		}

		private void SB2MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, _bps, _dataBits, _parity, 2, _rs485Mode);
		}

		private void RS232MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, _bps, _dataBits, _parity, _stopBits, false);
		}

		private void RS485MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, _bps, _dataBits, _parity, _stopBits, true);
		}

		private void DB5MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, _bps, 5, _parity, _stopBits, _rs485Mode);
		}

		private void DB6MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, _bps, 6, _parity, _stopBits, _rs485Mode);
		}

		private void DB7MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, _bps, 7, _parity, _stopBits, _rs485Mode);
		}

		private void DB8MI_Click(object sender, System.EventArgs e)
		{
			OpenPort(_commPort, _bps, 8, _parity, _stopBits, _rs485Mode);
		}

		/// <summary>
		/// Switching display mode clears the screen and resets _logLen, so the next line starts at
		/// the top.
		/// </summary>
		private void BinaryMI_Click(object sender, System.EventArgs e)
		{
			_displayMode = 1;
			BinaryMI.Checked = true;
			TextMI.Checked = false;
			SemiTextMI.Checked = false;
			A9M2410MI.Checked = false;
			LogTB.Clear();
			_logLen = 0;
		}

		private void SemiTextMI_Click(object sender, System.EventArgs e)
		{
			_displayMode = 2;
			BinaryMI.Checked = false;
			SemiTextMI.Checked = true;
			TextMI.Checked = false;
			A9M2410MI.Checked = false;
			LogTB.Clear();
			_logLen = 0;
		}
		private void TextMI_Click(object sender, System.EventArgs e)
		{
			_displayMode = 3;
			BinaryMI.Checked = false;
			SemiTextMI.Checked = false;
			TextMI.Checked = true;
			A9M2410MI.Checked = false;
			LogTB.Clear();
			_logLen = 0;
		}

		private void A9M2410MI_Click(object sender, System.EventArgs e)
		{
			_displayMode = 4;
			BinaryMI.Checked = false;
			SemiTextMI.Checked = false;
			TextMI.Checked = false;
			A9M2410MI.Checked = true;
			LogTB.Clear();
			_logLen = 0;
		}

		/// <summary>
		/// Raised before Closed; the flag stops the serial handlers from touching the form while it
		/// closes.
		/// </summary>
		private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			_closing = true;
		}

		/// <summary>
		/// Writes the settings in effect back to the Parameters section, including any forced by
		/// the lockdown. The Developer, Prompt and Startup values are left as they were.
		/// </summary>
		private void MainForm_Closed(object sender, System.EventArgs e)
		{
			// save parameters in config file
			_iniFile.GoToSection("Parameters");
			_iniFile.PutValue("CommPort", _commPort.ToString());
			_iniFile.PutValue("BPS", _bps.ToString());
			_iniFile.PutValue("Parity", _parity.ToString());
			_iniFile.PutValue("DataBits", _dataBits.ToString());
			_iniFile.PutValue("CommsMode", _rs485Mode ? "RS485" : "RS232");
			_iniFile.PutValue("StopBits", _stopBits.ToString());
			_iniFile.PutValue("DisplayMode", _displayMode.ToString());
			_iniFile.PutValue("NewLineDelay", _newLineDelay.ToString());
		}

		/// <summary>
		/// Closes any open log first, so cancelling the dialog leaves logging off.
		/// </summary>
		private void StartMI_Click(object sender, System.EventArgs e)
		{
			CloseLogFile();
	
			SaveFileDialog sfd = new SaveFileDialog();  
			sfd.InitialDirectory = "c:\\" ;
			sfd.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*" ;
			sfd.FilterIndex = 1 ;
			sfd.RestoreDirectory = true ;
			if (sfd.ShowDialog() == DialogResult.OK) 
			{
				_logFile = new StreamWriter(sfd.OpenFile());
				_logFile.Write("Logging started - ");
				_logFile.WriteLine(DateTime.Now);
			}
		}

		private void StopMI_Click(object sender, System.EventArgs e)
		{
			CloseLogFile();
		}

		private void ClearScreenMI_Click(object sender, System.EventArgs e)
		{
			LogTB.Clear();
			_logLen = 0;
		}

		/// <summary>
		/// Unlike the INI value, the entered delay is used as entered, including values below 10.
		/// </summary>
		private void NewLineDelayMI_Click(object sender, System.EventArgs e)
		{
			EnterNum en = new EnterNum();
			en.Init("Enter new line delay", _newLineDelay);
			if (en.ShowDialog() == DialogResult.OK)
			{
				_newLineDelay = en.GetNum();
			}
		}

		/// <summary>
		/// One-shot: disabling the timer first means each InvokeCommand produces one action.
		/// </summary>
		private void CommandTimer_Tick(object sender, System.EventArgs e)
		{
			CommandTimer.Enabled = false;
			switch (_command)
			{
				case CommandType.Next_CMD:
					NextCommand();
					break;
				case CommandType.CR_CMD:
					{
						// send a carriage return
						byte[] buff = new byte [1];
						buff [0] = 0xA;
						ComPort.Write(buff, 0, buff.Length);
					}
					break;
			}
		}

		/// <summary>
		/// Fires after no bytes have arrived for _newLineDelay ms in modes 1 and 2, and flushes the
		/// partial line. A CRLF is added only when no new-line sequence is set; otherwise
		/// ShowBinaryChar places the breaks.
		/// </summary>
		private void IncomingTimer_Tick(object sender, System.EventArgs e)
		{
			IncomingTimer.Enabled = false;
			if (_rxingNums)
			{
				_curLine += "\"";
				_rxingNums = false;
			}
			if (_curLine.Length > 0)
			{
				if (_char1 == -1 && _char2 == -1 && _char3 == -1 && _char4 == -1)
				{
					_curLine += "\r\n";
				}
				LogTB.AppendText(_curLine);
				_logLen = LogTB.Text.Length;
				WriteLogFile(_curLine);
				_curLine = "";
			}
		}

		/// <summary>
		/// Writes msg into LogTB on the UI thread and blocks the serial thread until done. With
		/// SelectLen above 0 it replaces text from SelectStart, which the text modes use to redraw
		/// the current line; otherwise it appends at the end. Once the text passes 32000
		/// characters, the first 1000 are dropped.
		/// </summary>
		private void Log(string msg, int SelectStart, int SelectLen)
		{
			Invoke(new EventHandler(delegate
			{
			if (LogTB.Text.Length > 32000)
			{
				// remove from the top to save space
				LogTB.Text = LogTB.Text.Substring(1000);
			}
			
			// if the selectlen is > 0 then overwrite selected text
			if (SelectLen > 0)
			{
				LogTB.Select(SelectStart, SelectLen);
				LogTB.SelectedText = msg;
			}
			else
			{
				LogTB.SelectedText = string.Empty;
				LogTB.Select(LogTB.Text.Length, 0);
				LogTB.SelectedText = msg;
			}
			// _logLen is read back after the insert, so the serial thread sees the new end.
			LogTB.ScrollToCaret();
			LogTB.SelectionLength = 0;
			_logLen = LogTB.Text.Length;
			}
			));

		}

		/// <summary>
		/// Hands CT to CommandTimer on the UI thread, where the timer is started; the tick then
		/// performs the action.
		/// </summary>
		private void InvokeCommand(CommandType CT)
		{
			Invoke(new EventHandler(delegate
			{
				_commandSent = true;
				_command = CT;
				CommandTimer.Enabled = true;
			}
			));
		}

		/// <summary>
		/// Shows the TCPIP dialog on the UI thread, filled with the values read from printenv. On
		/// OK it queues a setenv command for each value followed by saveenv and printenv, and sends
		/// the first; the rest follow one per prompt.
		/// </summary>
		private void InvokeTCPIP()
		{
			Invoke(new EventHandler(delegate
			{
				// display the TCPIP parameters
				TCPIP tcp = new TCPIP(_ipAddress, _netmask, _dns, _serverAddress, _dhcp);
				if (tcp.ShowDialog(this) == DialogResult.OK)
				{
					_ipAddress = tcp._IPAddress;
					_netmask = tcp._subNetMask;
					_dns = tcp._DNS;
					_serverAddress = tcp._serverAddress;
					_dhcp = tcp._DHCP;
					_commands = "setenv ipaddr " + _ipAddress + ",setenv serverip " +
						_serverAddress + ",setenv netmask " + _netmask +
						",setenv DNS " + _dns + ",setenv DHCP " + _dhcp +
						",saveenv,printenv,";
					NextCommand();
				}
				tcp.Dispose();
			}
			));

		}

		/// <summary>
		/// Starts or stops the idle-flush timer on the UI thread and reloads its interval, so a
		/// changed _newLineDelay takes effect on the next start.
		/// </summary>
		private void InvokeTimer(bool Enabled)
		{
			
			Invoke(new EventHandler(delegate
			{
				IncomingTimer.Enabled = Enabled;
				IncomingTimer.Interval = _newLineDelay;
			}
			));
		}

		/// <summary>
		/// Runs on a serial pool thread and drains the port in chunks of up to 8192 bytes. UI and
		/// log-file work goes through Log, WriteLogFile or an Invoke helper, each of which waits
		/// for the UI thread.
		/// </summary>
		private void ComPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
		{
			if (_closing)
				return;

            while (ComPort.BytesToRead > 0)
            {
                int amt = ComPort.BytesToRead;
                if (amt > RxBuff.Length)
                {
                    amt = RxBuff.Length;
                }
                ComPort.Read(RxBuff, 0, amt);

                // offset into local buffer in screen space
                int lineStart = _curLine.Length;

                // don't take the timeout after this - process all chars
                InvokeTimer(false);
                // lineStart marks how much of _curLine is already on screen. Text after it is
                // drawn at the end of the batch or when the line ends.
                for (int r = 0; r < amt; ++r)
                {
                    if (_closing)
                        return;
					// Modes 1 and 2. A line longer than 200 characters is flushed to the screen
					// and the log file, with any open quote closed first.
					if (_displayMode <= 2)
					{
						// binary editing needs all chars
						ShowBinaryChar(RxBuff[r]);
						if (_curLine.Length > 200)
						{
							if (_rxingNums)
							{
								_curLine += "\"";
								_rxingNums = false;
							}
							// The screen gets an explicit CRLF; WriteLine adds the line end in the
							// file.
							Log(_curLine + "\r\n", 0, 0);
							WriteLogFile(_curLine);
							_curLine = "";
						}
					}
					else
					{
						// Modes 3 and 4: characters build _curLine, CR or LF ends the line and is
						// itself drawn on screen, and backspace edits the line.
						switch (RxBuff[r])
						{
							case 0xA:
							case 0xD:
								// term mode
								Log(_curLine.Substring(lineStart) + (char) RxBuff[r],
									_curLineStart + lineStart, _curLine.Length);
								// LF and CR both end the line and empty _curLine: the second of an LF
								// CR or CR LF pair ends no line of its own.
								bool pairEnd = _curLine.Length == 0 && _lineEnd == (RxBuff[r] == 0xA ? 0xD : 0xA);
								// For example, with 'ok\r\n' the CR writes 'ok' to the log and
								// sets _lineEnd to 0xD. At the LF the line is empty and _lineEnd
								// is 0xD, so nothing is written and _lineEnd becomes 0. A second
								// CR in '\r\r' is not a pair, so it writes an empty line.
								_lineEnd = pairEnd ? 0 : RxBuff[r];
								if (!pairEnd)
								{
									WriteLogFile(_curLine);
								}
                                // An LF ends the reply to a sent command and lets the next
                                // matching prompt release the next command.
                                if (RxBuff[r] == 0xA)
                                {
                                    _commandSent = false;
                                }
                                // The key=value parsing takes the line at whichever of CR and LF ends it.
                                if (_displayMode == 4 && _settingTCPIP)
                                {
                                    // An empty trim-character array trims white space, so indented
                                    // printenv lines still match. Each prefix must be followed by
                                    // at least one character for its value to be taken.
                                    _curLine = _curLine.TrimStart(new char[] { });
                                    if (_curLine.Length > 8 && _curLine.Substring(0, 8) == "netmask=")
                                    {
                                        _netmask = _curLine.Substring(8);
                                    }
                                    else if (_curLine.Length > 5 && _curLine.Substring(0, 5) == "DHCP=")
                                    {
                                        _dhcp = _curLine.Substring(5);
                                    }
                                    else if (_curLine.Length > 7 && _curLine.Substring(0, 7) == "ipaddr=")
                                    {
                                        _ipAddress = _curLine.Substring(7);
                                    }
                                    else if (_curLine.Length > 4 && _curLine.Substring(0, 4) == "DNS=")
                                    {
                                        _dns = _curLine.Substring(4);
                                    }
                                    else if (_curLine.Length > 9 && _curLine.Substring(0, 9) == "serverip=")
                                    {
                                        _serverAddress = _curLine.Substring(9);
                                    }
                                }
                                // Starts a fresh line, whose screen position is the text box end
                                // that Log just recorded.
                                lineStart = 0;
								_curLine = "";
								_curLineStart = _logLen;
								break;
							// Backspace drops the last character and moves the redraw point back
							// one. For example, with 'abc' on screen and lineStart 3, bytes 08 and
							// 'x' make _curLine 'abx' and lineStart 2, and the end-of-batch Log
							// replaces everything from the 'c' onward with 'x'.
							case 8: // backspace
								if (lineStart > 0)
								{
									_curLine = _curLine.Substring(0, _curLine.Length - 1);
									lineStart--;
								}
								break;
							default:
								// append to display line but don't output until CRLF received
								_curLine += (char)RxBuff[r];
								break;
						}
					}
                }
				// Draws what remains of the line after the batch. The selection from _curLineStart
				// + lineStart runs past the end of the text, so new characters are appended and
				// redrawn ones replaced.
				if (_displayMode >= 3)
				{
					// ouput the current lot
					Log(_curLine.Substring(lineStart),
						_curLineStart + lineStart, _curLine.Length);
					// action any expected prompt on boot up
					if (_displayMode == 4 && !_commandSent)
					{
						// Only in mode 4, and only with no command awaiting its LF. A line
						// starting with the prompt sends the next queued command, or ends a TCPIP
						// read by opening the dialog; a line starting with the startup text sends
						// a 0xA byte. The partial line is tested, since a prompt arrives without a
						// line end.
						string line = _curLine.TrimStart(new char[]{});
						if (line.Length >= _prompt.Length && line.Substring(0, _prompt.Length) == _prompt)
						{
							// Set at once, so repeated batches showing the same prompt release
							// only one command.
							_commandSent = true;
							if (_commands.Length > 0)
							{
								InvokeCommand(CommandType.Next_CMD);
							}
							else if (_settingTCPIP)
							{
								_settingTCPIP = false;
								// fill in command setup dialog
								InvokeTCPIP();
							}
						}
						else if (line.Length >= _startup.Length && line.Substring(0, _startup.Length) == _startup)
						{
							InvokeCommand(CommandType.CR_CMD);
						}
					}
				}
				else
				{
					// set timer to try and detect new line condition quickly
					InvokeTimer(true);
					}
			}
		}

		/// <summary>
		/// Shows a three-character marker for each serial error type. The marker is appended at the
		/// end of the screen and is not written to the log file.
		/// </summary>
		private void ComPort_ErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
		{
			if (_closing)
				return;

            switch (e.EventType)
            {
                case SerialError.Frame:
                    Log("?F?", 0, 0);
                    break;
                case SerialError.Overrun:
                    Log("?O?", 0, 0);
                    break;
                case SerialError.RXOver:
                    Log("?R?", 0, 0);
                    break;
                case SerialError.RXParity:
                    Log("?P?", 0, 0);
                    break;
                case SerialError.TXFull:
                    Log("?T?", 0, 0);
                    break;
            }
		}

		/// <summary>
		/// Stores up to four bytes from the dialog as the line-break sequence for the binary modes,
		/// with -1 marking an unused slot. The idle timer adds its own CRLF only when all four are
		/// -1.
		/// </summary>
		private void NewLineSequenceMI_Click(object sender, System.EventArgs e)
		{
			EnterSequence es = new EnterSequence();
			es.Init(_char1, _char2, _char3, _char4);
			if (es.ShowDialog() == DialogResult.OK)
			{
				_char1 = es.GetChar1();
				_char2 = es.GetChar2();
				_char3 = es.GetChar3();
				_char4 = es.GetChar4();
			}
		}
    }
}
