using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using DraveRo.WebDialerUtils;
using Microsoft.Win32;
using WelleNo;
using WelleNo.WebDialerUtils;
using Xmpp;
using Xmpp.Protocol;
using Xunit;

namespace MelneRix.Tests
{
    /// <summary>
    /// Registry values the dialer reads through CommandLine, pointing at the stand-ins on this
    /// machine (web services on 127.0.0.1:8088, see stubs/WebServices/Dialer.cs). Set before the
    /// first CommandLine.GetInstance() of the test process.
    /// </summary>
    public static class DialerSettings
    {
        public const string Key = @"HKEY_CURRENT_USER\Software\Zenbenex\MelneRix";
        public const string WebServices = "http://127.0.0.1:8088";

        /// <summary>Frank and Grace (stubs/WebServices/accounts.json): their SIP user is their number.</summary>
        public const string Frank = "0014155550106", Grace = "00442075550107", Password = "secret";

        static DialerSettings()
        {
            Registry.SetValue(Key, "CallHistoryURL", WebServices + "/callhistory");
            Registry.SetValue(Key, "CheckBalanceURL", WebServices + "/checkbalance");
            Registry.SetValue(Key, "CountryCodeURL", WebServices + "/countrycode");
            Registry.SetValue(Key, "ContactListURL", WebServices + "/contactlist");
            Registry.SetValue(Key, "ContactsSyncURL", WebServices + "/contactssync");
            Registry.SetValue(Key, "SIPServer", "127.0.0.1");
            Registry.SetValue(Key, "SIPPort", "5060");
            Registry.SetValue(Key, "PresenceServer", "localhost");
            Registry.SetValue(Key, "PresenceServerPort", "5222");
            Registry.SetValue(Key, "BuildVersion", "1.0.0.0");
            // Ports CommandLine parses whatever the test: missing ones make it throw.
            foreach (string port in new[] { "IMServerPort", "FBServerPort" })
            {
                if (Registry.GetValue(Key, port, null) == null)
                    Registry.SetValue(Key, port, "5222");
            }
            // Windows always sets it; ZenbenexSIP.Login puts it in the SIP user agent.
            if (Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") == null)
                Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", "AMD64");
        }

        public static CommandLine CommandLine
        {
            get { return CommandLine.GetInstance(); }
        }

        /// <summary>Waits for an event raised on a worker thread.</summary>
        public static void Wait(ManualResetEventSlim raised)
        {
            Assert.True(raised.Wait(TimeSpan.FromSeconds(20)), "the event was not raised");
        }
    }

    public class DialerTests
    {
        private readonly CommandLine commandLine = DialerSettings.CommandLine;

        /// <summary>The pjsip stand-in's test hook (stubs/pjsip/pjsipDll.c): a call arrives from a SIP URI.</summary>
        [DllImport("pjsipDll.dll")]
        private static extern int stub_incoming_call(int accountId, string from);

        #region SIP

        /// <summary>What ZenbenexSIP reported, in order, as "event id state".</summary>
        private readonly BlockingCollection<string> sipEvents = new BlockingCollection<string>();

        private string NextSIPEvent()
        {
            string sipEvent;
            Assert.True(sipEvents.TryTake(out sipEvent, TimeSpan.FromSeconds(20)), "no SIP event");
            return sipEvent;
        }

        /// <summary>Signs Frank in to the SIP server as the dial pad does, and gives the account id.</summary>
        private ZenbenexSIP SignIn(out int accountId)
        {
            commandLine.SIPUser = DialerSettings.Frank;
            commandLine.SIPPassword = DialerSettings.Password;
            var sip = new ZenbenexSIP();
            sip.OnSIPRegisteration += (id, status) => sipEvents.Add("registration " + id + " " + status);
            sip.OnCallConnecting += (id, state) => sipEvents.Add("connecting " + id);
            sip.OnCallConnected += (id, state) => sipEvents.Add("connected " + id);
            sip.OnCallDisconnected += (id, state) => sipEvents.Add("disconnected " + id);
            sip.OnCallIncoming += (id, number) => sipEvents.Add("incoming " + id + " " + number);
            sip.Login();
            string[] registration = NextSIPEvent().Split(' ');
            Assert.Equal("registration", registration[0]);
            Assert.Equal("200", registration[2]);
            accountId = int.Parse(registration[1]);
            return sip;
        }

        [Fact]
        public void SIPSignIn_ReportsRegistration200()
        {
            int accountId;
            SignIn(out accountId);
            Assert.True(accountId >= 0);
        }

