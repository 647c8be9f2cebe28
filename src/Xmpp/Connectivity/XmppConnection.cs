using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NLog;
using Xmpp.Protocol;

namespace Xmpp.Connectivity
{
    /// <summary>
    /// Plain TCP connection to the XMPP server. A reader thread cuts the incoming stream into the
    /// packets XmppParser handles (stream features, top-level stanzas, the closing stream tag) and
    /// queues each one in the parser. Every event is raised on the reader thread, except a failed
    /// Write, which reports on the writing thread.
    /// </summary>
    public class XmppConnection
    {
        #region Members
        private static Logger logger = LogManager.GetCurrentClassLogger();

        const string StreamClose = "</stream:stream>";

        XmppParser parser;

        /// <summary>
        /// The socket of the current connection; null once Disconnect closed it. A reader or writer
        /// whose socket is no longer this one was closed on purpose and reports no error.
        /// </summary>
        TcpClient tcpClient;
        NetworkStream networkStream;
        Thread readerThread;
        object syncRoot = new object();
        object writeLock = new object();
        #endregion

        #region Events
        public event EventHandler OnConnectionEstablished;

        /// <summary>
        /// The sender is the packet text.
        /// </summary>
        public event EventHandler OnPacketReceived;

        /// <summary>
        /// The sender is the Exception.
        /// </summary>
        public event EventHandler OnConnectionError;
        #endregion

        #region Constructor
        public XmppConnection(XmppParser parser)
        {
            this.parser = parser;
        }
        #endregion

        #region Properties
        public string Host { get; set; }

        public int Port { get; set; }

