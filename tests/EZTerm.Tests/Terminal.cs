using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EZTerm;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EZTerm.Tests
{
	/// <summary>
	/// The real MainForm in a temporary working folder holding EZServerCE/EZTerm/EZTerm.ini, on a
	/// pseudo-terminal pair that socat links there as COM1 (the form's side) and BOARD (the test's).
	/// </summary>
	sealed class Terminal : IDisposable
	{
		public const string Settings = "[Parameters]\nCommPort=1\nBPS=9600\nParity=E\nDataBits=7\nStopBits=2\n" +
			"CommsMode=RS485\nNewLineDelay=50\nDisplayMode={0}\nPrompt=A9M2410>\nStartup=Hit any key\n{1}\n" +
			"[F1]\nName=Show environment\nType=MACRO\nMacro=Env\n[Env]\nprintenv\nsaveenv\n" +
			"[Ctrl-F2]\nName=Set date\nType=DATETIME\n[F3]\nName=Network\nType=TCPIP_PARS\n" +
			"[F5]\nName=Log on\nType=STARTLOG\n[F6]\nName=Log off\nType=STOPLOG\n" +
			"[Shift-F7]\nName=Reset\nType=MACRO\nMacro=Boot\nConfirm=Y\n[Boot]\nreset\nprintenv\n";
		public static readonly Encoding Bytes = Encoding.GetEncoding(28591);
		public readonly MainForm Form;
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "ezterm-" + Guid.NewGuid().ToString("N"));
		private readonly Process _socat;
		private readonly FileStream _board;
		private readonly List<byte> _received = new List<byte>();

		/// <summary>displayMode and developer fill Settings; developer is true for developer mode.</summary>
		public Terminal(int displayMode = 3, bool developer = true)
		{
			Directory.CreateDirectory(Path.Combine(Folder, "EZServerCE", "EZTerm"));
			Environment.CurrentDirectory = Folder;
			File.WriteAllText(Path.Combine(Folder, "EZServerCE", "EZTerm", "EZTerm.ini"),
				string.Format(Settings, displayMode, developer ? "Developer=RalvaTo Only" : ""));
			_socat = Process.Start("socat", "PTY,link=COM1,raw,echo=0 PTY,link=BOARD,raw,echo=0");
			Wait(() => File.Exists("COM1") && File.Exists("BOARD"));
			_board = new FileStream("BOARD", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			new Thread(Listen) { IsBackground = true }.Start();
			Form = new MainForm("EZTerm.ini");
			Form.Show();
			// a modal form that no answer closes would stop the test: close it after a while
			System.Windows.Forms.Timer watchdog = new System.Windows.Forms.Timer { Interval = 10000 };
			watchdog.Tick += delegate { Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close()); };
			watchdog.Start();
			Form.Disposed += delegate { watchdog.Dispose(); };
			Pump(100);
		}

		/// <summary>What reached the board, as text.</summary>
		public string Received
		{
			get { lock (_received) return Bytes.GetString(_received.ToArray()); }
		}

		public string Screen
		{
			get { return Form.Controls[0].Text; }
		}

		/// <summary>The board sends.</summary>
		public void Send(string text)
		{
			byte[] b = Bytes.GetBytes(text);
			_board.Write(b, 0, b.Length);
			_board.Flush();
		}

		/// <summary>Pumps the form's messages until the condition holds or 5 s pass.</summary>
		public static bool Wait(Func<bool> condition, int ms = 5000)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (!condition() && sw.ElapsedMilliseconds < ms)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return condition();
		}

		public static void Pump(int ms)
		{
			Wait(() => false, ms);
		}

		/// <summary>A menu item by the texts on its path, such as "Mode", "Binary".</summary>
		public MenuItem Menu(params string[] path)
		{
			Menu.MenuItemCollection items = Form.Menu.MenuItems;
			MenuItem item = null;
			foreach (string text in path)
			{
				item = items.Cast<MenuItem>().First(i => i.Text == text);
				items = item.MenuItems;
			}
			return item;
		}

		/// <summary>Raises the form's own key events, as typing in the window does.</summary>
		public void Type(string text)
		{
			foreach (char c in text)
			{
				Raise("OnKeyPress", new KeyPressEventArgs(c));
			}
		}

		public void Key(Keys keyData)
		{
			Raise("OnKeyUp", new KeyEventArgs(keyData));
		}

		private void Raise(string method, EventArgs e)
		{
			typeof(Control).GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.Invoke(Form, new object[] { e });
		}

		/// <summary>
		/// Answers the next modal form (a message box or dialog) from a Forms timer on this thread,
		/// once it is shown: answer gets it and returns false to wait for another.
		/// </summary>
		public static void Answer(Func<Form, bool> answer)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += delegate
			{
				timer.Stop();
				foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (f.Modal && f.Visible && answer(f))
					{
						timer.Dispose();
						return;
					}
				}
				timer.Start();
			};
			timer.Start();
		}

		/// <summary>Clicks the button of form f whose text is text.</summary>
		public static bool Click(Form f, string text)
		{
			Button b = Controls(f).OfType<Button>().FirstOrDefault(c => c.Text.Replace("&", "") == text);
			if (b != null)
			{
				b.PerformClick();
			}
			return b != null;
		}

		public static IEnumerable<Control> Controls(Control c)
		{
			return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x)));
		}

		private void Listen()
		{
			byte[] b = new byte[4096];
			try
			{
				int n;
				while ((n = _board.Read(b, 0, b.Length)) > 0)
				{
					lock (_received) _received.AddRange(b.Take(n));
				}
			}
			catch (Exception)
			{
				// the line is gone: the test is over
			}
		}

		public void Dispose()
		{
			if (!Form.IsDisposed)
			{
				Form.Close();
				Form.Dispose();
			}
			_socat.Kill();
			_socat.WaitForExit();
			Environment.CurrentDirectory = Path.GetTempPath();
			Directory.Delete(Folder, true);
		}
	}
}
