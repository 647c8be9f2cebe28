/*
 * Wraps a private list of XmppAccount objects; Add appends in order, duplicates and null included.
 */
using System.Collections.Generic;

namespace Xmpp
{
    public class XmppAccountCollection
    {
        List<XmppAccount> m_accountList = new List<XmppAccount>();

        public XmppAccountCollection()
        {
        }

        public void Add(XmppAccount value)
        {
            m_accountList.Add(value);
        }

    }
}