        [Fact]
        public void MakeCall_ReportsConnectingThenConnected()
        {
            int accountId;
            ZenbenexSIP sip = SignIn(out accountId);

            sip.MakeCall("0014155550101");

            string connecting = NextSIPEvent();
            Assert.StartsWith("connecting ", connecting);
            Assert.Equal("connected " + connecting.Split(' ')[1], NextSIPEvent());
        }

        [Fact]
        public void DropCall_ReportsDisconnected()
        {
            int accountId;
            ZenbenexSIP sip = SignIn(out accountId);
            sip.MakeCall("0014155550101");
            NextSIPEvent();
            string connected = NextSIPEvent();

            sip.DropCall();

            Assert.Equal("disconnected " + connected.Split(' ')[1], NextSIPEvent());
        }

        [Fact]
        public void IncomingCall_IsReportedAndAnswered()
        {
            int accountId;
            ZenbenexSIP sip = SignIn(out accountId);

            int callId = stub_incoming_call(accountId, "sip:0014155550101@127.0.0.1");

            Assert.Equal("incoming " + callId + " sip:0014155550101@127.0.0.1", NextSIPEvent());
            sip.AnswerCall();
            Assert.Equal("connected " + callId, NextSIPEvent());
        }

        #endregion

        #region Web dialer services

        [Fact]
        public void CheckBalance_ReadsAmountAndCurrency()
        {
            var received = new ManualResetEventSlim();
            var checkBalance = new CheckBalance(commandLine.CheckBalanceURL);
            checkBalance.OnCheckBalanceResponseReceived += () => received.Set();

            checkBalance.GetUserBalance(DialerSettings.Grace, DialerSettings.Password);

            DialerSettings.Wait(received);
            Assert.Equal("3.00", checkBalance.Ammount);
            Assert.Equal("USD", checkBalance.Currency);
        }

        [Fact]
        public void CheckBalance_WrongPassword_ReportsUnavailable()
        {
            var received = new ManualResetEventSlim();
            var checkBalance = new CheckBalance(commandLine.CheckBalanceURL);
            checkBalance.OnCheckBalanceResponseReceived += () => received.Set();

            checkBalance.GetUserBalance(DialerSettings.Grace, "wrong");

            DialerSettings.Wait(received);
            Assert.Equal("Unavailable", checkBalance.Ammount);
            Assert.Equal(string.Empty, checkBalance.Currency);
        }

        [Fact]
        public void LastCallLog_AfterACall_GivesTheServersRecord()
        {
            // The vendor's SIP server logs the finished call; here the test does it in its place.
            using (var sipServer = new WebClient())
            {
                sipServer.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                sipServer.UploadString(DialerSettings.WebServices + "/callrecord",
                    "username=" + DialerSettings.Frank + "&password=secret&number=0014155550101&duration=00:02:17");
            }
            var received = new ManualResetEventSlim();
            var lastCallLog = new LastCallLog(commandLine.CallHistoryURL);
            lastCallLog.OnLastCallLogReceived += () => received.Set();
            lastCallLog.OnErrorOccurred += () => received.Set();
            lastCallLog.UpdateCredentials(DialerSettings.Frank, DialerSettings.Password, 1);
            lastCallLog.NumberDialed = "0014155550101";

            lastCallLog.GetLastCallLog();

            DialerSettings.Wait(received);
            HistoryContact call = Assert.Single(lastCallLog.UserCallHistory);
            Assert.Equal("0014155550101", call.Number);
            Assert.Equal("00:02:17", call.Duration);
        }

        [Fact]
        public void CallHistoryBindable_FetchFilterReset_KeepOneCollection()
        {
            var received = new ManualResetEventSlim();
            CallHistoryBindable history = CallHistoryBindable.GetInstance();
            var bound = history.UserCallHistory;
            history.SetCredentials(commandLine.CallHistoryURL, DialerSettings.Grace, DialerSettings.Password);
            history.OnCallHistoryReceived += () => received.Set();

            history.GetCallHistory();
            DialerSettings.Wait(received);
            history.ParseResponse(history.CallHistoryText);

            Assert.Equal(new[] { "0014155550106", "00442075550103", "0014155550106" }, bound.Select(c => c.Number));
            Assert.Equal("2024-05-04 11:20:00", bound[0].CallTime);

            history.FilterCallHistory("0044");
            Assert.Equal(new[] { "00442075550103" }, bound.Select(c => c.Number));

            history.Reset();
            Assert.Empty(bound);
            Assert.Same(bound, history.UserCallHistory);
        }

