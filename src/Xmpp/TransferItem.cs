/*
 * Holds the details of one file transfer: the two ids, the file name and size, the local path, the
 * sender and receiver, the direction and status, and progress counters. Each property only gets or
 * sets its backing field, so nothing here validates a value or keeps the values consistent with
 * each other.
 */
using System.Linq;

namespace Xmpp
{
    class TransferItem
    {
        string id;
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        string sessionId;
        public string SessionId
        {
            get { return sessionId; }
            set { sessionId = value; }
        }

        string fileName;
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// A long, so files larger than int.MaxValue bytes can be held.
        /// </summary>
        long fileSize;
        public long FileSize
        {
            get { return fileSize; }
            set { fileSize = value; }
        }

        string localPath;
        public string LocalPath
        {
            get { return localPath; }
            set { localPath = value; }
        }

        XmppId from;
        public XmppId From
        {
            get { return from; }
            set { from = value; }
        }

        XmppId to;
        public XmppId To
        {
            get { return to; }
            set { to = value; }
        }

        TransferDirection direction;
        public TransferDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        TransferStatus status;
        public TransferStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Nothing here derives this from ChunksDone and TotalChunks; whoever updates progress has
        /// to set all three.
        /// </summary>
        int percentCompleted;
        public int PercentCompleted
        {
            get { return percentCompleted; }
            set { percentCompleted = value; }
        }

        int chunksDone;
        public int ChunksDone
        {
            get { return chunksDone; }
            set { chunksDone = value; }
        }

        int totalChunks;
        public int TotalChunks
        {
            get { return totalChunks; }
            set { totalChunks = value; }
        }
    }
}
