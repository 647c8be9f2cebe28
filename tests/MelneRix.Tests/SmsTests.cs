/*
 * Tests the SMS jobs: sending a message and reading it back from the history, rejecting a wrong
 * password, and filtering the contact list in place. SmsTestSettings puts the signed-in user's
 * credentials onto the shared CommandLine and builds the same form body the SMS pane posts.
 * Asynchronous calls wait on a ManualResetEventSlim that the success or error handler sets.
 * Handlers added to the object returned by SMSHistory.GetInstance are removed in finally, so they
 * do not fire during other tests that use it.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using DraveRo.WebDialerUtils;
using WelleNo;
using WelleNo.WebDialerUtils;
using Xunit;

namespace MelneRix.Tests
{
    /// <summary>
    /// The signed-in user the SMS tab would have: smsuser of the web-services stand-in (CommandLine
    /// reads src/MelneRix.reg through ShellRegistry).
    /// </summary>
    public static class SmsTestSettings
    {
        public static CommandLine SignedIn()
        {
            CommandLine commandLine = ShellRegistry.CommandLine;
            // As sign-in sets them (IxleLio.cs: UserName = the registered number, its leading zeros
            // trimmed by the login screen).
            commandLine.UserName = "14155550110";
            commandLine.Password = "secret";
            return commandLine;
        }

        /// <summary>The form SendSMSChildTabPane.btnSendSMS_OnClick posts, built the same way.</summary>
        public static string PaneForm(CommandLine cmdLine, string[] recipients, string text)
        {
            // The recipients are joined with ";", which is then turned into ",". Spaces are
            // dropped and "+" is escaped as %2B so the form decoder does not read it as a space.
            // For example, {"+44 20", "0014"} becomes %2B4420,0014.
            string tophone = string.Join(";", recipients).Replace(";", ",").Replace(" ", "").Replace("+", "%2B");
            // "%" is escaped first, so the "%" signs added by the later replacements are not
            // escaped again. For example, "5 & 50% + x" becomes "5 %26 50%25 %2B x", and the
            // spaces are left as they are.
            string message = text.Replace("%", "%25").Replace("+", "%2B").Replace("&", "%26");
            // Only the user name and password go through Uri.EscapeDataString; tophone and message
            // carry just the escapes above.
            return string.Format(@"language=en&username={0}&password={1}&tophone={2}&CCode=00&message={3}", Uri.EscapeDataString(cmdLine.UserName), Uri.EscapeDataString(cmdLine.Password), tophone, message);
        }
    }

    public class SmsTests
    {
        /// <summary>
        /// Upper bound for each asynchronous wait in these tests.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        [Fact]
        public void SendMessage_AnswersWithTheServersText_AndTheHistoryListsIt()
        {
            CommandLine cmdLine = SmsTestSettings.SignedIn();
            // Random suffixes make this run's numbers distinct, so the history entries checked
            // below can only come from this send.
            string first = "+4420" + new Random().Next(10000000, 99999999);
            string second = "00141555" + new Random().Next(10000, 99999);

            SendSMS sendSMS = new SendSMS();
            string answer = null;
            bool failed = false;
            var done = new ManualResetEventSlim();
            sendSMS.OnMessageSent += response => { answer = response; done.Set(); };
            sendSMS.OnErrorOccurred += () => { failed = true; done.Set(); };

            SynchronizationContext previous = SynchronizationContext.Current;
            // A context is installed for the call, as the pane's UI thread would have one, and the
            // previous context is restored in finally.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try
            {
                sendSMS.SendMessage(cmdLine.SendSMSURL, SmsTestSettings.PaneForm(cmdLine, new[] { first, second }, "Meet at 5 & bring 50% + snacks"));
                Assert.True(done.Wait(Wait));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            Assert.False(failed);
            // The reply lists the numbers as typed, joined by ", ", so the escaped "+" must reach
            // the server as a plus sign.
            Assert.StartsWith("Message sent to " + first + ", " + second + ".", answer);

            SMSHistory history = SMSHistory.GetInstance();
            var received = new ManualResetEventSlim();
            // Kept in a variable so that the same delegate can be unsubscribed in finally.
            SMSHistory.SMSHistoryReceived onReceived = () => received.Set();
            history.OnSMSHistoryReceived += onReceived;
            try
            {
                history.GetSMSHistory(cmdLine.SMSHistoryURL, cmdLine.UserName, cmdLine.Password);
                Assert.True(received.Wait(Wait));
            }
            finally
            {
                history.OnSMSHistoryReceived -= onReceived;
            }
            // ParseResponse fills UserSMSHistory from the received text, one entry per recipient
            // in the order they were sent.
            history.ParseResponse(history.SMSHistoryText);

            Assert.Equal(first, history.UserSMSHistory[0].Number);
            Assert.Equal(second, history.UserSMSHistory[1].Number);
            // SentTime is parsed as local time; Duration makes the one-minute window hold on
            // either side of now.
            DateTime sentAt = DateTime.ParseExact(history.UserSMSHistory[0].SentTime, "yyyy-MM-dd HH:mm:ss", null);
            Assert.True((DateTime.Now - sentAt).Duration() < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void GetSMSHistory_WithAWrongPassword_RaisesError()
        {
            CommandLine cmdLine = SmsTestSettings.SignedIn();
            SMSHistory history = SMSHistory.GetInstance();
            var failed = new ManualResetEventSlim();
            SMSHistory.ErrorOccurred onError = () => failed.Set();
            history.OnErrorOccurred += onError;
            try
            {
                history.GetSMSHistory(cmdLine.SMSHistoryURL, cmdLine.UserName, "wrong");
                // Only the error event is awaited, so a success event leaves the wait to time out
                // and the assertion to fail.
                Assert.True(failed.Wait(Wait));
            }
            finally
            {
                history.OnErrorOccurred -= onError;
            }
        }

        [Fact]
        public void FilterRecords_MatchesNameOrNumberInPlace_AndEmptyTextShowsAll()
        {
            SMSContactList contactList = SMSContactList.GetInstance();
            ObservableCollection<SMSContact> bound = contactList.SyncedContacts;
            // The setter must copy the new items into the existing bound collection rather than
            // replace it, as the assertions below check.
            contactList.SyncedContacts = new ObservableCollection<SMSContact>
            {
                new SMSContact { Name = "Alice Smith", Number = "+14155550101" },
                new SMSContact { Name = "Bob Jones", Number = "0044207555" },
                new SMSContact { Name = "Carol Alison", Number = "+33155550103" },
            };
            Assert.Same(bound, contactList.SyncedContacts);
            Assert.Equal(3, bound.Count);

            // Matching ignores case and looks at both name and number: "ALI" finds "Alice Smith"
            // and "Carol Alison".
            contactList.FilterRecords("ALI");
            Assert.Equal(new[] { "Alice Smith", "Carol Alison" }, Names(bound));

            contactList.FilterRecords("0044");
            // A number prefix works too: "0044" matches only the second contact.
            Assert.Equal(new[] { "Bob Jones" }, Names(bound));

            contactList.FilterRecords("nobody");
            // Filtering removes items from the bound collection itself, so a view bound to it sees
            // the change.
            Assert.Empty(bound);

            contactList.FilterRecords(string.Empty);
            // Empty text brings all three contacts back, so the full list survives filtering.
            Assert.Equal(3, bound.Count);
        }

        private static string[] Names(ObservableCollection<SMSContact> contacts)
        {
            // Copies the names in collection order, so the assertions also check the order.
            string[] names = new string[contacts.Count];
            for (int i = 0; i < contacts.Count; i++)
                names[i] = contacts[i].Name;
            return names;
        }
    }
}