        [Fact]
        public void CountryCode_OfOwnNumber()
        {
            var received = new ManualResetEventSlim();
            string code = null;
            var countryCode = new CountryCode();
            countryCode.OnCountryCodeReceived += c => { code = c; received.Set(); };

            countryCode.GetCountryCode(commandLine.GetCountryCodeURL, DialerSettings.Grace, DialerSettings.Password, DialerSettings.Grace);

            DialerSettings.Wait(received);
            Assert.Equal("44", code);
        }

        #endregion

        #region Dialer contacts

        [Fact]
        public void DialerContactList_FetchFilterAndSIPStatus()
        {
            var received = new ManualResetEventSlim();
            ContactList contactList = ContactList.GetInstance();
            var bound = contactList.SyncedContactList;
            contactList.SetCredentials(commandLine.ContactListURL, string.Empty, string.Empty);
            contactList.OnContactListReceived += () => received.Set();
            contactList.UpdateCredentials(DialerSettings.Frank, DialerSettings.Password);

            contactList.GetContactList();
            DialerSettings.Wait(received);
            contactList.ParseResponse(contactList.UserContacts);
            Assert.Equal(new[] { "Grace", "Alice", "Bob Office" }, bound.Select(c => c.Name));

            contactList.FilterContactList("ali");
            Contact alice = Assert.Single(bound);
            Assert.Equal(Status.Offline, alice.SIPStatus);

            // Alice's number signs in to the VSip gateway, which tells the presence client.
            XDocument packet = XDocument.Parse("<presence from='0014155550101@vsip.localhost' to='" + DialerSettings.Frank + "@localhost/VDIM'><show>away</show></presence>");
            Presence presence = Presence.Parse(packet.Elements(), packet);
            Assert.Equal(GatewayType.VSip, presence.Gateway);
            contactList.UpdateContactSIPStatus(presence);
            Assert.Equal(Status.Away, alice.SIPStatus);

            contactList.FilterContactList(string.Empty);
            Assert.Equal(3, bound.Count);
            Assert.Same(bound, contactList.SyncedContactList);
        }

        [Fact]
        public void ContactListUploader_UploadsAndServerAnswers200()
        {
            var received = new ManualResetEventSlim();
            string response = null;
            var uploader = new ContactListUploader();
            uploader.OnContactsUploaded += r => { response = r; received.Set(); };
            uploader.OnErrorOccurred += r => { response = r; received.Set(); };

            uploader.UploadContactList(DialerSettings.Grace, DialerSettings.Password,
                "<contacts><contact name=\"Frank\" number=\"0014155550106\" /></contacts>");

            DialerSettings.Wait(received);
            Assert.Contains("200", response);
        }

        #endregion

        #region Recent calls

        [Fact]
        public void RecentCallHistory_RoundTripPerUserThroughRecentCallHistories()
        {
            RecentCallHistory recent = RecentCallHistory.GetInstance();
            RecentCallHistories stored = RecentCallHistories.GetInstance();

            recent.Clear();
            recent.Add("0014155550101", RecentContact.CallStatus.Dialed, "00:01:02", RecentContact.CallGateway.Zenbenex);
            recent.Add("someone@gmail.com", RecentContact.CallStatus.Received, "00:00:40", RecentContact.CallGateway.GTalk);
            stored.UpdateRecentCallHistory(DialerSettings.Frank, recent.ToString());
            recent.Clear();
            recent.Add("00442075550103", RecentContact.CallStatus.Missed, "00:00:00", RecentContact.CallGateway.Zenbenex);
            stored.UpdateRecentCallHistory(DialerSettings.Grace, recent.ToString());
            stored.Save();

            stored.Load();
            recent.Clear();
            recent.Parse(stored.GetRecentCallHistory(DialerSettings.Frank));
            Assert.Equal(new[] { "someone@gmail.com", "0014155550101" }, recent.Numbers.Select(c => c.ContactNumber));
            RecentContact newest = recent.Numbers[0];
            Assert.Equal(RecentContact.CallStatus.Received, newest.CallType);
            Assert.Equal("00:00:40", newest.CallDuration);
            Assert.Equal(RecentContact.CallGateway.GTalk, newest.Gateway);

            recent.Clear();
            recent.Parse(stored.GetRecentCallHistory(DialerSettings.Grace));
            RecentContact missed = Assert.Single(recent.Numbers);
            Assert.Equal("00442075550103", missed.ContactNumber);
            Assert.Equal(RecentContact.CallStatus.Missed, missed.CallType);
        }

        #endregion
    }
}
