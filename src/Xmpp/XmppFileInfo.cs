/*
 * Carries the details of one file transfer: sender and recipient addresses, an identifier, the
 * file name and size, and a local path. Each is exposed as a plain get/set property with no
 * checks.
 */
namespace Xmpp
{
	public class XmppFileInfo 
	{
		private long fileSize;
		private string fileName;
		private XmppId fromXID;
		private string id;
		private string localFilePath;
		private XmppId to;
		
		public XmppId To
		{
			get { return to; }
			set { to = value; }
		}
		
		public string LocalFilePath
		{
			get { return localFilePath; }
			set { localFilePath = value; }
		}

		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		public XmppId From
		{
			get { return fromXID; }
			set { fromXID = value; }
		}

		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		public long FileSize
		{
			get { return fileSize; }
			set { fileSize = value; }
		}
	}
}
