/*
 * Dialog that shows a caption and a number for editing, then reads the edited text back as an int;
 * OK and Cancel close it through their DialogResult.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EZTerm
{
	public class EnterNum : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox NumTB;
		private System.Windows.Forms.Button CancelBN;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.Label NumLabel;
		private System.ComponentModel.Container components = null;
	
		public EnterNum()
		{
			InitializeComponent();
		}


		public void Init(string Title, long Num)
		{
			NumLabel.Text = Title;
			NumTB.Text = Num.ToString();
		}
		
		public int GetNum ()
		{
			// Text that is empty or not a number throws FormatException, and a value outside int
			// range, such as 3000000000, throws OverflowException.
			return Convert.ToInt32(NumTB.Text);
		}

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
		private void InitializeComponent()
		{
			this.NumTB = new System.Windows.Forms.TextBox();
			this.CancelBN = new System.Windows.Forms.Button();
			this.OkButton = new System.Windows.Forms.Button();
			this.NumLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// NumTB
			this.NumTB.Location = new System.Drawing.Point(160, 16);
			this.NumTB.Name = "NumTB";
			this.NumTB.Size = new System.Drawing.Size(112, 20);
			this.NumTB.TabIndex = 0;
			this.NumTB.Text = "";
			this.NumTB.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// CancelBN
			this.CancelBN.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBN.Location = new System.Drawing.Point(160, 56);
			this.CancelBN.Name = "CancelBN";
			this.CancelBN.Size = new System.Drawing.Size(112, 24);
			this.CancelBN.TabIndex = 1;
			this.CancelBN.Text = "Cancel";
			// OkButton
			this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkButton.Location = new System.Drawing.Point(24, 56);
			this.OkButton.Name = "OkButton";
			this.OkButton.Size = new System.Drawing.Size(120, 24);
			this.OkButton.TabIndex = 2;
			this.OkButton.Text = "Ok";
			// NumLabel
			this.NumLabel.Location = new System.Drawing.Point(24, 16);
			this.NumLabel.Name = "NumLabel";
			this.NumLabel.Size = new System.Drawing.Size(120, 24);
			this.NumLabel.TabIndex = 3;
			this.NumLabel.Text = "Enter num";
			this.NumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// EnterNum
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 94);
			this.Controls.Add(this.NumLabel);
			this.Controls.Add(this.OkButton);
			this.Controls.Add(this.CancelBN);
			this.Controls.Add(this.NumTB);
			this.Name = "EnterNum";
			this.Text = "EnterNum";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
