/*
 * XmppAccount holds the login details for one account and builds its XmppId on demand.
 * XmppGatewayInfo is a plain field holder that the registration parsing fills in.
 */
namespace Xmpp
{
    public class XmppGatewayInfo
    {
        public string UserName;
        public string Password;
        public GatewayType Gateway;
    }
    public class XmppAccount
    {
        #region Members
        string user;
        string password;
        string resource;
        string host;
        XmppServices service;
        #endregion

        #region Constructors
        /// <summary>
        /// Fields stay null, and service at its default, until set through the properties.
        /// </summary>
        public XmppAccount() { ; }

        public XmppAccount(string user, string password, string resource, string host, XmppServices service)
        {
            this.user = user;
            this.password = password;
            this.resource = resource;
            // The host becomes the domain part of XID.
            this.host = host;
            this.service = service;
        }
        #endregion

        #region Properties

        public string User
        {
            get { return this.user; }
            set { this.user = value; }
        }

        public string Password
        {
            get { return this.password; }
            set { this.password = value; }
        }

        public XmppServices Service
        {
            get { return this.service; }
            set { this.service = value; }
        }

        public string Resource
        {
            get { return this.resource; }
            set { this.resource = value; }
        }

        public string Host
        {
            get { return this.host; }
            set { this.host = value; }
        }

        public XmppId XID
        {
            // A new XmppId is built on every read from user, host and resource, so property
            // changes show up in the next XID and no instance is shared.
            get { return new XmppId(user, host, resource); }
        }
        #endregion
    }
}
