/*
 * Shows a modal dialog where the user types a request message and ticks recipients in a
 * multi-column checked list. ShowRecipientsDialog fills the list, sets the message, blocks until
 * the form closes, then returns the form itself, so the caller reads Description and Recipients
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;

namespace AnRequest {
	public class DlgMultiRecipients:Form {
		public DlgMultiRecipients(): base() {
			InitializeComponent();
		}

		public string Description { get { return txtDescription.Text; } set { txtDescription.Text = value; } }
		/// <summary>
		/// Builds an array of the ticked items' text in list order; when nothing is ticked it
		/// returns null rather than an empty array, so callers must null-check.
		/// </summary>
		public string[] Recipients { 
			get {
				string[] ret = null;

				var checkedItems = lstRecipients.CheckedItems;
				if (checkedItems != null && checkedItems.Count > 0) {
					ret = new string[checkedItems.Count];
					for(int i = 0; i < checkedItems.Count; ++i) {
						ret[i] = checkedItems[i].ToString();
					}
				}
				return ret;
			}
		}
		/// <summary>
		/// Clears the list before adding, so each call replaces the earlier items; a null or empty
		/// list leaves it empty, and checkAll ticks every item just added.
		/// </summary>
		public void SetRecipients(IList<string> recipients, bool checkAll = false) {
			this.lstRecipients.SuspendLayout();

			this.lstRecipients.Items.Clear();
			if (recipients != null && recipients.Count > 0) {
				this.lstRecipients.Items.AddRange(recipients.ToArray());
			}
			if (checkAll) {
				for (int i = 0; i < lstRecipients.Items.Count; ++i) {
					lstRecipients.SetItemChecked(i, true);
				}
			}

			this.lstRecipients.ResumeLayout();
		}
		/// <summary>
		/// Submit is the accept button and closes with OK, and the control box is hidden, so Submit
		/// is the usual way out.
		/// </summary>
		public static DlgMultiRecipients ShowRecipientsDialog(IList<string> recipients, string description = null, bool checkAll = false) {
			var dlg = new DlgMultiRecipients();

			dlg.SetRecipients(recipients, checkAll);
			dlg.Description = description;

			dlg.ShowDialog();
			return dlg;
		}

		#region Designer
		/// <summary> 
		/// 清理任何正在使用的资源。
		/// </summary>
		/// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows 窗体设计器生成的代码

		/// <summary>
		/// 设计器支持所需的方法 - 不要
		/// 使用代码编辑器修改此方法的内容。
		/// </summary>
		private void InitializeComponent() {
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.buSubmit = new System.Windows.Forms.Button();
			this.lstRecipients = new System.Windows.Forms.CheckedListBox();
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
			this.lstRecipients.CheckOnClick = true;
			this.lstRecipients.FormattingEnabled = true;
			this.lstRecipients.Location = new System.Drawing.Point(12, 38);
			this.lstRecipients.MultiColumn = true;
			this.lstRecipients.Name = "lstRecipients";
			this.lstRecipients.Size = new System.Drawing.Size(598, 214);
			this.lstRecipients.TabIndex = 8;
			// 
			// DlgMultiRecipients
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
			this.Name = "DlgMultiRecipients";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Request Details";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
		private System.ComponentModel.IContainer components;
		private TextBox txtDescription;
		private Label label1;
		private Button buSubmit;
		private CheckedListBox lstRecipients;
		#endregion
	}
}
