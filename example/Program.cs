using System;
using AnRequest;

namespace Example
{
    /// <summary>
    /// Asks for one recipient, then for several, from the database named by the SessionHandler
    /// connect string in the first argument, and prints what was picked and typed in each.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            using (DlgRecipient one = RequestDetails.GetDetails(args[0], "Pick one recipient"))
            {
                Console.WriteLine("Recipient: {0}; message: {1}", one.Recipient, one.Description);
            }
            using (DlgMultiRecipients many = RequestDetails.GetUserDetails(args[0], "Pick recipients"))
            {
                string picked = many.Recipients == null ? "(none)" : string.Join(", ", many.Recipients);
                Console.WriteLine("Recipients: {0}; message: {1}", picked, many.Description);
            }
        }
    }
}
