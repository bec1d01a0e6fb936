using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EZTerm
{
	/// <summary>
	/// Dialog for up to four character codes. Ok and Cancel close it through their DialogResult
	/// values.
	/// </summary>
	public class EnterSequence : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label NumLabel;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.Button CancelBN;
		private System.Windows.Forms.TextBox Char4TB;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox Char2TB;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox Char1TB;
		private System.Windows.Forms.TextBox Char3TB;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private void InitializeComponent()
		{
			this.NumLabel = new System.Windows.Forms.Label();
			this.OkButton = new System.Windows.Forms.Button();
			this.CancelBN = new System.Windows.Forms.Button();
			this.Char4TB = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.Char2TB = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.Char1TB = new System.Windows.Forms.TextBox();
			this.Char3TB = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// NumLabel
			// 
			this.NumLabel.Location = new System.Drawing.Point(32, 88);
			this.NumLabel.Name = "NumLabel";
			this.NumLabel.Size = new System.Drawing.Size(120, 24);
			this.NumLabel.TabIndex = 7;
			this.NumLabel.Text = "Char 4";
			this.NumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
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
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(32, 38);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(120, 24);
			this.label1.TabIndex = 9;
			this.label1.Text = "Char 2";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// Char2TB
			// 
			this.Char2TB.Location = new System.Drawing.Point(168, 38);
			this.Char2TB.Name = "Char2TB";
			this.Char2TB.Size = new System.Drawing.Size(112, 20);
			this.Char2TB.TabIndex = 2;
			this.Char2TB.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(32, 12);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(120, 24);
			this.label2.TabIndex = 11;
			this.label2.Text = "Char 1";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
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
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(32, 62);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(120, 24);
			this.label3.TabIndex = 7;
			this.label3.Text = "Char 3";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// EnterSequence
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(313, 158);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.label2,
																		  this.Char1TB,
																		  this.label1,
																		  this.Char2TB,
																		  this.label3,
																		  this.NumLabel,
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
		/// A negative code leaves its box empty, so -1 means "no character" here.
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
		/// An empty box gives -1, matching Init. Text that is not an integer, including spaces
		/// alone, makes Convert.ToInt32 throw.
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
