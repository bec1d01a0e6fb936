/*
 * Modal dialog for editing network settings: IP address, subnet mask, DNS address, server or
 * gateway address, and a DHCP flag. The constructor copies the caller's strings into the public
 * fields and the controls. Save copies the controls back into the fields and checks the four
 * addresses with ValidIpAddress in a fixed order. It closes with OK only when all four pass.
 * Cancel closes through the button's DialogResult and leaves the fields holding the values passed
 * in.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EZTerm
{
	public class TCPIP : System.Windows.Forms.Form
	{
		/// <summary>
		/// The caller reads the result from these public fields after the dialog closes; _DHCP
		/// holds "1" or "0".
		/// </summary>
		public string _IPAddress = "";
		public string _subNetMask = "";
		public string _DNS = "";
		public string _serverAddress = "";
		public string _DHCP = "";

		private System.Windows.Forms.TextBox IpAddressTB;
		private System.Windows.Forms.TextBox NetMaskTB;
		private System.Windows.Forms.TextBox ServerIPTB;
		private System.Windows.Forms.CheckBox DHCPCB;
		private System.Windows.Forms.TextBox DNSTB;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button CancelBT;
		private System.Windows.Forms.Button SaveBT;

		public TCPIP(string IPAddress,string SubNetMask,string DNS, string ServerIP, string DHCP)
		{

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			_IPAddress = IPAddress; 
			_subNetMask = SubNetMask; 
			_DNS = DNS; 
			_serverAddress = ServerIP; 
			_DHCP = DHCP;
			IpAddressTB.Text = _IPAddress; 
			NetMaskTB.Text = _subNetMask;
			DNSTB.Text = _DNS;
			ServerIPTB.Text = _serverAddress;
			// Only the exact string "1" ticks the box.
			DHCPCB.Checked = _DHCP == "1";

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.CancelBT = new System.Windows.Forms.Button();
			this.SaveBT = new System.Windows.Forms.Button();
			this.IpAddressTB = new System.Windows.Forms.TextBox();
			this.NetMaskTB = new System.Windows.Forms.TextBox();
			this.DNSTB = new System.Windows.Forms.TextBox();
			this.ServerIPTB = new System.Windows.Forms.TextBox();
			this.DHCPCB = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// CancelBT
			// 
			this.CancelBT.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBT.Location = new System.Drawing.Point(248, 184);
			this.CancelBT.Name = "CancelBT";
			this.CancelBT.Size = new System.Drawing.Size(120, 35);
			this.CancelBT.TabIndex = 0;
			this.CancelBT.Text = "Cancel";
			// 
			// SaveBT
			// 
			this.SaveBT.Location = new System.Drawing.Point(20, 187);
			this.SaveBT.Name = "SaveBT";
			this.SaveBT.Size = new System.Drawing.Size(120, 35);
			this.SaveBT.TabIndex = 1;
			this.SaveBT.Text = "Save";
			this.SaveBT.Click += new System.EventHandler(this.SaveBT_Click);
			// 
			// IpAddressTB
			// 
			this.IpAddressTB.Location = new System.Drawing.Point(208, 16);
			this.IpAddressTB.Name = "IpAddressTB";
			this.IpAddressTB.Size = new System.Drawing.Size(160, 20);
			this.IpAddressTB.TabIndex = 2;
			this.IpAddressTB.Text = "";
			// 
			// NetMaskTB
			// 
			this.NetMaskTB.Location = new System.Drawing.Point(208, 48);
			this.NetMaskTB.Name = "NetMaskTB";
			this.NetMaskTB.Size = new System.Drawing.Size(160, 20);
			this.NetMaskTB.TabIndex = 3;
			this.NetMaskTB.Text = "";
			// 
			// DNSTB
			// 
			this.DNSTB.Location = new System.Drawing.Point(208, 80);
			this.DNSTB.Name = "DNSTB";
			this.DNSTB.Size = new System.Drawing.Size(160, 20);
			this.DNSTB.TabIndex = 4;
			this.DNSTB.Text = "";
			// 
			// ServerIPTB
			// 
			this.ServerIPTB.Location = new System.Drawing.Point(208, 120);
			this.ServerIPTB.Name = "ServerIPTB";
			this.ServerIPTB.Size = new System.Drawing.Size(160, 20);
			this.ServerIPTB.TabIndex = 5;
			this.ServerIPTB.Text = "";
			// 
			// DHCPCB
			// 
			this.DHCPCB.Location = new System.Drawing.Point(208, 152);
			this.DHCPCB.Name = "DHCPCB";
			this.DHCPCB.Size = new System.Drawing.Size(40, 20);
			this.DHCPCB.TabIndex = 6;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(13, 14);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(171, 21);
			this.label1.TabIndex = 7;
			this.label1.Text = "IP address";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(13, 49);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(171, 21);
			this.label2.TabIndex = 8;
			this.label2.Text = "Sub net mask";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(13, 83);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(171, 21);
			this.label3.TabIndex = 9;
			this.label3.Text = "DNS address";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 118);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(168, 21);
			this.label4.TabIndex = 10;
			this.label4.Text = "TPTP Server / Gateway address";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(13, 153);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(171, 20);
			this.label5.TabIndex = 11;
			this.label5.Text = "DHCP";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// TCPIP
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(376, 242);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.DHCPCB);
			this.Controls.Add(this.ServerIPTB);
			this.Controls.Add(this.DNSTB);
			this.Controls.Add(this.NetMaskTB);
			this.Controls.Add(this.IpAddressTB);
			this.Controls.Add(this.SaveBT);
			this.Controls.Add(this.CancelBT);
			this.Name = "TCPIP";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "TCPIP";
			this.ResumeLayout(false);
		}
		#endregion

		private bool ValidIpAddress(string IpAddress)
		{
			for(int i=0;i<4;i++)
			{
				int dotIndex = IpAddress.IndexOf('.');
				if(dotIndex<0 || i==3)
				{
					if(i<3)
						return false;
					// The fourth part runs to the end of the text, so a dot left in it fails as
					// non-numeric below.
					dotIndex = IpAddress.Length;
				}
				string segment = IpAddress.Substring(0,dotIndex);
				if(dotIndex<IpAddress.Length)
					IpAddress = IpAddress.Substring(dotIndex+1);
				else
					IpAddress = "";
				if(segment.Length==0)
					return false;
				try
				{
					int val = Convert.ToInt32(segment);
					if(val<0 || val>255)
						return false;
				}
				catch(Exception)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The fields are updated before validation, so after a failed save they already hold the
		/// edited text. The first bad address stops the checks, shows a message and moves focus to
		/// its box. The DHCP box does not skip any check.
		/// </summary>
		private void SaveBT_Click(object sender, System.EventArgs e)
		{
			_IPAddress = IpAddressTB.Text;
			_DNS = DNSTB.Text;
			_serverAddress = ServerIPTB.Text;
			_subNetMask = NetMaskTB.Text;
			_DHCP = ((DHCPCB.Checked)? "1":"0");
			if(!ValidIpAddress(_IPAddress))
			{
				MessageBox.Show(this,"Invalid IP address","EZTerm",MessageBoxButtons.OK,MessageBoxIcon.Stop);
				IpAddressTB.Focus();
				return;
			}
			if(!ValidIpAddress(_DNS))
			{
				MessageBox.Show(this,"Invalid DNS address","EZTerm",MessageBoxButtons.OK,MessageBoxIcon.Stop);
				DNSTB.Focus();
				return;
			}
			if(!ValidIpAddress(_serverAddress))
			{
				MessageBox.Show(this, "Invalid TFTP Server address", "EZTerm", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				ServerIPTB.Focus();
				return;
			}
			if(!ValidIpAddress(_subNetMask))
			{
				MessageBox.Show(this,"Invalid sub net mask","EZTerm",MessageBoxButtons.OK,MessageBoxIcon.Stop);
				NetMaskTB.Focus();
				return;
			}
			DialogResult = DialogResult.OK;
		}
	}
}