        public bool Connected { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Returns at once; connecting and reading happen on a new background thread.
        /// </summary>
        public void ConnectAsync()
        {
            TcpClient client = new TcpClient();
            lock (syncRoot)
            {
                tcpClient = client;
            }
            readerThread = new Thread(new ParameterizedThreadStart(ReaderThreadMethod));
            readerThread.IsBackground = true;
            readerThread.Start(client);
        }

        /// <summary>
        /// Sends the packet as UTF-8. Safe from any thread; does nothing when not connected.
        /// </summary>
        public void Write(string packet)
        {
            NetworkStream stream;
            lock (syncRoot)
            {
                stream = networkStream;
            }
            if (!Connected || stream == null)
                return;

            try
            {
                byte[] data = Encoding.UTF8.GetBytes(packet);
                lock (writeLock)
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                if (IsCurrent(stream))
                {
                    logger.ErrorException("Exception occurred while writing to the XMPP server.", ex);
                    Fail(ex);
                }
            }
        }

        /// <summary>
        /// Closes the socket and stops the parser. Does not wait, so the parser thread may call it
        /// itself.
        /// </summary>
        public void Disconnect()
        {
            Drop();
            parser.Stop();
        }

        /// <summary>
        /// Disconnects and waits for the reader thread to end.
        /// </summary>
        public void Cleanup()
        {
            Disconnect();
            Thread reader = readerThread;
            if (reader != null && reader != Thread.CurrentThread)
                reader.Join(5000);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Connects, opens the stream and then reads until the socket closes.
        /// </summary>
        private void ReaderThreadMethod(object state)
        {
            TcpClient client = (TcpClient)state;
            NetworkStream stream;
            try
            {
                client.Connect(Host, Port);
                stream = client.GetStream();
                lock (syncRoot)
                {
                    if (tcpClient != client)
                        return;
                    networkStream = stream;
                    Connected = true;
                }
            }
            catch (Exception ex)
            {
                if (IsCurrent(client))
                {
                    logger.ErrorException("Exception occurred while connecting to the XMPP server.", ex);
                    Fail(ex);
                }
                return;
            }

            parser.StartPaser();
            Write(new XmppStream(Host).ToString());
            if (OnConnectionEstablished != null)
                OnConnectionEstablished(this, EventArgs.Empty);

            Decoder decoder = Encoding.UTF8.GetDecoder();
            byte[] buffer = new byte[8192];
            char[] chars = new char[buffer.Length];
            StringBuilder pending = new StringBuilder();
            bool streamClosed = false;
            try
            {
                while (true)
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read == 0)
                    {
                        // The server closing after its closing tag is a normal end.
                        if (!streamClosed)
                            throw new IOException("The XMPP server closed the connection.");
                        return;
                    }

                    int count = decoder.GetChars(buffer, 0, read, chars, 0);
                    pending.Append(chars, 0, count);
                    foreach (string packet in SplitPackets(pending))
                    {
                        if (packet == StreamClose)
                            streamClosed = true;
                        parser.AddPacket(packet);
                        if (OnPacketReceived != null)
                            OnPacketReceived(packet, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                if (IsCurrent(client))
                {
                    logger.ErrorException("Exception occurred while reading from the XMPP server.", ex);
                    Fail(ex);
                }
            }
        }

        /// <summary>
        /// Takes every complete packet off the front of pending and leaves an incomplete rest for the
        /// next read. The XML declaration, the server's stream headers and whitespace between
        /// stanzas are dropped; the closing stream tag comes out as exactly "&lt;/stream:stream&gt;";
        /// every other top-level element comes out whole, as received.
        /// </summary>
        private static List<string> SplitPackets(StringBuilder pending)
        {
            List<string> packets = new List<string>();
            string text = pending.ToString();
            int start = 0;
            while (true)
            {
                while (start < text.Length && text[start] != '<')
                    start++;
                if (start >= text.Length)
                    break;

                int end = FindElementEnd(text, start);
                if (end < 0)
                    break;

                string packet = text.Substring(start, end - start);
                start = end;
                if (packet.StartsWith("<?") || packet.StartsWith("<stream:stream"))
                    continue;
                if (packet.StartsWith("</"))
                    packet = StreamClose;
                packets.Add(packet);
            }
            pending.Remove(0, start);
            return packets;
        }

        /// <summary>
        /// Returns the index just past the element (or lone tag) that starts at start, or -1 when
        /// it has not fully arrived. A stream header or closing tag is a lone tag.
        /// </summary>
        private static int FindElementEnd(string text, int start)
        {
            int depth = 0;
            int position = start;
            while (true)
            {
                int open = text.IndexOf('<', position);
                if (open < 0)
                    return -1;

                if (string.CompareOrdinal(text, open, "<![CDATA[", 0, 9) == 0)
                {
                    int cdataEnd = text.IndexOf("]]>", open, StringComparison.Ordinal);
                    if (cdataEnd < 0)
                        return -1;
                    position = cdataEnd + 3;
                    continue;
                }

                int close = FindTagEnd(text, open);
                if (close < 0)
                    return -1;
                position = close + 1;

                if (open == start && (text[open + 1] == '?' || text[open + 1] == '/' || string.CompareOrdinal(text, open, "<stream:stream", 0, 14) == 0))
                    return position;

                if (text[open + 1] == '/')
                    depth--;
                else if (text[close - 1] != '/' && text[open + 1] != '?' && text[open + 1] != '!')
                    depth++;

                if (depth == 0)
                    return position;
            }
        }

        /// <summary>
        /// Index of the '&gt;' that ends the tag opened at open, skipping quoted attribute values;
        /// -1 when the tag is incomplete.
        /// </summary>
        private static int FindTagEnd(string text, int open)
        {
            char quote = '\0';
            for (int i = open + 1; i < text.Length; i++)
            {
                char c = text[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                    quote = c;
                else if (c == '>')
                    return i;
            }
            return -1;
        }

        private bool IsCurrent(TcpClient client)
        {
            lock (syncRoot)
            {
                return tcpClient == client;
            }
        }

        /// <summary>
        /// Forgets the socket, marks the connection closed and closes the socket.
        /// </summary>
        private void Drop()
        {
            TcpClient client;
            lock (syncRoot)
            {
                client = tcpClient;
                tcpClient = null;
                networkStream = null;
            }
            Connected = false;
            Close(client);
        }

        private bool IsCurrent(NetworkStream stream)
        {
            lock (syncRoot)
            {
                return networkStream == stream;
            }
        }

        /// <summary>
        /// A socket failure: the connection is dropped and OnConnectionError raised.
        /// </summary>
        private void Fail(Exception ex)
        {
            Drop();
            if (OnConnectionError != null)
                OnConnectionError(ex, EventArgs.Empty);
        }

        private static void Close(TcpClient client)
        {
            if (client == null)
                return;
            try
            {
                if (client.Client != null && client.Client.Connected)
                    client.Client.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            client.Close();
        }
        #endregion
    }
}
