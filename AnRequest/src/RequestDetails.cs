/*
 * Fetches recipient names through a shared database session and opens either the single-recipient
 * or the multi-recipient dialog filled with them.
 */
using System;
using System.Linq;
using MSOracleClient;
using System.Windows.Forms;

namespace AnRequest {
	public class RequestDetails: SessionHandler {
		/// <summary>
		/// The query is passed through GetSelect before it runs, and the rows come back sorted by
		/// name.
		/// </summary>
		public static String RECIPIENT_SQL = "select recipient from {0}.V_RECIPIENT order by recipient";

		#region Recipients
		/// <summary>
		/// When force is true, it is passed on to SharedInstance as well.
		/// </summary>
		public static string[] GetRecipients(string connection, bool force = false) {
			var client = SessionHandler.SharedInstance(connection, force);
			return client.ExecuteQuery(client.GetSelect(RECIPIENT_SQL), 10, false);
		}
		public static DlgRecipient GetDetails(string connection, string description, bool force = false) {
			return DlgRecipient.ShowRecipientDialog(GetRecipients(connection, force), description);
		}
		/// <summary>
		/// checkDefault is handed on as checkAll, so true opens the dialog with every recipient
		/// already ticked.
		/// </summary>
		public static DlgMultiRecipients GetUserDetails(string connection, string description, bool checkDefault = false, bool force = false) {
			return DlgMultiRecipients.ShowRecipientsDialog(GetRecipients(connection, force), description, checkDefault);
		}
		#endregion Recipients
	}
}
