/*
 * Unit tests for the XMPP layer: stream feature parsing, stanza parsing, address splitting, packet
 * framing over a real loopback socket, and connection failure reporting. Parser and connection
 * tests run background threads, so results come through BlockingCollection queues filled by event
 * handlers and read with TryTake timeouts. A timeout becomes a failed assertion rather than a hung
 * test. Each test that starts a thread, socket or listener shuts it down in a finally block.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xmpp;
using Xmpp.Connectivity;
using Xmpp.Protocol;
using Xunit;

namespace MelneRix.Tests
{
    /// <summary>
    /// Rules the XMPP jobs rest on: reading stream features and stanzas, splitting addresses,
    /// cutting the TCP stream into packets, reporting a failed connection.
    /// </summary>
    public class XmppRulesTests
    {
        #region Stream features
        /// <summary>
        /// The second case is a packet cut off mid-element; parsing must not throw, and both lists
        /// stay null.
        /// </summary>
        [Theory]
        [InlineData("<stream:features><mechanisms xmlns='urn:ietf:params:xml:ns:xmpp-sasl'><mechanism>PLAIN</mechanism><mechanism>DIGEST-MD5</mechanism></mechanisms><compression xmlns='http://jabber.org/features/compress'><method>zlib</method></compression><auth xmlns='http://jabber.org/features/iq-auth'/></stream:features>", "PLAIN,DIGEST-MD5", "zlib")]
        [InlineData("<stream:features><mechanisms xmlns='urn:ietf:params:xml:ns:xmpp-sasl'><mechanism>PLAIN", null, null)]
        public void StreamFeatures_Parse_ReadsMechanismsAndCompression(string packet, string mechanisms, string compression)
        {
            ExStreamFeatures features = new ExStreamFeatures();

            features.Parse(packet);

            // Lists are joined with commas so one string compares order and content, and a null
            // list compares as null.
            Assert.Equal(mechanisms, features.Mechanisms == null ? null : string.Join(",", features.Mechanisms));
            Assert.Equal(compression, features.Compression == null ? null : string.Join(",", features.Compression));
        }
        #endregion

        #region Stanzas
        /// <summary>
        /// Children that carry or inherit a namespace, as servers send them, a presence accepting
        /// an add request, and a DIGEST-MD5 nonce holding '=' beside a token with no value.
        /// </summary>
        [Fact]
        public void Stanzas_ParseNamespacedChildrenSubscribedAndNonce()
        {
            // The item and group elements inherit the jabber:iq:roster namespace from query, so
            // the group must be found by its namespaced name.
            XElement roster = XElement.Parse("<query xmlns='jabber:iq:roster'><item jid='carol@localhost' subscription='both'><group>Friends</group></item></query>");
            Assert.Equal(new[] { "Friends" }, new RosterItem(roster.Elements().First()).Groups);

            // The file element declares its own namespace, different from the si parent's, and its
            // size attribute must come back as the number 1022.
            XmppFileInfo file = IQ.Transfer.Parse(XElement.Parse("<si xmlns='http://jabber.org/protocol/si'><file xmlns='http://jabber.org/protocol/si/profile/file-transfer' name='a.txt' size='1022'/></si>"));
            Assert.Equal("a.txt", file.FileName);
            Assert.Equal(1022, file.FileSize);

            XDocument subscribed = XDocument.Parse("<presence from='carol@localhost' to='alice@localhost' type='subscribed'/>");
            Assert.Equal(Presence.PresenceType.Subscribed, Presence.Parse(subscribed.Elements(), subscribed).TypeEnum);

            Challenge challenge = new Challenge();
            // The challenge body is the base64 of the directive list, and its last token,
            // algorithm, has no '=' and no value.
            challenge.Parse(new XElement("challenge", Convert.ToBase64String(Encoding.UTF8.GetBytes("realm=\"localhost\",nonce=\"T0E2TUc=\",qop=\"auth\",charset=utf-8,algorithm"))));
            // The nonce value itself ends in '=', so the response must carry it whole rather than
            // splitting at that sign.
            Assert.Contains("nonce=\"T0E2TUc=\"", challenge.Response("zoe", "secret"));
        }

        /// <summary>
        /// A null packet, and replies no one listens for, leave the parser thread running.
        /// </summary>
        [Fact]
        public void Parser_NullPacketAndUnhandledReplies_NextPacketParsed()
        {
            XmppParser parser = new XmppParser();
            BlockingCollection<Presence> presences = new BlockingCollection<Presence>();
            parser.OnPresenceReceived += p => presences.Add(p);
            parser.StartPaser();
            try
            {
                // A null packet and the two iq results below, whose ids nothing waits for, must
                // each be passed over without ending the parser thread.
                parser.AddPacket(null);
                parser.AddPacket("<iq type='result' id='auth'/>");
                parser.AddPacket("<iq type='result' id='reg2' from='msn.localhost' to='alice@localhost'/>");
                parser.AddPacket("<presence from='carol@localhost/r'/>");

                Presence presence;
                // The presence arriving within 5 s shows the thread survived every earlier packet.
                Assert.True(presences.TryTake(out presence, 5000), "the parser stopped");
                Assert.Equal("carol", presence.From.Login);
            }
            finally
            {
                // Stop runs in finally so the parser thread ends even when an assertion fails.
                parser.Stop();
            }
        }
        #endregion

        #region Addresses
        /// <summary>
        /// In "a/b@c" the slash comes before '@', so everything after it is resource and no login
        /// is read. The escaped login decodes \20, \27, \3a and \5c, but the "2f" after \5c stays
        /// literal text, giving "\2f" rather than "/".
        /// </summary>
        [Theory]
        [InlineData("alice@localhost/VDIM", "alice", "localhost", "VDIM")]
        [InlineData("alice@localhost", "alice", "localhost", null)]
        [InlineData("msn.localhost", null, "msn.localhost", null)]
        [InlineData("msn.localhost/registered", null, "msn.localhost", "registered")]
        [InlineData("a/b@c", null, "a", "b@c")]
        [InlineData("jo\\20o\\27neil\\3a\\5c2f@localhost", "jo o'neil:\\2f", "localhost", null)]
        public void XmppId_Parse_SplitsLoginHostResource(string text, string login, string host, string resource)
        {
            XmppId xid = new XmppId(text);

            Assert.Equal(login, xid.Login);
            Assert.Equal(host, xid.Host);
            Assert.Equal(resource, xid.Resource);
            // ToString must return the exact input, so escaped logins are escaped again when the
            // address is written back.
            Assert.Equal(text, xid.ToString());
        }

        /// <summary>
        /// The cases are an empty host, an empty resource after '/', and two '@' signs.
        /// </summary>
        [Theory]
        [InlineData("alice@")]
        [InlineData("alice@localhost/")]
        [InlineData("a@b@c")]
        public void XmppId_Parse_MalformedThrows(string text)
        {
            Assert.Throws<XmppIdFormatException>(() => new XmppId(text));
        }
        #endregion

        #region Connection
        /// <summary>
        /// The server's bytes arrive in pieces cut inside tags, inside a quoted attribute and
        /// inside a two-byte UTF-8 character; each packet still reaches the parser whole and as
        /// sent, and the stream headers and keep-alive whitespace are dropped.
        /// </summary>
        [Fact]
        public void Connection_SplitsPacketsAcrossReads()
        {
            string features = "<stream:features><mechanisms xmlns='urn:ietf:params:xml:ns:xmpp-sasl'><mechanism>PLAIN</mechanism></mechanisms></stream:features>";
            string message = "<message from='carol@localhost/r' to='dave@localhost' type='chat'><body>caf\u00e9 &lt;a&gt; b>c</body></message>";
            string presence = "<presence from='carol@localhost/r'/>";
            string stream = "<?xml version='1.0'?><stream:stream xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' id='s1' from='localhost' version='1.0'>"
                + features + " \n" + message + presence + "</stream:stream>";
            byte[] bytes = Encoding.UTF8.GetBytes(stream);
            // This is the byte offset of é, which is two bytes in UTF-8, so the cut at e + 1
            // leaves its first byte in one write and its second in the next. Everything before it
            // is ASCII, so character and byte indexes match.
            int e = Encoding.UTF8.GetByteCount(stream.Substring(0, stream.IndexOf('\u00e9')));
            // Cuts must rise, since each write sends cut - from bytes. They fall in the stream
            // header, 40 bytes into the features, two bytes into "carol", inside é, and 20 bytes
            // from the end. That last one is inside the presence's from attribute, just before its
            // closing "r'/>".
            int[] cuts = { 30, stream.IndexOf("<stream:features") + 40, stream.IndexOf("carol") + 2, e + 1, bytes.Length - 20 };

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            XmppConnection connection = new XmppConnection(new XmppParser());
            connection.Host = "localhost";
            connection.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            BlockingCollection<string> packets = new BlockingCollection<string>();
            // The packet text arrives as the sender of the event.
            connection.OnPacketReceived += (sender, args) => packets.Add(sender.ToString());
            try
            {
                // Connecting first lets AcceptTcpClient, which blocks until a client arrives,
                // return.
                connection.ConnectAsync();
                using (TcpClient server = listener.AcceptTcpClient())
                {
                    // NoDelay, together with the pause after each write, makes it likely that each
                    // piece arrives as a separate read instead of being merged.
                    server.NoDelay = true;
                    int from = 0;
                    foreach (int cut in cuts)
                    {
                        server.GetStream().Write(bytes, from, cut - from);
                        from = cut;
                        Thread.Sleep(100);
                    }
                    server.GetStream().Write(bytes, from, bytes.Length - from);

                    // The expected list leaves out the XML declaration, the stream:stream header
                    // and the " \n" keep-alive, while the closing stream tag arrives as a packet
                    // of its own.
                    foreach (string expected in new[] { features, message, presence, "</stream:stream>" })
                    {
                        string packet;
                        Assert.True(packets.TryTake(out packet, 5000), "missing " + expected);
                        Assert.Equal(expected, packet);
                    }
                }
            }
            finally
            {
                // Cleanup and Stop run even on failure, so the socket and the listening port are
                // released.
                connection.Cleanup();
                listener.Stop();
            }
        }

        [Fact]
        public void Connect_NoServer_RaisesConnectionError()
        {
            XmppClient client = new XmppClient();
            client.Host = "localhost";
            // The port comes from ShellRegistry.ClosedPortURL, and the test expects nothing to
            // accept a connection there.
            client.Port = new Uri(ShellRegistry.ClosedPortURL()).Port;
            BlockingCollection<Exception> errors = new BlockingCollection<Exception>();
            client.OnConnectionError += ex => errors.Add(ex);
            try
            {
                client.Connect();

                Exception error;
                // The failure is reported through OnConnectionError, not thrown by Connect, so the
                // test waits up to 10 s for it.
                Assert.True(errors.TryTake(out error, 10000));
                // IsType demands exactly SocketException, not a subclass.
                Assert.IsType<SocketException>(error);
                Assert.False(client.Connected);
            }
            finally
            {
                client.Cleanup();
            }
        }
        #endregion
    }
}
