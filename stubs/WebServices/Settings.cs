// Stand-in for the vendor's supported-gateway service (registry SupportedGatewaysURL), read by
// DraveRo.WebDialerUtils.SupportedGatewayServices: which IM gateways the Settings tab offers, in the
// order its tiles are laid out. The list is kept in memory from settings.json.
using System.Security;
using System.Text;

namespace WebServices
{
    public class SupportedGateway
    {
        /// <summary>A name of the client's Xmpp.GatewayType.</summary>
        public string Name { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>Supported gateways.</summary>
    public partial class Service
    {
        public readonly List<SupportedGateway> SupportedGateways = Load<List<SupportedGateway>>("settings.json");

        /// <summary>The list as &lt;gateways&gt;&lt;gateway name="…" enabled="1|0" /&gt;…&lt;/gateways&gt;.</summary>
        [Route("/supportedgateways")]
        public string GetSupportedGateways(Request request)
        {
            var text = new StringBuilder("<gateways>");
            lock (Sync)
                foreach (var gateway in SupportedGateways)
                    text.Append($"<gateway name=\"{SecurityElement.Escape(gateway.Name)}\" enabled=\"{(gateway.Enabled ? 1 : 0)}\" />");
            return text.Append("</gateways>").ToString();
        }
    }
}
