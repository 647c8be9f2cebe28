using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using WelleNo;

namespace DraveRo.WebDialerUtils
{
    /// <summary>
    /// One gateway of the supported-gateway list and whether it is offered.
    /// </summary>
    public class GatewayDetails
    {
        public Xmpp.GatewayType Gateway;
        public bool Enabled;
    }

    /// <summary>
    /// Asks the web service (CommandLine.SupportedGatewayURL) which gateways are offered. The reply
    /// is &lt;gateways&gt;&lt;gateway name="Google" enabled="1" /&gt;…&lt;/gateways&gt;, the names being those of
    /// Xmpp.GatewayType, in the order the tiles are to be shown.
    /// </summary>
    public class SupportedGatewayServices
    {
        #region Members
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private static SupportedGatewayServices singletonInstance;
        #endregion

        #region Constructor
        private SupportedGatewayServices()
        {
        }

        /// <summary>
        /// Gets the singleton instance of SupportedGatewayServices
        /// </summary>
        public static SupportedGatewayServices GetInstance()
        {
            if (singletonInstance == null)
            {
                singletonInstance = new SupportedGatewayServices();
            }

            return singletonInstance;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Fetched anew on every read, so each sign-in shows the current list. The caller waits for
        /// the reply; on any failure the gateways read so far are returned.
        /// </summary>
        public IEnumerable<GatewayDetails> SupportedGateways
        {
            get
            {
                List<GatewayDetails> supportedGateways = new List<GatewayDetails>();
                try
                {
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(CommandLine.GetInstance().SupportedGatewayURL);
                    request.ReadWriteTimeout = 30000;
                    request.Method = "GET";
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        StreamReader reader = new StreamReader(response.GetResponseStream());
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(reader.ReadToEnd());

                        foreach (XmlNode xmlNode in xmlDoc.DocumentElement.ChildNodes)
                        {
                            if (xmlNode.Name == "gateway")
                            {
                                GatewayDetails gatewayDetails = new GatewayDetails();
                                gatewayDetails.Gateway = (Xmpp.GatewayType)Enum.Parse(typeof(Xmpp.GatewayType), xmlNode.Attributes["name"].Value);
                                gatewayDetails.Enabled = xmlNode.Attributes["enabled"].Value == "1";
                                supportedGateways.Add(gatewayDetails);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Exception occurred while getting the supported gateways. " + ex.Message + " - " + ex.StackTrace, ex);
                }

                return supportedGateways;
            }
        }
        #endregion
    }
}
