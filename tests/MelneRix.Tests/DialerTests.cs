/*
 * Drives the dialer classes end to end: SIP sign-in and calls through ZenbenexSIP, the balance,
 * call history, country code and contact web requests, SIP presence arriving over XMPP, and
 * per-user recent-call storage. Every SIP callback is turned into a "kind id …" string and queued
 * in order. NextSIPEvent takes them one at a time, and the SIPSignIn and Dial helpers consume
 * exactly the events they expect, so a test reads only what follows. Web requests finish
 * asynchronously: each test ties the completion event to a ManualResetEvent and waits with
 * ShellRegistry.WaitFor before reading results. The singletons keep state across tests, so several
 * tests check that a bound collection is changed in place rather than replaced.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using DraveRo.WebDialerUtils;
using WelleNo;
using WelleNo.WebDialerUtils;
using Xmpp;
using Xmpp.Protocol;
using Xunit;

namespace MelneRix.Tests
{
    /// <summary>
    /// The dialer's jobs against the pjsip stand-in, the web-services stand-in and the presence
    /// server; CommandLine reads src/MelneRix.reg (through ShellRegistry), which points at them.
    /// The dialer contacts share the process-wide ContactList with the XMPP tests.
    /// </summary>
    [Collection("Xmpp")]
    public class DialerTests : XmppTestClient
    {
        /// <summary>
        /// Frank, Grace and Alice (stubs/WebServices/accounts.json): their SIP user is their registered
        /// number with its leading zeros trimmed, as the login screen makes it.
        /// </summary>
        private const string Frank = "14155550106", Grace = "442075550107", Alice = "14155550101", Password = "secret";

        /// <summary>
        /// SIPSignIn writes the SIP user and password into this shared instance before each Login,
        /// which is called with no arguments.
        /// </summary>
        private readonly CommandLine commandLine = ShellRegistry.CommandLine;

        /// <summary>
        /// Runs once, before the class is first used. It keeps an existing value and sets one only
        /// where the variable is missing.
        /// </summary>
        static DialerTests()
        {
            // Windows always sets it; ZenbenexSIP.Login puts it in the SIP user agent.
            if (Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") == null)
                Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", "AMD64");
        }

        /// <summary>The pjsip stand-in's test hook (stubs/pjsip/pjsipDll.c): a call arrives from a SIP URI.</summary>
        [DllImport("pjsipDll.dll")]
        private static extern int stub_incoming_call(int accountId, string from);

        #region SIP

        /// <summary>What ZenbenexSIP reported, in order, as "event id state".</summary>
        private readonly BlockingCollection<string> sipEvents = new BlockingCollection<string>();

        /// <summary>
        /// Blocks for up to 20 seconds and fails the test when nothing arrives. Events are removed
        /// as they are read, so successive calls return them in arrival order. xUnit builds a new
        /// instance for each test, so each test has its own queue.
        /// </summary>
        private string NextSIPEvent()
        {
            string sipEvent;
            Assert.True(sipEvents.TryTake(out sipEvent, TimeSpan.FromSeconds(20)), "no SIP event");
            return sipEvent;
        }

        /// <summary>Signs Frank in to the SIP server as the dial pad does, and gives the registration's "id state".</summary>
        private ZenbenexSIP SIPSignIn(string password, out string registration)
        {
            // These values are set on the shared CommandLine before the ZenbenexSIP is created and
            // logged in.
            commandLine.SIPUser = Frank;
            commandLine.SIPPassword = password;
            var sip = new ZenbenexSIP();
            // The connecting, connected and disconnected handlers drop their state argument, so
            // tests compare only the kind and the call id, e.g. "connected 3".
            sip.OnSIPRegisteration += (id, status) => sipEvents.Add("registration " + id + " " + status);
            sip.OnCallConnecting += (id, state) => sipEvents.Add("connecting " + id);
            sip.OnCallConnected += (id, state) => sipEvents.Add("connected " + id);
            sip.OnCallDisconnected += (id, state) => sipEvents.Add("disconnected " + id);
            sip.OnCallIncoming += (id, number) => sipEvents.Add("incoming " + id + " " + number);
            sip.Login();
            // Login must report a registration first. Splitting into at most two parts keeps "id
            // status" together: "registration 0 200" gives "registration" and "0 200".
            string[] reported = NextSIPEvent().Split(new[] { ' ' }, 2);
            Assert.Equal("registration", reported[0]);
            registration = reported[1];
            return sip;
        }

        /// <summary>Signs Frank in and gives the account id of the registration, which must be 200.</summary>
        private ZenbenexSIP SIPSignIn(out int accountId)
        {
            string registration;
            // Worked example: a registration of "0 200" passes the " 200" check and its first
            // token, "0", becomes accountId 0.
            ZenbenexSIP sip = SIPSignIn(Password, out registration);
            Assert.EndsWith(" 200", registration);
            accountId = int.Parse(registration.Split(' ')[0]);
            return sip;
        }

        /// <summary>Dials as the dial pad does and waits until the call is connected; gives its id.</summary>
        private string Dial(ZenbenexSIP sip, string number)
        {
            // A call must report connecting, then connected, with the same call id. The id is read
            // from the first event, e.g. "connecting 4" gives "4", and the second event must be
            // exactly "connected 4".
            sip.MakeCall(number);
            string connecting = NextSIPEvent();
            Assert.StartsWith("connecting ", connecting);
            string id = connecting.Split(' ')[1];
            Assert.Equal("connected " + id, NextSIPEvent());
            return id;
        }

        [Fact]
        public void SIPSignIn_ReportsRegistration200_WrongPasswordRefused()
        {
            // The first sign-in uses the right password. The second uses a fresh ZenbenexSIP with
            // a bad one and must end in status 403.
            int accountId;
            SIPSignIn(out accountId);
            Assert.True(accountId >= 0);

            string registration;
            SIPSignIn("wrong", out registration);
            Assert.EndsWith(" 403", registration);
        }

        [Fact]
        public void MakeCallThenDropCall_ReportsConnectingConnectedDisconnected()
        {
            int accountId;
            ZenbenexSIP sip = SIPSignIn(out accountId);
            // Dialed with leading zeros, the form the SIP user id drops, as the constants' comment
            // describes.
            string id = Dial(sip, "0014155550101");

            // DropCall takes no id; the disconnect must carry the id of the call Dial returned.
            sip.DropCall();

            Assert.Equal("disconnected " + id, NextSIPEvent());
        }

        [Fact]
        public void IncomingCall_IsReportedAndAnswered()
        {
            int accountId;
            ZenbenexSIP sip = SIPSignIn(out accountId);

            // The hook returns the id of the new call, and the incoming event must echo both that
            // id and the SIP URI verbatim.
            int callId = stub_incoming_call(accountId, "sip:0014155550101@127.0.0.1");

            Assert.Equal("incoming " + callId + " sip:0014155550101@127.0.0.1", NextSIPEvent());
            // AnswerCall takes no id; the connected event must name the call the hook created.
            sip.AnswerCall();
            Assert.Equal("connected " + callId, NextSIPEvent());
        }

        #endregion

        #region Web dialer services

        /// <summary>Asks the balance as the dial pad does.</summary>
        private CheckBalance Balance(string user, string password)
        {
            // The response handler only signals the event, so Ammount and Currency are read after
            // WaitFor returns.
            var received = new ManualResetEvent(false);
            var checkBalance = new CheckBalance(commandLine.CheckBalanceURL);
            checkBalance.OnCheckBalanceResponseReceived += () => received.Set();
            checkBalance.GetUserBalance(user, password);
            ShellRegistry.WaitFor(received);
            return checkBalance;
        }

        [Fact]
        public void CheckBalance_ReadsAmountAndCurrency()
        {
            CheckBalance checkBalance = Balance(Grace, Password);

            // Compared as strings, so the amount's format with two decimals is checked as well as
            // its value.
            Assert.Equal("3.00", checkBalance.Ammount);
            Assert.Equal("USD", checkBalance.Currency);
        }

        [Fact]
        public void CheckBalance_WrongPassword_ReportsUnavailable()
        {
            CheckBalance checkBalance = Balance(Grace, "wrong");

            // A refused password still raises the response event; it shows up as "Unavailable"
            // with an empty currency.
            Assert.Equal("Unavailable", checkBalance.Ammount);
            Assert.Equal(string.Empty, checkBalance.Currency);
        }

        [Fact]
        public void LastCallLog_AfterACall_GivesTheServersRecord()
        {
            // Invariant culture makes "3.00"-style amounts parse with a dot on any machine
            // culture.
            decimal before = decimal.Parse(Balance(Frank, Password).Ammount, CultureInfo.InvariantCulture);
            // As the dial pad: a call to Alice, hung up a moment after it connected; the SIP server
            // records and charges it.
            int accountId;
            ZenbenexSIP sip = SIPSignIn(out accountId);
            string id = Dial(sip, "0014155550101");
            // Keeps the call up long enough for its recorded duration to reach the one-second
            // lower bound checked below.
            Thread.Sleep(1500);
            sip.DropCall();
            Assert.Equal("disconnected " + id, NextSIPEvent());
            var received = new ManualResetEvent(false);
            var lastCallLog = new LastCallLog(commandLine.CallHistoryURL);
            lastCallLog.OnLastCallLogReceived += () => received.Set();
            // The error event also ends the wait, so a failed request shows up in the assertions
            // below instead of a timeout.
            lastCallLog.OnErrorOccurred += () => received.Set();
            lastCallLog.UpdateCredentials(Frank, Password, 1);
            // Set before GetLastCallLog; the single record returned must carry this same number.
            lastCallLog.NumberDialed = "0014155550101";

            lastCallLog.GetLastCallLog();

            ShellRegistry.WaitFor(received);
            HistoryContact call = Assert.Single(lastCallLog.UserCallHistory);
            Assert.Equal("0014155550101", call.Number);
            // The duration comes back as a TimeSpan string. With the 1.5 s pause it must fall
            // between 1 and 10 seconds.
            Assert.InRange(TimeSpan.Parse(call.Duration), TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(10));
            // one started minute at 0.10 USD (stubs/WebServices/dialer.json)
            Assert.Equal(before - 0.10m, decimal.Parse(Balance(Frank, Password).Ammount, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// CallHistoryBindable is a singleton. The test captures its UserCallHistory before
        /// fetching, then checks that parse, filter and reset all work on that same collection.
        /// </summary>
        [Fact]
        public void CallHistoryBindable_FetchFilterReset_KeepOneCollection()
        {
            var received = new ManualResetEvent(false);
            CallHistoryBindable history = CallHistoryBindable.GetInstance();
            var bound = history.UserCallHistory;
            history.SetCredentials(commandLine.CallHistoryURL, Grace, Password);
            history.OnCallHistoryReceived += () => received.Set();

            // GetCallHistory only fetches the text. The bound list is filled only when
            // ParseResponse is given CallHistoryText.
            history.GetCallHistory();
            ShellRegistry.WaitFor(received);
            history.ParseResponse(history.CallHistoryText);

            // Three records in the server's order, the first with its CallTime string exactly as
            // shown.
            Assert.Equal(new[] { "0014155550106", "00442075550103", "0014155550106" }, bound.Select(c => c.Number));
            Assert.Equal("2024-05-04 11:20:00", bound[0].CallTime);

            // Of the three numbers, only "00442075550103" contains "0044", so only that record is
            // left.
            history.FilterCallHistory("0044");
            Assert.Equal(new[] { "00442075550103" }, bound.Select(c => c.Number));

            // Reset empties the list without swapping it, so a view bound to it stays attached.
            history.Reset();
            Assert.Empty(bound);
            Assert.Same(bound, history.UserCallHistory);
        }

        [Fact]
        public void CountryCode_OfOwnNumber()
        {
            var received = new ManualResetEvent(false);
            string code = null;
            var countryCode = new CountryCode();
            // The handler gets the code as a string; the event it sets lets WaitFor return.
            countryCode.OnCountryCodeReceived += c => { code = c; received.Set(); };

            // Arguments are the URL, user, password and the number whose country code is asked,
            // here Grace's own.
            countryCode.GetCountryCode(commandLine.GetCountryCodeURL, Grace, Password, Grace);

            ShellRegistry.WaitFor(received);
            Assert.Equal("44", code);
        }

        #endregion

        #region Dialer contacts

        /// <summary>
        /// ContactList is a process-wide singleton, also used by the XMPP tests. It runs in the
        /// "Xmpp" collection so those tests do not run alongside it.
        /// </summary>
        [Fact]
        public void DialerContactList_FetchFilterAndSIPStatus()
        {
            var received = new ManualResetEvent(false);
            ContactList contactList = ContactList.GetInstance();
            var bound = contactList.SyncedContactList;
            // The URL is set here with empty credentials; UpdateCredentials supplies Frank's
            // account before the fetch.
            contactList.SetCredentials(commandLine.ContactListURL, string.Empty, string.Empty);
            contactList.OnContactListReceived += () => received.Set();
            contactList.UpdateCredentials(Frank, Password);

            contactList.GetContactList();
            ShellRegistry.WaitFor(received);
            // As with the call history, fetching and parsing are separate steps, and the bound
            // collection fills only on ParseResponse.
            contactList.ParseResponse(contactList.UserContacts);
            Assert.Equal(new[] { "Grace", "Alice", "Bob Office" }, bound.Select(c => c.Name));

            // "ali" matches "Alice", so the filter ignores case, and only one of the three names
            // matches.
            contactList.FilterContactList("ali");
            Contact alice = Assert.Single(bound);
            // Before any presence arrives, the contact's SIP status is Offline.
            Assert.Equal(Status.Offline, alice.SIPStatus);

            // Frank's and Alice's presence clients sign in to the presence server and register on
            // its VSip gateway, as the pane does; Frank's pane takes the VSip presences it gets.
            var frankRegistered = new BlockingCollection<GatewayType>();
            // The setup hooks are attached before sign-in completes. Only presences from the VSip
            // gateway are passed to UpdateContactSIPStatus.
            XmppClient frank = SignIn(PresenceClient(Frank), setup: c =>
            {
                c.OnPresenceReceived += p => { if (p.Gateway == GatewayType.VSip) contactList.UpdateContactSIPStatus(p); };
                c.OnGatewayRegistered += g => frankRegistered.Add(g);
            });
            frank.RegisterService(Frank, Password, GatewayType.VSip);
            GatewayType registered;
            // Waiting here ensures Frank is registered on VSip before Alice registers, so her
            // presence comes after his registration.
            Assert.True(frankRegistered.TryTake(out registered, Timeout) && registered == GatewayType.VSip, "Frank was not registered on VSip");
            XmppClient aliceClient = SignIn(PresenceClient(Alice));
            aliceClient.RegisterService(Alice, Password, GatewayType.VSip);

            // The alice contact object is updated in place, so polling its SIPStatus shows the
            // change without reading the list again.
            Assert.True(SpinWait.SpinUntil(() => alice.SIPStatus == Status.Online, Timeout), "Alice did not turn online");

            // An empty filter restores all three contacts in the same collection instance.
            contactList.FilterContactList(string.Empty);
            Assert.Equal(3, bound.Count);
            Assert.Same(bound, contactList.SyncedContactList);
        }

        [Fact]
        public void ContactListUploader_UploadsAndServerAnswers200()
        {
            var received = new ManualResetEvent(false);
            string response = null;
            var uploader = new ContactListUploader();
            // Success and error handlers both record the reply and end the wait. The check then
            // passes only if the reply contains 200.
            uploader.OnContactsUploaded += r => { response = r; received.Set(); };
            uploader.OnErrorOccurred += r => { response = r; received.Set(); };

            uploader.UploadContactList(Grace, Password,
                "<contacts><contact name=\"Frank\" number=\"0014155550106\" /></contacts>");

            ShellRegistry.WaitFor(received);
            Assert.Contains("200", response);
        }

        #endregion

        #region Recent calls

        [Fact]
        public void RecentCallHistory_RoundTripPerUserThroughRecentCallHistories()
        {
            // RecentCallHistory is the working list; RecentCallHistories keeps each user's list as
            // the string ToString gives.
            RecentCallHistory recent = RecentCallHistory.GetInstance();
            RecentCallHistories stored = RecentCallHistories.GetInstance();

            // Cleared before each user's entries so each stored string holds only that user's
            // calls.
            recent.Clear();
            recent.Add("0014155550101", RecentContact.CallStatus.Dialed, "00:01:02", RecentContact.CallGateway.Zenbenex);
            recent.Add("someone@gmail.com", RecentContact.CallStatus.Received, "00:00:40", RecentContact.CallGateway.GTalk);
            stored.UpdateRecentCallHistory(Frank, recent.ToString());
            recent.Clear();
            recent.Add("00442075550103", RecentContact.CallStatus.Missed, "00:00:00", RecentContact.CallGateway.Zenbenex);
            stored.UpdateRecentCallHistory(Grace, recent.ToString());
            // Save and then Load make the checks below read what was persisted, not only what is
            // held in memory.
            stored.Save();

            stored.Load();
            recent.Clear();
            recent.Parse(stored.GetRecentCallHistory(Frank));
            // Newest first: the GTalk call, added second, comes back before the dialed one.
            Assert.Equal(new[] { "someone@gmail.com", "0014155550101" }, recent.Numbers.Select(c => c.ContactNumber));
            RecentContact newest = recent.Numbers[0];
            Assert.Equal(RecentContact.CallStatus.Received, newest.CallType);
            Assert.Equal("00:00:40", newest.CallDuration);
            Assert.Equal(RecentContact.CallGateway.GTalk, newest.Gateway);

            recent.Clear();
            recent.Parse(stored.GetRecentCallHistory(Grace));
            // Grace's list holds only the missed call, so Clear between users kept Frank's entries
            // out of it.
            RecentContact missed = Assert.Single(recent.Numbers);
            Assert.Equal("00442075550103", missed.ContactNumber);
            Assert.Equal(RecentContact.CallStatus.Missed, missed.CallType);
        }

        #endregion
    }
}
