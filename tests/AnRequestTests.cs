/*
 * xUnit tests that drive RequestDetails against the database named by
 * MSOracleClientTests.ConnectString, whose recipients are expected to be Alice, Bob and Carol in
 * that order. The Submit helper answers each modal dialog from a WinForms timer, so no person is
 * needed. Each test then checks what the returned, undisposed form reports.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using AnRequest;
using MSOracleClient;
using Xunit;

namespace Tests
{
    public class AnRequestTests
    {
        private static readonly string[] Sample = { "Alice", "Bob", "Carol" };
        private static readonly string ConnectString = MSOracleClientTests.ConnectString;

        /// <summary>
        /// Runs show, which opens a modal T; a timer on the dialog's message loop lets fill change
        /// the open dialog and then presses its accept button.
        /// </summary>
        private static T Submit<T>(Func<T> show, Action<T> fill) where T : Form
        {
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Ticks can fire before show has created the dialog; those ticks return early,
                    // and the timer keeps polling every 50 ms on the message loop that ShowDialog
                    // pumps.
                    T dialog = Application.OpenForms.OfType<T>().FirstOrDefault();
                    if (dialog == null) return;
                    // The timer is stopped before fill runs, so the accept button is pressed only
                    // once.
                    timer.Stop();
                    fill(dialog);
                    dialog.AcceptButton.PerformClick();
                };
                timer.Start();
                return show();
            }
        }

        [Fact]
        public void GetRecipientsReadsTheViewAndReconnectsWhenForced()
        {
            Assert.Equal(Sample, RequestDetails.GetRecipients(ConnectString, true));
            // Keeps the first four parts (host, user, password, schema) and sets the fifth to
            // other, so "h|u|p|s|id" becomes "h|u|p|s|other".
            string other = string.Join("|", ConnectString.Split('|'), 0, 4) + "|other";
            RequestDetails.GetRecipients(other);
            // Without the force flag, the shared session is expected to keep the user id it
            // already had; only the forced call below takes on "other".
            Assert.Equal(MSOracleClientTests.Part(4), SessionHandler.SharedInstance(null).UserId);
            Assert.Equal(Sample, RequestDetails.GetRecipients(other, true));
            Assert.Equal("other", SessionHandler.SharedInstance(null).UserId);
        }

        [Fact]
        public void GetDetailsGivesThePickedRecipient()
        {
            using (DlgRecipient dlg = Submit(() => RequestDetails.GetDetails(ConnectString, "please", true),
                d => d.Controls.OfType<ListBox>().Single().SelectedIndex = 1))
            {
                Assert.Equal("Bob", dlg.Recipient);
                Assert.Equal("please", dlg.Description);
            }
            using (DlgRecipient dlg = Submit(() => RequestDetails.GetDetails(ConnectString, null), d => { }))
            {
                Assert.Null(dlg.Recipient);
            }
        }

        [Fact]
        public void GetUserDetailsChecksEveryRecipientByDefault()
        {
            using (DlgMultiRecipients dlg = Submit(() => RequestDetails.GetUserDetails(ConnectString, "all", true),
                d => d.Controls.OfType<TextBox>().Single().Text += "!"))
            {
                Assert.Equal(Sample, dlg.Recipients);
                Assert.Equal("all!", dlg.Description);
            }
            using (DlgMultiRecipients dlg = Submit(() => RequestDetails.GetUserDetails(ConnectString, "none"), d => { }))
            {
                Assert.Null(dlg.Recipients);
            }
        }
    }
}
