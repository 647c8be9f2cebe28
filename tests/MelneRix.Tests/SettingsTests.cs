/*
 * Checks the gateway list that SupportedGatewayServices reads from the configured URL. When the
 * service answers, the test checks the list's order and enabled flags; when the URL points at a
 * closed port, the list must be empty. The constructor reads ShellRegistry.CommandLine so that
 * ShellRegistry's static constructor writes the registry values before CommandLine is first built.
 */
using System.Linq;
using DraveRo.WebDialerUtils;
using WelleNo;
using Xunit;

namespace MelneRix.Tests
{
    public class SettingsTests
    {
        public SettingsTests()
        {
            // CommandLine reads the registry once per process: src/MelneRix.reg is imported first.
            ShellRegistry.CommandLine.ToString();
        }

        [Fact]
        public void SupportedGateways_ListsTheServicesGatewaysInOrderWithTheirState()
        {
            var gateways = SupportedGatewayServices.GetInstance().SupportedGateways.ToList();

            Assert.Equal(new[] { Xmpp.GatewayType.Google, Xmpp.GatewayType.WindowsLive, Xmpp.GatewayType.Icq,
                                 Xmpp.GatewayType.Yahoo, Xmpp.GatewayType.AIM, Xmpp.GatewayType.Skype,
                                 Xmpp.GatewayType.Twitter, Xmpp.GatewayType.Facebook },
                         gateways.Select(g => g.Gateway).ToArray());
            Assert.False(gateways.Single(g => g.Gateway == Xmpp.GatewayType.Skype).Enabled);
            // Eight gateways with exactly one disabled leave seven enabled.
            Assert.Equal(7, gateways.Count(g => g.Enabled));
        }

        [Fact]
        public void SupportedGateways_WhenTheServiceCantBeReached_IsEmpty()
        {
            CommandLine commandLine = CommandLine.GetInstance();
            string url = commandLine.SupportedGatewayURL;
            // A port where nothing listens makes the request fail, so the list must come back
            // empty rather than throwing.
            commandLine.SupportedGatewayURL = ShellRegistry.ClosedPortURL() + "supportedgateways";
            try
            {
                Assert.Empty(SupportedGatewayServices.GetInstance().SupportedGateways);
            }
            finally
            {
                // Restores the URL even when the assertion fails, because later tests in the same
                // process read the same CommandLine.
                commandLine.SupportedGatewayURL = url;
            }
        }
    }
}
