/*
 * Dialog for entering up to four character codes as decimal numbers, each in its own text box. The
 * caller fills it with Init, shows it modally and reads the codes back with GetChar1 to GetChar4,
 * with -1 meaning the box was left empty.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EZTerm
{
	public class EnterSequence : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label Char4Label;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.Button CancelBN;
		private System.Windows.Forms.TextBox Char4TB;
		private System.Windows.Forms.Label Char2Label;
		private System.Windows.Forms.TextBox Char2TB;
		private System.Windows.Forms.Label Char1Label;
		private System.Windows.Forms.TextBox Char1TB;
		private System.Windows.Forms.TextBox Char3TB;
		private System.Windows.Forms.Label Char3Label;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private void InitializeComponent()
		{
			this.Char4Label = new System.Windows.Forms.Label();
			this.OkButton = new System.Windows.Forms.Button();
			this.CancelBN = new System.Windows.Forms.Button();
			this.Char4TB = new System.Windows.Forms.TextBox();
			this.Char2Label = new System.Windows.Forms.Label();
			this.Char2TB = new System.Windows.Forms.TextBox();
			this.Char1Label = new System.Windows.Forms.Label();
			this.Char1TB = new System.Windows.Forms.TextBox();
			this.Char3TB = new System.Windows.Forms.TextBox();
			this.Char3Label = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// Char4Label
			// 
			this.Char4Label.Location = new System.Drawing.Point(32, 88);
			this.Char4Label.Name = "Char4Label";
			this.Char4Label.Size = new System.Drawing.Size(120, 24);
			this.Char4Label.TabIndex = 7;
			this.Char4Label.Text = "Char 4";
			this.Char4Label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// OkButton
			// 
			this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkButton.Location = new System.Drawing.Point(35, 124);
			this.OkButton.Name = "OkButton";
			this.OkButton.Size = new System.Drawing.Size(120, 24);
			this.OkButton.TabIndex = 5;
			this.OkButton.Text = "Ok";
			// 
			// CancelBN
			// 
			this.CancelBN.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBN.Location = new System.Drawing.Point(168, 124);
			this.CancelBN.Name = "CancelBN";
			this.CancelBN.Size = new System.Drawing.Size(112, 24);
			this.CancelBN.TabIndex = 6;
			this.CancelBN.Text = "Cancel";
			// 
			// Char4TB
			// 
			this.Char4TB.Location = new System.Drawing.Point(168, 88);
			this.Char4TB.Name = "Char4TB";
			this.Char4TB.Size = new System.Drawing.Size(112, 20);
			this.Char4TB.TabIndex = 4;
			this.Char4TB.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// Char2Label
			// 
			this.Char2Label.Location = new System.Drawing.Point(32, 38);
			this.Char2Label.Name = "Char2Label";
			this.Char2Label.Size = new System.Drawing.Size(120, 24);
			this.Char2Label.TabIndex = 9;
			this.Char2Label.Text = "Char 2";
			this.Char2Label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// Char2TB
			// 
			this.Char2TB.Location = new System.Drawing.Point(168, 38);
			this.Char2TB.Name = "Char2TB";
			this.Char2TB.Size = new System.Drawing.Size(112, 20);
			this.Char2TB.TabIndex = 2;
			this.Char2TB.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// Char1Label
			// 
			this.Char1Label.Location = new System.Drawing.Point(32, 12);
			this.Char1Label.Name = "Char1Label";
			this.Char1Label.Size = new System.Drawing.Size(120, 24);
			this.Char1Label.TabIndex = 11;
			this.Char1Label.Text = "Char 1";
			this.Char1Label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// Char1TB
			// 
			this.Char1TB.Location = new System.Drawing.Point(168, 12);
			this.Char1TB.Name = "Char1TB";
			this.Char1TB.Size = new System.Drawing.Size(112, 20);
			this.Char1TB.TabIndex = 1;
			this.Char1TB.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// Char3TB
			// 
			this.Char3TB.Location = new System.Drawing.Point(168, 62);
			this.Char3TB.Name = "Char3TB";
			this.Char3TB.Size = new System.Drawing.Size(112, 20);
			this.Char3TB.TabIndex = 3;
			this.Char3TB.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// Char3Label
			// 
			this.Char3Label.Location = new System.Drawing.Point(32, 62);
			this.Char3Label.Name = "Char3Label";
			this.Char3Label.Size = new System.Drawing.Size(120, 24);
			this.Char3Label.TabIndex = 7;
			this.Char3Label.Text = "Char 3";
			this.Char3Label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// EnterSequence
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(313, 158);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.Char1Label,
																		  this.Char1TB,
																		  this.Char2Label,
																		  this.Char2TB,
																		  this.Char3Label,
																		  this.Char4Label,
																		  this.OkButton,
																		  this.Char3TB,
																		  this.CancelBN,
																		  this.Char4TB});
			this.Name = "EnterSequence";
			this.Text = "EnterSequence";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		public EnterSequence()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// A negative argument leaves that box as it is, so -1 shows an empty field.
		/// </summary>
		public void Init(int Char1, int Char2, int Char3, int Char4)
		{
			if(Char1 >= 0)
				Char1TB.Text = Char1.ToString();
			if(Char2 >= 0)
				Char2TB.Text = Char2.ToString();
			if(Char3 >= 0)
				Char3TB.Text = Char3.ToString();
			if(Char4 >= 0)
				Char4TB.Text = Char4.ToString();
		}
		
		/// <summary>
		/// An empty box gives -1, which matches what Init treats as unset. Text that is not a
		/// number makes Convert.ToInt32 throw.
		/// </summary>
		public int GetChar1()
		{
			if(Char1TB.Text.Length > 0)
				return Convert.ToInt32(Char1TB.Text);
			return -1;
		}
		public int GetChar2()
		{
			if(Char2TB.Text.Length > 0)
				return Convert.ToInt32(Char2TB.Text);
			return -1;
		}
		public int GetChar3()
		{
			if(Char3TB.Text.Length > 0)
				return Convert.ToInt32(Char3TB.Text);
			return -1;
		}
		public int GetChar4()
		{
			if(Char4TB.Text.Length > 0)
				return Convert.ToInt32(Char4TB.Text);
			return -1;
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
	}
}
