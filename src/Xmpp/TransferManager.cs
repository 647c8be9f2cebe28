namespace Xmpp
{
    /// <summary>
    /// Keeps file transfers for one client. XmppClient only builds it; sending files is not
    /// implemented (SendFile is empty).
    /// </summary>
    public class TransferManager
    {
    }
}
