using System.Linq;
using System.Net;
using System.Net.Sockets;
using DraveRo.WebDialerUtils;
using IxleLio.Common.Services.Messenger;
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
            Assert.Equal(7, gateways.Count(g => g.Enabled));
        }

        [Fact]
        public void SupportedGateways_WhenTheServiceCantBeReached_IsEmpty()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            CommandLine commandLine = CommandLine.GetInstance();
            string url = commandLine.SupportedGatewayURL;
            commandLine.SupportedGatewayURL = "http://127.0.0.1:" + closedPort + "/supportedgateways";
            try
            {
                Assert.Empty(SupportedGatewayServices.GetInstance().SupportedGateways);
            }
            finally
            {
                commandLine.SupportedGatewayURL = url;
            }
        }

        #region Gateway credentials and auto-login
        // IMConfigurations (the save and load of these settings) can't be loaded under Mono: its
        // User keeps a BitmapImage field. What Mono loads is the MessengerSettings part.

        [Fact]
        public void GatewaySettings_KeepCredentialsAndAutoLogin_AsThePaneLogsTheGatewayInAndOut()
        {
            MessengerSettings settings = new MessengerSettings();
            // SettingsUpdateControl.SaveSettings, then the pane's log-in (SetAutoLogin true).
            settings.Twitter.UserId = "alice";
            settings.Twitter.Password = "secret";
            settings.SetAutoLogin(Xmpp.GatewayType.Twitter, true);

            Assert.True(settings.AreSettingsConfigured(Xmpp.GatewayType.Twitter));
            Assert.True(settings.Twitter.AutoLogin);
            Assert.False(settings.Facebook.AutoLogin);

            // The pane's log-out keeps the credentials and clears auto-login.
            settings.SetAutoLogin(Xmpp.GatewayType.Twitter, false);
            Assert.False(settings.Twitter.AutoLogin);
            Assert.Equal("alice", settings.Twitter.UserId);
            Assert.Equal("secret", settings.Twitter.Password);
        }

        [Theory]
        [InlineData(Xmpp.GatewayType.Google, "", "secret")]
        [InlineData(Xmpp.GatewayType.Google, "alice", "")]
        [InlineData(Xmpp.GatewayType.None, "alice", "secret")]
        public void AreSettingsConfigured_WithAnEmptyFieldOrNoGatewaySettings_IsFalse(Xmpp.GatewayType gateway, string userId, string password)
        {
            MessengerSettings settings = new MessengerSettings();
            settings.Google.UserId = userId;
            settings.Google.Password = password;

            Assert.False(settings.AreSettingsConfigured(gateway));
        }
        #endregion
    }
}
