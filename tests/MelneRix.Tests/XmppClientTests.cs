using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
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
    public class XmppClientTests : IDisposable
    {
        const int Timeout = 15000;

        List<XmppClient> clients = new List<XmppClient>();

        /// <summary>
        /// A client set up as IMTabPage.LoginToIM sets it up, authenticating as soon as the stream
        /// is up (client_OnConnectionEstablished).
        /// </summary>
        XmppClient NewClient(string user, string password)
        {
            XmppClient client = new XmppClient();
            client.Host = "localhost";
            client.Port = 5222;
            client.Account = new XmppAccount(user, password, "test-" + Guid.NewGuid().ToString("N"), client.Host, XmppServices.Jabber);
            client.OnConnectionEstablished += () => client.Authenticate();
            clients.Add(client);
            return client;
        }

        /// <summary>
        /// Signs in and sends the own presence, as IMTabPage does once the roster is there.
        /// </summary>
        XmppClient SignIn(string user, Presence.PresenceType status = Presence.PresenceType.Available, string message = "")
        {
            XmppClient client = NewClient(user, "secret");
            BlockingCollection<AutenticationResult> results = new BlockingCollection<AutenticationResult>();
            client.OnAuthenticationResponse += r => results.Add(r);
            client.Connect();
            AutenticationResult result;
            Assert.True(results.TryTake(out result, Timeout), user + " got no sign-in answer");
            Assert.Equal(AutenticationResult.Authorized, result);
            client.SetMyPresence(status, message);
            return client;
        }

        public void Dispose()
        {
            foreach (XmppClient client in clients)
            {
                client.Disconnect();
                client.Cleanup();
            }
        }

        [Fact]
        public void SignIn_GetsRoster_WrongPasswordIsUnauthorized()
        {
            XmppClient client = NewClient("erin", "secret");
            BlockingCollection<AutenticationResult> results = new BlockingCollection<AutenticationResult>();
            ManualResetEventSlim rosterReceived = new ManualResetEventSlim();
            client.OnAuthenticationResponse += r => results.Add(r);
            client.OnRosterReceived += n => rosterReceived.Set();
            client.Connect();

            AutenticationResult result;
            Assert.True(results.TryTake(out result, Timeout));
            Assert.Equal(AutenticationResult.Authorized, result);
            Assert.True(rosterReceived.Wait(Timeout));

            // prosody answers a wrong password with an error that has no code attribute.
            XmppClient wrong = NewClient("erin", "wrong");
            BlockingCollection<AutenticationResult> wrongResults = new BlockingCollection<AutenticationResult>();
            wrong.OnAuthenticationResponse += r => wrongResults.Add(r);
            wrong.Connect();

            Assert.True(wrongResults.TryTake(out result, Timeout));
            Assert.Equal(AutenticationResult.Unauthorized, result);
            Assert.False(wrong.Connected);
        }

        [Fact]
        public void OwnPresence_IsSeenByContact()
        {
            XmppClient alice = SignIn("alice");
            alice.OnAddRequest += xid => alice.RespondAddRequest(xid, true);

            XmppClient bob = SignIn("bob");
            bob.OnAddRequest += xid => bob.RespondAddRequest(xid, true);
            BlockingCollection<Presence> fromAlice = new BlockingCollection<Presence>();
            bob.OnPresenceReceived += p => { if (p.From.Login == "alice") fromAlice.Add(p); };
            // Known from an earlier run or accepted now: either way alice's presence reaches bob.
            bob.AddContact("alice", GatewayType.None);
            Presence presence;
            Assert.True(fromAlice.TryTake(out presence, Timeout), "bob never saw alice");

            alice.SetMyPresence(Presence.PresenceType.Away, "at lunch <back at 2 & 3>");

            // Earlier presences from alice carry no text.
            do
                Assert.True(fromAlice.TryTake(out presence, Timeout), "bob did not get alice's new presence");
            while (string.IsNullOrEmpty(presence.Status));
            Assert.Equal("at lunch <back at 2 & 3>", presence.Status);
            Assert.Equal(Presence.PresenceType.Away, presence.TypeEnum);
            XmppId aliceId = new XmppId("alice", "localhost");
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
            dave.OnPresenceReceived += p => { if (p.From.ToString() == dave.Account.XID.ToString()) daveAvailable.Set(); };
            Assert.True(daveAvailable.Wait(Timeout));
            Message stale;
            while (fromCarol.TryTake(out stale)) { }

            XmppClient carol = SignIn("carol");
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
            client.Cleanup();
            foreach (Thread thread in ClientThreads(client))
                Assert.True(thread.Join(Timeout), "a client thread is still running");
        }

        /// <summary>
        /// The parser thread and the connection's reader thread.
        /// </summary>
        static IEnumerable<Thread> ClientThreads(XmppClient client)
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            object parser = typeof(XmppClient).GetField("parser", flags).GetValue(client);
            object connection = typeof(XmppClient).GetField("connection", flags).GetValue(client);
            yield return (Thread)parser.GetType().GetField("parserThread", flags).GetValue(parser);
            yield return (Thread)connection.GetType().GetField("readerThread", flags).GetValue(connection);
        }
    }
}
