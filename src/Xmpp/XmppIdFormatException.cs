/*
 * Exception for a malformed XMPP id; the two constructors that take badJid put it in parentheses
 * after "Invalid XmppId:".
 */
using System;

namespace Xmpp
{
	[Serializable]
	public class XmppIdFormatException : Exception
	{
        public XmppIdFormatException(string badJid)
            : base("Invalid XmppId: (" + badJid + ")")
        {
        }

        public XmppIdFormatException()
        {
        }

        public XmppIdFormatException(string badJid, Exception e) : base("Invalid XmppId: (" + badJid + ")", e)
        {
        }
    }
}
