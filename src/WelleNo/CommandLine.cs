/*
 * Loads the application's server hosts, ports, service URLs and build details from one per-user
 * registry key into a single shared instance, and keeps the session's user and SIP credentials
 * alongside them. Callers get the instance through GetInstance, which runs the registry reads only
 * on its first call, so later registry changes are not seen by the loaded fields. Reset clears
 * only the credential fields. The last-update-check time has its own two methods that read and
 * write the registry directly rather than going through the cached field.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace WelleNo
{
    public class CommandLine
    {

        /// <summary>
        /// Holds the one instance handed out by GetInstance and stays null until the first call
        /// succeeds.
        /// </summary>
        private static CommandLine singletonInstance = null;

        /* IM Related */
        public string CompanyName = String.Empty;
        /// <summary>
        /// The fields from here through SIPPassword are never read from the registry. They start
        /// empty, are filled by other code, and are the ones Reset clears.
        /// </summary>
        public string UserProvidedNumber = String.Empty;
        public string UserName = String.Empty;
        public string Password = String.Empty;
        public string SIPUser = String.Empty;
        public string SIPPassword = String.Empty;
        public string IMServerHost = String.Empty;
        /// <summary>
        /// Port fields are filled by int.Parse in the constructor, so a constructed instance always
        /// holds the parsed registry numbers.
        /// </summary>
        public int IMServerPort;
        public string SIPServer = String.Empty;
        public int SIPServerPort;
        public string CallHistoryURL = String.Empty;
        public string ContactListURL = String.Empty;
        public string SMSHistoryURL = String.Empty;
        public string BuyCreditURL = String.Empty;
        public string SendSMSURL = String.Empty;
        public string GetRegisteredNumberURL = String.Empty;
        public string GetCountryCodeURL = String.Empty;
        public string SupportedGatewayURL = string.Empty;
        public string FacebookServerHost = String.Empty;
        public int FacebookServerPort;
        public string PresenceServerHost = String.Empty;
        public int PresenceServerPort;
        public string ApplicationUpdateURL = String.Empty;
        public string ApplicationDownloadURL = String.Empty;
        /// <summary>
        /// This is a snapshot taken at construction. UpdateLastUpdateCheckedDateTime writes the
        /// registry but does not refresh this field.
        /// </summary>
        public string LastUpdateCheckedAt = string.Empty;
        public string CheckBalanceURL = String.Empty;
        public string GetStartedURL = String.Empty;
        public string ForgotPasswordURL = String.Empty;
        public string MyAccountURL = String.Empty;
        public string ContactsSyncURL = String.Empty;
        public string OAuthGeneratorURL = String.Empty;
        public string UpdateStatusURL = String.Empty;
        public string FriendsTimelineURL = String.Empty;
        public string DirectMessageURL = String.Empty;
        public string StatusRetweetURL = String.Empty;
        public string StatusReplyURL = String.Empty;
        public string TermsOfUse = String.Empty;
        public string PrivacyPolicy = String.Empty;
        public string Build = String.Empty;
        public string Version = string.Empty;
        public string ReleaseVersion = string.Empty;
        public string InternetConnectivityURL = string.Empty;



        /// <summary>
        /// Private, so GetInstance is the only way to build one. Each value uses string.Empty as
        /// the default when its name is missing, but Registry.GetValue returns null when the whole
        /// key is missing.
        /// </summary>
        private CommandLine()
        {

            String registryKey = "HKEY_CURRENT_USER\\Software\\Zenbenex\\MelneRix";
            // The string cast throws InvalidCastException if a value is stored as a non-string
            // type such as a DWORD.
            this.CompanyName = (string)Registry.GetValue(registryKey, "CompanyName", string.Empty);

            this.IMServerHost = (string)Registry.GetValue(registryKey, "IMServer", string.Empty);
            string IMPort = (string)Registry.GetValue(registryKey, "IMServerPort", string.Empty);
            // int.Parse throws on an empty default, a null or non-numeric text. So a missing or
            // bad port makes the constructor, and with it GetInstance, throw. The same holds for
            // the three ports below.
            this.IMServerPort = int.Parse(IMPort);

            this.FacebookServerHost = (string)Registry.GetValue(registryKey, "FBServer", string.Empty);
            string fbPort = (string)Registry.GetValue(registryKey, "FBServerPort", string.Empty);
            this.FacebookServerPort = int.Parse(fbPort);

            this.PresenceServerHost = (string)Registry.GetValue(registryKey, "PresenceServer", string.Empty);
            string presencePort = (string)Registry.GetValue(registryKey, "PresenceServerPort", string.Empty);
            this.PresenceServerPort = int.Parse(presencePort);

            this.SIPServer = (string)Registry.GetValue(registryKey, "SIPServer", string.Empty);
            string sipPort = (string)Registry.GetValue(registryKey, "SIPPort", string.Empty);
            this.SIPServerPort = int.Parse(sipPort);

            this.ApplicationUpdateURL = (string)Registry.GetValue(registryKey, "ApplicationUpdateURL", string.Empty);
            this.LastUpdateCheckedAt = (string)Registry.GetValue(registryKey, "LastUpdateCheckedAt", string.Empty);
            this.ApplicationDownloadURL = (string)Registry.GetValue(registryKey, "ApplicationDownloadURL", string.Empty);

            this.CallHistoryURL = (string)Registry.GetValue(registryKey, "CallHistoryURL", string.Empty);
            this.ContactListURL = (string)Registry.GetValue(registryKey, "ContactListURL", string.Empty);
            this.SMSHistoryURL = (string)Registry.GetValue(registryKey, "SMSHistoryURL", string.Empty);
            this.BuyCreditURL = (string)Registry.GetValue(registryKey, "BuyCreditURL", string.Empty);
            this.SendSMSURL = (string)Registry.GetValue(registryKey, "SendSMSURL", string.Empty);
            // A few registry names differ from their field names, for example RegisteredNumberURL,
            // CountryCodeURL and SupportedGatewaysURL.
            this.GetRegisteredNumberURL = (string)Registry.GetValue(registryKey, "RegisteredNumberURL", string.Empty);
            this.GetCountryCodeURL = (string)Registry.GetValue(registryKey, "CountryCodeURL", string.Empty);
            this.SupportedGatewayURL = (string)Registry.GetValue(registryKey, "SupportedGatewaysURL", string.Empty);
            this.CheckBalanceURL = (string)Registry.GetValue(registryKey, "CheckBalanceURL", string.Empty);
            this.GetStartedURL = (string)Registry.GetValue(registryKey, "GetStartedURL", string.Empty);
            this.ForgotPasswordURL = (string)Registry.GetValue(registryKey, "ForgotPasswordURL", string.Empty);
            this.MyAccountURL = (string)Registry.GetValue(registryKey, "MyAccountURL", string.Empty);
            this.ContactsSyncURL = (string)Registry.GetValue(registryKey, "ContactsSyncURL", string.Empty);
            this.OAuthGeneratorURL = (string)Registry.GetValue(registryKey, "OAuthGeneratorURL", string.Empty);
            this.UpdateStatusURL = (string)Registry.GetValue(registryKey, "UpdateStatusURL", string.Empty);
            this.FriendsTimelineURL = (string)Registry.GetValue(registryKey, "FriendsTimelineURL", string.Empty);
            this.DirectMessageURL = (string)Registry.GetValue(registryKey, "DirectMessageURL", string.Empty);
            this.StatusRetweetURL = (string)Registry.GetValue(registryKey, "StatusRetweetURL", string.Empty);
            this.StatusReplyURL = (string)Registry.GetValue(registryKey, "StatusReplyURL", string.Empty);
            this.PrivacyPolicy = (string)Registry.GetValue(registryKey, "PrivacyPolicy", string.Empty);
            this.TermsOfUse = (string)Registry.GetValue(registryKey, "TermsOfUse", string.Empty);
            this.Build = (string)Registry.GetValue(registryKey, "Build", string.Empty);
            this.Version = (string)Registry.GetValue(registryKey, "Version", string.Empty);
            // ReleaseVersion is read from the registry name BuildVersion.
            this.ReleaseVersion = (string)Registry.GetValue(registryKey, "BuildVersion", string.Empty);
            this.InternetConnectivityURL = (string)Registry.GetValue(registryKey, "InternetConnectivityURL", string.Empty);

        }




        /// <summary>
        /// Creates the instance on the first call and returns that same instance afterwards. If
        /// construction throws, the field stays null and the next call reads the registry again.
        /// </summary>
        public static CommandLine GetInstance()
        {
            if (CommandLine.singletonInstance == null)
            {
                CommandLine.singletonInstance = new CommandLine();
            }

            return CommandLine.singletonInstance;
        }

        /// <summary>
        /// Clears the user-entered and SIP credentials. Hosts, ports and URLs loaded from the
        /// registry keep their values.
        /// </summary>
        public void Reset()
        {
            UserProvidedNumber = String.Empty;
            UserName = String.Empty;
            Password = String.Empty;
            SIPUser = String.Empty;
            SIPPassword = String.Empty;
        }


        /// <summary>
        /// Reads the stored check time fresh from the registry on each call. An empty or missing
        /// value, or one that DateTime.Parse rejects, yields the current time, so a caller
        /// comparing it with now sees about zero elapsed time instead of an error.
        /// </summary>
        public DateTime GetLastUpdateCheckedDateTime()
        {
            try
            {
                String registryKey = "HKEY_CURRENT_USER\\Software\\Zenbenex\\MelneRix";
                string dateTime = (string)Registry.GetValue(registryKey, "LastUpdateCheckedAt", string.Empty);
                if (string.IsNullOrEmpty(dateTime))
                {
                    return DateTime.Now;
                }
                else
                {
                    // Parses with the current culture, which matches the text that
                    // UpdateLastUpdateCheckedDateTime writes under the same culture.
                    return DateTime.Parse(dateTime);
                }
                
            }
            catch (Exception ex)
            {
                return DateTime.Now;
            }
        }

        public void UpdateLastUpdateCheckedDateTime()
        {
            try
            {
                String registryKey = "HKEY_CURRENT_USER\\Software\\Zenbenex\\MelneRix";
                // SetValue stores the DateTime as a string through its ToString, which
                // GetLastUpdateCheckedDateTime later parses. Any exception is swallowed, leaving
                // the previous value in place.
                Registry.SetValue(registryKey, "LastUpdateCheckedAt", DateTime.Now);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
