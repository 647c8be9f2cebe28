using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using WelleNo;
using Xmpp;
using Xmpp.Protocol;
using Xunit;
using AutenticationResult = Xmpp.Protocol.Authentication.AutenticationResult;

namespace MelneRix.Tests
{
    /// <summary>
    /// The XMPP test classes share the process-wide ContactList, ContactsPersonalImages and
    /// Services, so they run one after another.
    /// </summary>
    [CollectionDefinition("Xmpp")]
    public class XmppCollection
    {
    }

    /// <summary>
    /// Signs clients in to prosody (stubs/start.sh) as IMTabPage.LoginToIM does, at the server the
    /// registry settings name (src/MelneRix.reg, read through CommandLine), each with a resource of
    /// its own unless told, and closes them after the test.
    /// </summary>
    public abstract class XmppTestClient : IDisposable
    {
        protected const int Timeout = 15000;

        List<XmppClient> clients = new List<XmppClient>();

        /// <summary>
        /// A client set up as IMTabPage.LoginToIM sets it up (IMServer, IMServerPort), or as the
        /// dialer's presence client when given PresenceServer, authenticating as soon as the stream
        /// is up (client_OnConnectionEstablished).
        /// </summary>
        protected XmppClient NewClient(string user, string password, int port = 0, string host = null, string resource = null)
        {
            CommandLine settings = ShellRegistry.CommandLine;
            XmppClient client = new XmppClient();
            client.Host = host ?? settings.IMServerHost;
            client.Port = port != 0 ? port : settings.IMServerPort;
            client.Account = new XmppAccount(user, password, resource ?? "test-" + Guid.NewGuid().ToString("N"), client.Host, XmppServices.Jabber);
            client.OnConnectionEstablished += () => client.Authenticate();
            clients.Add(client);
            return client;
        }

        /// <summary>
        /// A client set up as DialerContactListChildTabPane.LoginToPresenceServer sets it up.
        /// </summary>
        protected XmppClient PresenceClient(string user)
        {
            CommandLine settings = ShellRegistry.CommandLine;
            return NewClient(user, "secret", settings.PresenceServerPort, settings.PresenceServerHost, "VDIM");
        }

        /// <summary>
        /// Signs in and sends the own presence, as IMTabPage does once the roster is there.
        /// Handlers that must see what arrives at sign-in are hooked by setup before connecting.
        /// </summary>
        protected XmppClient SignIn(string user, Presence.PresenceType status = Presence.PresenceType.Available, string message = "", Action<XmppClient> setup = null)
        {
            return SignIn(NewClient(user, "secret"), status, message, setup);
        }

        protected XmppClient SignIn(XmppClient client, Presence.PresenceType status = Presence.PresenceType.Available, string message = "", Action<XmppClient> setup = null)
        {
            string user = client.Account.User;
            BlockingCollection<AutenticationResult> results = new BlockingCollection<AutenticationResult>();
            client.OnAuthenticationResponse += r => results.Add(r);
            if (setup != null)
                setup(client);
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
    }
}
