/*
 * Exercises XmppClient against a local XMPP server: sign-in and roster, rejection of a wrong
 * password, two sessions of one user with the same resource, presence and chat between contacts,
 * and sign-out. Client creation, SignIn and Timeout come from the base class XmppTestClient. The
 * Collection attribute makes xUnit run the tests of the "Xmpp" collection one after another.
 * Events arrive on client threads, so handlers pass results to the test thread through
 * BlockingCollection or ManualResetEventSlim, and the test waits with Timeout. The last test reads
 * private fields by reflection to join the client's threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using WelleNo;
using WelleNo.WebDialerUtils;
using Xmpp;
using Xmpp.Protocol;
using Xunit;
using AutenticationResult = Xmpp.Protocol.Authentication.AutenticationResult;

namespace MelneRix.Tests
{
    /// <summary>
    /// The XMPP jobs through XmppClient as IMTabPage drives it, against prosody on 127.0.0.1:5222
    /// (stubs/start.sh). Each test signs in with its own accounts and a resource of its own.
    /// </summary>
    [Collection("Xmpp")]
    public class XmppClientTests : XmppTestClient
    {
        [Fact]
        public void SignIn_GetsRoster_WrongPasswordIsUnauthorized()
        {
            XmppClient client = NewClient("erin", "secret");
            // Results are raised on another thread; TryTake with a timeout waits for the first
            // one.
            BlockingCollection<AutenticationResult> results = new BlockingCollection<AutenticationResult>();
            ManualResetEventSlim rosterReceived = new ManualResetEventSlim();
            client.OnAuthenticationResponse += r => results.Add(r);
            client.OnRosterReceived += n => rosterReceived.Set();
            client.Connect();

            AutenticationResult result;
            Assert.True(results.TryTake(out result, Timeout));
            // The correct password must be authorized, and the roster must then arrive as well.
            Assert.Equal(AutenticationResult.Authorized, result);
            Assert.True(rosterReceived.Wait(Timeout));

            // prosody answers a wrong password with an error that has no code attribute.
            XmppClient wrong = NewClient("erin", "wrong");
            BlockingCollection<AutenticationResult> wrongResults = new BlockingCollection<AutenticationResult>();
            wrong.OnAuthenticationResponse += r => wrongResults.Add(r);
            wrong.Connect();

            Assert.True(wrongResults.TryTake(out result, Timeout));
            Assert.Equal(AutenticationResult.Unauthorized, result);
            // A rejected client must not stay connected.
            Assert.False(wrong.Connected);
        }

        /// <summary>
        /// The login screen's sign-in: the registered number looked up and trimmed of its leading
        /// zeros (LoginScreen.OnRegisteredNumberReceived) is the user of IM and of the dialer's
        /// presence client, both with the resource "VDIM"; neither replaces the other.
        /// </summary>
        [Fact]
        public void LoginScreen_TrimmedRegisteredNumber_SignsInToIMAndPresence()
        {
            CommandLine settings = ShellRegistry.CommandLine;
            string number = null;
            ManualResetEvent received = new ManualResetEvent(false);
            RegisteredNumber registeredNumber = new RegisteredNumber();
            registeredNumber.OnRegisteredNumberReceived += n => { number = n; received.Set(); };
            registeredNumber.GetRegisteredNumber(settings.GetRegisteredNumberURL, "alice");
            ShellRegistry.WaitFor(received);
            // Trims leading zeros as the login screen does; for example, "00123" becomes "123".
            string user = number.TrimStart('0');

            // The IM client and the presence client use the same user and the same resource.
            XmppClient im = SignIn(NewClient(user, "secret", resource: "VDIM"));
            ManualResetEventSlim imDropped = new ManualResetEventSlim();
            // Either a disconnect or a connection error counts as the IM client being thrown out.
            im.OnDisconnect += () => imDropped.Set();
            im.OnConnectionError += ex => imDropped.Set();
            XmppClient presence = SignIn(PresenceClient(user));

            // Waits two seconds for a drop; Wait returning false because nothing happened is the
            // passing case.
            Assert.False(imDropped.Wait(2000), "the presence client's sign-in threw the IM client out");
            Assert.True(im.Connected && presence.Connected);
        }

        [Fact]
        public void OwnPresence_IsSeenByContact()
        {
            XmppClient alice = SignIn("alice");
            // Both sides accept any add request, so the subscription is granted whichever side
            // asks first.
            alice.OnAddRequest += xid => alice.RespondAddRequest(xid, true);

            XmppClient bob = SignIn("bob");
            bob.OnAddRequest += xid => bob.RespondAddRequest(xid, true);
            BlockingCollection<Presence> fromAlice = new BlockingCollection<Presence>();
            // Only presences from the other account are queued.
            bob.OnPresenceReceived += p => { if (p.From.Login == "alice") fromAlice.Add(p); };
            // Known from an earlier run or accepted now: either way alice's presence reaches bob.
            bob.AddContact("alice", GatewayType.None);
            Presence presence;
            Assert.True(fromAlice.TryTake(out presence, Timeout), "bob never saw alice");

            // The status text holds <, > and &, which must survive the trip to the contact
            // unchanged.
            alice.SetMyPresence(Presence.PresenceType.Away, "at lunch <back at 2 & 3>");

            // Earlier presences from alice carry no text.
            do
                Assert.True(fromAlice.TryTake(out presence, Timeout), "bob did not get alice's new presence");
            while (string.IsNullOrEmpty(presence.Status));
            Assert.Equal("at lunch <back at 2 & 3>", presence.Status);
            Assert.Equal(Presence.PresenceType.Away, presence.TypeEnum);
            XmppId aliceId = new XmppId("alice", "localhost");
            // The contact list reports the away state as "away" along with the status text, both
            // looked up by the contact's id.
            Assert.Equal("away", bob.ContactList.GetStatus(aliceId));
            Assert.Equal("at lunch <back at 2 & 3>", bob.ContactList.GetMessage(aliceId));
        }

        [Fact]
        public void Chat_ArrivesExactly()
        {
            XmppClient dave = SignIn("dave");
            BlockingCollection<Message> fromCarol = new BlockingCollection<Message>();
            dave.OnMessageReceived += m => { if (m.From != null && m.From.Login == "carol" && m.Body != null) fromCarol.Add(m); };
            // dave is available once prosody hands him his own presence.
            ManualResetEventSlim daveAvailable = new ManualResetEventSlim();
            // The account's own presence is recognized by comparing the full ids as strings.
            dave.OnPresenceReceived += p => { if (p.From.ToString() == dave.Account.XID.ToString()) daveAvailable.Set(); };
            Assert.True(daveAvailable.Wait(Timeout));
            Message stale;
            // Discards any message from the sender that is already queued, so only the message
            // sent below is checked.
            while (fromCarol.TryTake(out stale)) { }

            XmppClient carol = SignIn("carol");
            // The body holds <, > and &, and the assertion checks that it arrives unchanged.
            carol.SendMessage(new XmppId("dave", "localhost", null), "a<b & c>");

            Message message;
            Assert.True(fromCarol.TryTake(out message, Timeout));
            Assert.Equal("a<b & c>", message.Body);
        }

        [Fact]
        public void SignOut_ServerClosesStream_NoThreadLeft()
        {
            XmppClient client = SignIn("erin");
            ManualResetEventSlim disconnected = new ManualResetEventSlim();
            client.OnDisconnect += () => disconnected.Set();

            client.LogOut();

            Assert.True(disconnected.Wait(Timeout));
            // Cleanup is called only after OnDisconnect has fired; each client thread must then
            // end within Timeout.
            client.Cleanup();
            foreach (Thread thread in ClientThreads(client))
                Assert.True(thread.Join(Timeout), "a client thread is still running");
        }

        /// <summary>
        /// The parser thread and the connection's reader thread.
        /// </summary>
        static IEnumerable<Thread> ClientThreads(XmppClient client)
        {
            // Reads private fields by name: if parser, connection, parserThread or readerThread is
            // renamed, GetField returns null and this helper throws.
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            object parser = typeof(XmppClient).GetField("parser", flags).GetValue(client);
            object connection = typeof(XmppClient).GetField("connection", flags).GetValue(client);
            yield return (Thread)parser.GetType().GetField("parserThread", flags).GetValue(parser);
            yield return (Thread)connection.GetType().GetField("readerThread", flags).GetValue(connection);
        }
    }
}
