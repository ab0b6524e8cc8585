/*
 * Builds a modal picker: ShowRecipientDialog loads the given names into a list box and the given
 * text into the message box, then blocks until the dialog closes. ControlBox is off, so the Submit
 * button is the on-screen way to close it; Submit is also the AcceptButton and carries
 * DialogResult OK.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;

namespace AnRequest {
	public class DlgRecipient:Form {
		public DlgRecipient(): base() {
			InitializeComponent();
		}

		public string Description { get { return txtDescription.Text; } set { txtDescription.Text = value; } }
		/// <summary>
		/// The one recipient picked, null when none is.
		/// </summary>
		public string Recipient { get { return lstRecipients.SelectedItem as string; } }
		/// <summary>
		/// The dialog is shown modally and returned undisposed, so the caller reads Recipient and
		/// Description and then disposes it.
		/// </summary>
		public static DlgRecipient ShowRecipientDialog(IList<string> recipients, string description = null) {
			var dlg = new DlgRecipient();

			// A null or empty list leaves the box empty, so nothing can be picked and Recipient
			// stays null.
			if (recipients != null && recipients.Count > 0) {
				dlg.lstRecipients.Items.AddRange(recipients.ToArray());
			}
			dlg.Description = description;

			dlg.ShowDialog();
			return dlg;
		}

		#region Designer
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.buSubmit = new System.Windows.Forms.Button();
			this.lstRecipients = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(111, 12);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(499, 20);
			this.txtDescription.TabIndex = 5;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(93, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "Request Message";
			// 
			// buSubmit
			// 
			this.buSubmit.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buSubmit.Location = new System.Drawing.Point(12, 256);
			this.buSubmit.Name = "buSubmit";
			this.buSubmit.Size = new System.Drawing.Size(598, 23);
			this.buSubmit.TabIndex = 7;
			this.buSubmit.Text = "Submit";
			this.buSubmit.UseVisualStyleBackColor = true;
			// 
			// lstRecipients
			// 
			this.lstRecipients.FormattingEnabled = true;
			this.lstRecipients.Location = new System.Drawing.Point(12, 38);
			this.lstRecipients.MultiColumn = true;
			this.lstRecipients.Name = "lstRecipients";
			this.lstRecipients.Size = new System.Drawing.Size(598, 214);
			this.lstRecipients.TabIndex = 8;
			// 
			// DlgRecipient
			// 
			this.AcceptButton = this.buSubmit;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(622, 291);
			this.ControlBox = false;
			this.Controls.Add(this.lstRecipients);
			this.Controls.Add(this.buSubmit);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "DlgRecipient";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Request Details";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.ComponentModel.IContainer components;
		private TextBox txtDescription;
		private Label label1;
		private Button buSubmit;
		private ListBox lstRecipients;
		#endregion
	}
}
