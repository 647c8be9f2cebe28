/*
 * Keeps the list of saved user profiles in memory, each with sign-in flags, a picture, a personal
 * message and credentials for eight messenger gateways, and stores the list as one XML document in
 * the application setting IMConfigurations. SaveConfigurations turns the list into XML, encrypts
 * the text with CustomEncryption, Base64-encodes it, saves the setting and then calls
 * LoadConfigurations. LoadConfigurations undoes those steps and rebuilds the list through
 * LoadUsers, LoadUser, LoadIMSettings, LoadGatewaySettings and SetGatewayCredentials, one method
 * per level of the Users, User, IMSettings and Gateway nesting. A single instance from GetInstance
 * holds the list; AddUser changes it only in memory, while ForgetUser saves at once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using IxleLio.Common.Services.Messenger;
using IxleLio.Common.Services.Cryptography;
using NLog;
using DraveRo.Common.Services;
using WelleNo;
using System.Windows.Media.Imaging;
using DraveRo.Properties;

namespace DraveRo.Configuration
{
    /// <summary>
    /// This class holds the list of users with their respective gateway credentials
    /// </summary>
    class IMConfigurations
    {
        /// <summary>
        /// Holds one saved profile; each field starts with the default that LoadUser keeps when the
        /// matching XML element is absent, for example RememberMe is true and UserImage is
        /// IMImages.DefaultContact.
        /// </summary>
        public class User
        {
            public string              UserName = string.Empty;
            public string              FullRegisteredNumber = string.Empty;
            /// <summary>
            /// Written as plain element text inside the document, which is then encrypted as a
            /// whole; gateway passwords in IMSettings are also encrypted one by one in
            /// GetGatewayNode.
            /// </summary>
            public string              Password = string.Empty;
            public bool                RememberMyPassword = false;
            public bool                SignMeInAutomatically = false;
            public bool                LastLoggedIn = false;
            public BitmapImage         UserImage = IMImages.DefaultContact;
            public bool                RememberMe = true;
            public MessengerSettings   IMSettings = new MessengerSettings();
            /// <summary>
            /// Evaluated whenever a User is constructed, including each one LoadUser builds, so
            /// CommandLine.GetInstance() is called then; a saved PersonalMessage element overwrites
            /// it.
            /// </summary>
            public string              PersonalMessage = "I am on " + CommandLine.GetInstance().CompanyName + " Desktop";
        }

        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Public and mutable, so callers can change it directly; LoadConfigurations clears it and
        /// refills it with new User objects.
        /// </summary>
        public List<User> userConfigurations;
        /// <summary>
        /// Created on demand by GetInstance.
        /// </summary>
        private static IMConfigurations MyOnlyInstance;

        /// <summary>
        /// Private constructor, so that it only has single instance
        /// </summary>
        private IMConfigurations()
        {
            userConfigurations = new List<User>();
        }

        /// <summary>
        /// Gets the user with the specified username
        /// </summary>
        /// <param name="userName">Username to search for</param>
        /// <returns>Returns null when not found</returns>
        public User GetUser(string userName)
        {
            // Returns the first profile in list order whose name matches.
            foreach (User user in userConfigurations)
            {
                // The lookup ignores case, as ForgetUser does.
                if (user.UserName.ToLower() == userName.ToLower())
                    return user;
            }

            return null;
        }

        /// <summary>
        /// Resets all users to non automatic sign in
        /// </summary>
        public void ResetAllAutomaticSignIn()
        {
            // GetAutomaticSignInUser returns only the first flagged profile, so clearing every
            // flag before flagging one leaves a single choice.
            foreach (User user in userConfigurations)
            {
                user.SignMeInAutomatically = false;
            }
        }

        /// <summary>
        /// Resets all users to non last logged in
        /// </summary>
        public void ResetAllLastLoggedIn()
        {
            foreach (User user in userConfigurations)
            {
                user.LastLoggedIn = false;
            }
        }

        /// <summary>
        /// Returns true when any user has automatic sign in setting
        /// </summary>
        public bool HasAutomaticSignInUser()
        {
            // Gives the same answer as GetAutomaticSignInUser() != null.
            foreach (User user in userConfigurations)
            {
                if (user.SignMeInAutomatically)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the automatic sign in user
        /// </summary>
        /// <returns>Returns null if no user with automatic sign in setting is found</returns>
        public User GetAutomaticSignInUser()
        {
            // If several profiles are flagged, the first in list order wins.
            foreach (User user in userConfigurations)
            {
                if (user.SignMeInAutomatically)
                    return user;
            }

            return null;
        }

        /// <summary>
        /// Gets the singleton instance of IMConfigurations
        /// </summary>
        /// <returns>IMConfigurations</returns>
        public static IMConfigurations GetInstance()
        {
            // Created on the first call; the constructor does not load anything, so the list stays
            // empty until LoadConfigurations runs.
            if (MyOnlyInstance == null)
            {
                MyOnlyInstance = new IMConfigurations();
            }

            return MyOnlyInstance;
        }

        /// <summary>
        /// Saves the configurations to the application settings
        /// </summary>
        public void SaveConfigurations()
        {
            //Creates the xml file
            XmlDocument xmlDoc = new XmlDocument();

            // DocumentElement is still null here, so InsertBefore adds the declaration at the end
            // of the empty child list, that is, as the first node, and Users follows it.
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xmlUsersElement = xmlDoc.CreateElement("Users");
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(xmlUsersElement);

            // Each profile becomes one User element with children in a fixed order; LoadUser
            // matches children by name, so their order does not matter when reading.
            foreach (User user in userConfigurations)
            {
                XmlElement xmlUserElement = xmlDoc.CreateElement("User");

                XmlElement xmlNameElement = xmlDoc.CreateElement("Name");
                xmlNameElement.InnerText = user.UserName;
                xmlUserElement.AppendChild(xmlNameElement);

                XmlElement xmlFullNumberElement = xmlDoc.CreateElement("FullNumber");
                xmlFullNumberElement.InnerText = user.FullRegisteredNumber;
                xmlUserElement.AppendChild(xmlFullNumberElement);

                XmlElement xmlPasswordElement = xmlDoc.CreateElement("Password");
                xmlPasswordElement.InnerText = user.Password;
                xmlUserElement.AppendChild(xmlPasswordElement);

                XmlElement xmlImageElement = xmlDoc.CreateElement("Image");
                try
                {
                    // Only an image with a StreamSource is written, Base64-encoded so its bytes
                    // fit in element text; a missing source or any failure leaves the element
                    // empty, which LoadUser treats as keeping the default image.
                    if (user.UserImage != null && user.UserImage.StreamSource != null)
                    {
                        byte[] byteImage = ImageUtils.BufferFromImage(user.UserImage);
                        xmlImageElement.InnerText = Convert.ToBase64String(byteImage);
                    }
                    else
                        xmlImageElement.InnerText = "";
                }
                catch(Exception)
                {
                    xmlImageElement.InnerText = "";
                }
                xmlUserElement.AppendChild(xmlImageElement);

                XmlElement xmlRememberMeElement = xmlDoc.CreateElement("RememberMe");
                // Booleans are written as 1 or 0; when reading, these four flags count any text
                // but 0 as true, while gateway AutoLogin counts only 1 as true.
                xmlRememberMeElement.InnerText = (user.RememberMe ? "1" : "0");
                xmlUserElement.AppendChild(xmlRememberMeElement);

                XmlElement xmlRememberMyPasswordElement = xmlDoc.CreateElement("RememberMyPassword");
                xmlRememberMyPasswordElement.InnerText = (user.RememberMyPassword ? "1" : "0");
                xmlUserElement.AppendChild(xmlRememberMyPasswordElement);

                XmlElement xmlSignMeInAutomaticallyElement = xmlDoc.CreateElement("SignMeInAutomatically");
                xmlSignMeInAutomaticallyElement.InnerText = (user.SignMeInAutomatically ? "1" : "0");
                xmlUserElement.AppendChild(xmlSignMeInAutomaticallyElement);

                XmlElement xmlLastLoggedInElement = xmlDoc.CreateElement("LastLoggedIn");
                xmlLastLoggedInElement.InnerText = (user.LastLoggedIn ? "1" : "0");
                xmlUserElement.AppendChild(xmlLastLoggedInElement);

                XmlElement xmlPersonalMessageElement = xmlDoc.CreateElement("PersonalMessage");
                // UTF-8 keeps every character of the personal message through a save and load, and
                // reads messages stored as ASCII the same.
                xmlPersonalMessageElement.InnerText = Convert.ToBase64String(Encoding.UTF8.GetBytes(user.PersonalMessage));
                xmlUserElement.AppendChild(xmlPersonalMessageElement);

                // One Gateway element per messenger, told apart by its name attribute;
                // SetGatewayCredentials must use the same eight names, for example AOL maps back
                // to the Aim settings.
                XmlElement xmlIMSettingsElement = xmlDoc.CreateElement("IMSettings");
                XmlElement xmlWLNode = GetGatewayNode(xmlDoc, "WindowsLive", user.IMSettings.WindowsLive.UserId, user.IMSettings.WindowsLive.Password, user.IMSettings.WindowsLive.AutoLogin);
                XmlElement xmlGTNode = GetGatewayNode(xmlDoc, "Google", user.IMSettings.Google.UserId, user.IMSettings.Google.Password, user.IMSettings.Google.AutoLogin);
                XmlElement xmlYHNode = GetGatewayNode(xmlDoc, "Yahoo", user.IMSettings.Yahoo.UserId, user.IMSettings.Yahoo.Password, user.IMSettings.Yahoo.AutoLogin);
                XmlElement xmlSkypeNode = GetGatewayNode(xmlDoc, "Skype", user.IMSettings.Skype.UserId, user.IMSettings.Skype.Password, user.IMSettings.Skype.AutoLogin);
                XmlElement xmlAOLNode = GetGatewayNode(xmlDoc, "AOL", user.IMSettings.Aim.UserId, user.IMSettings.Aim.Password, user.IMSettings.Aim.AutoLogin);
                XmlElement xmlIcqNode = GetGatewayNode(xmlDoc, "ICQ", user.IMSettings.Icq.UserId, user.IMSettings.Icq.Password, user.IMSettings.Icq.AutoLogin);
                XmlElement xmlTwitterNode = GetGatewayNode(xmlDoc, "Twitter", user.IMSettings.Twitter.UserId, user.IMSettings.Twitter.Password, user.IMSettings.Twitter.AutoLogin);
                XmlElement xmlFacebookNode = GetGatewayNode(xmlDoc, "Facebook", user.IMSettings.Facebook.UserId, user.IMSettings.Facebook.Password, user.IMSettings.Facebook.AutoLogin);

                xmlIMSettingsElement.AppendChild(xmlWLNode);
                xmlIMSettingsElement.AppendChild(xmlGTNode);
                xmlIMSettingsElement.AppendChild(xmlYHNode);
                xmlIMSettingsElement.AppendChild(xmlSkypeNode);
                xmlIMSettingsElement.AppendChild(xmlAOLNode);
                xmlIMSettingsElement.AppendChild(xmlIcqNode);
                xmlIMSettingsElement.AppendChild(xmlTwitterNode);
                xmlIMSettingsElement.AppendChild(xmlFacebookNode);

                xmlUserElement.AppendChild(xmlIMSettingsElement);
                xmlUsersElement.AppendChild(xmlUserElement);
            }

            //Save the document
            using (StringWriter stringWriter = new StringWriter())
            {
                // The XML is serialized to a string, passed through CustomEncryption.Encrypt, and
                // the UTF-8 bytes of the result are Base64-encoded into the single string setting;
                // LoadConfigurations reverses these steps in the opposite order, so a change on
                // one side needs the matching change on the other.
                using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
                {
                    xmlDoc.WriteTo(xmlWriter);

                    string strValue = stringWriter.ToString();
                    strValue = CustomEncryption.Encrypt(strValue);

                    byte[] base64Bytes = Encoding.UTF8.GetBytes(strValue);
                    string str64Value = System.Convert.ToBase64String(base64Bytes, 0, base64Bytes.Length);
                    Settings.Default.IMConfigurations = str64Value;
                    Settings.Default.Save();
                    // Reloading replaces every User object in the list with a new one parsed from
                    // what was just stored, so User references held by callers are no longer in
                    // the list afterwards.
                    LoadConfigurations();
                }
            }
        }

        /// <summary>
        /// Builds the XML node from the gateway credentials
        /// </summary>
        /// <param name="xmlDoc">XmlDocument</param>
        /// <param name="GatewayName">Name of the gateway</param>
        /// <param name="UserName">Username of the gateway</param>
        /// <param name="Password">Password of the gateway</param>
        /// <param name="autoLogin">Should automatically login to gateway</param>
        /// <returns>XmlElement</returns>
        private XmlElement GetGatewayNode(XmlDocument xmlDoc, string GatewayName, string UserName, string Password, bool autoLogin)
        {
            // Builds one Gateway element with Username, Password and AutoLogin children; the
            // password is encrypted and Base64-encoded on its own, and LoadGatewaySettings
            // reverses this with FromBase64String then Decrypt.
            XmlElement xmlGatewayNode = xmlDoc.CreateElement("Gateway");
            xmlGatewayNode.SetAttribute("name", GatewayName);

            XmlElement xmlUserNode = xmlDoc.CreateElement("Username");
            xmlUserNode.InnerText = UserName;
            XmlElement xmlPassNode = xmlDoc.CreateElement("Password");
            xmlPassNode.InnerText = CustomEncryption.GetBase64String(CustomEncryption.Encrypt(Password));
            XmlElement xmlAutoLoginNode = xmlDoc.CreateElement("AutoLogin");
            xmlAutoLoginNode.InnerText = (autoLogin ? "1" : "0");

            xmlGatewayNode.AppendChild(xmlUserNode);
            xmlGatewayNode.AppendChild(xmlPassNode);
            xmlGatewayNode.AppendChild(xmlAutoLoginNode);

            return xmlGatewayNode;
        }

        /// <summary>
        /// Loads the configurations from the application settings. Erases all previous loaded Configurations
        /// </summary>
        public void LoadConfigurations()
        {
            // Clearing first means the list is empty after the early return below or any failure.
            userConfigurations.Clear();

            try
            {
                string str64Data = Settings.Default.IMConfigurations;
                byte[] encodeBytes = System.Convert.FromBase64String(str64Data);

                string data = Encoding.UTF8.GetString(encodeBytes);

                data = CustomEncryption.Decrypt(data);

                // Nothing to parse, so the list stays empty.
                if (string.IsNullOrEmpty(data))
                    return;

                XmlDocument xmlDoc = new XmlDocument();

                xmlDoc.LoadXml(data);

                // Only a top-level Users element is read; the XML declaration and any other node
                // fall through the switch.
                foreach (XmlNode xmlNode in xmlDoc.ChildNodes)
                {
                    switch (xmlNode.Name)
                    {
                        case "Users":
                            {
                                if (xmlNode.HasChildNodes)
                                {
                                    LoadUsers(xmlNode);
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                //Some kind of error occurred while loading the settings, reset to default.
                logger.ErrorException("Error occurred while loading the configurations, resetting it to default to keep the application running.", ex);
                // Any failure while decoding or parsing lands here, including a malformed value in
                // a single profile; all profiles are discarded and the empty list is saved, and
                // SaveConfigurations then reloads once more.
                userConfigurations.Clear();
                try
                {
                    SaveConfigurations();
                }
                catch (Exception ex2)
                {
                    // A failure during the recovery save is only logged and not rethrown, and the
                    // in-memory list is left empty.
                    logger.ErrorException("Error occurred while performing the recovery process as settings was corrupted.", ex2);
                }
            }
        }

        /// <summary>
        /// Loads the users from the configurations
        /// </summary>
        private void LoadUsers(XmlNode xmlUsersNode)
        {
            // Only User elements that have children become profiles; an empty User element or any
            // other node is skipped.
            foreach (XmlNode xmlNode in xmlUsersNode.ChildNodes)
            {
                switch (xmlNode.Name)
                {
                    case "User":
                        {
                            if (xmlNode.HasChildNodes)
                            {
                                User user = LoadUser(xmlNode);
                                userConfigurations.Add(user);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Creates a User object from the Xml node
        /// </summary>
        /// <param name="xmlUserNode">Xml node representing a User</param>
        /// <returns>User</returns>
        private User LoadUser(XmlNode xmlUserNode)
        {
            // Starts from the User defaults; each recognized child overwrites one field, unknown
            // elements are ignored, and when an element repeats, the last one wins.
            User user = new User();

            foreach (XmlNode xmlNode in xmlUserNode.ChildNodes)
            {
                switch (xmlNode.Name)
                {
                    case "Name":
                        user.UserName = xmlNode.InnerText;
                        break;

                    case "FullNumber":
                        user.FullRegisteredNumber = xmlNode.InnerText;
                        break;

                    case "Password":
                        user.Password = xmlNode.InnerText;
                        break;

                    case "Image":
                        try
                        {
                            // Inside a switch in a foreach, continue moves on to the next child
                            // element, leaving the default image in place.
                            if (string.IsNullOrEmpty(xmlNode.InnerText))
                                continue;

                            // Text that is not Base64 or not an image is swallowed by the empty
                            // catch, which also keeps the default image.
                            byte[] encodeBytes = Convert.FromBase64String(xmlNode.InnerText);
                            user.UserImage = ImageUtils.ImageFromBuffer(encodeBytes);
                        }
                        catch (Exception)
                        {
                        }
                        break;

                    case "RememberMe":
                        // Any text other than 0, including an empty element, reads as true.
                        user.RememberMe = xmlNode.InnerText == "0" ? false : true;
                        break;

                    case "RememberMyPassword":
                        user.RememberMyPassword = xmlNode.InnerText == "0" ? false : true;
                        break;

                    case "SignMeInAutomatically":
                        user.SignMeInAutomatically = xmlNode.InnerText == "0" ? false : true;
                        break;

                    case "LastLoggedIn":
                        user.LastLoggedIn = xmlNode.InnerText == "0" ? false : true;
                        break;

                    case "PersonalMessage":
                        // Unlike Image, this has no local catch: text that is not Base64 throws
                        // out to LoadConfigurations, which then resets all profiles.
                        user.PersonalMessage = Encoding.UTF8.GetString(Convert.FromBase64String(xmlNode.InnerText));
                        break;

                    case "IMSettings":
                        // An IMSettings element without children keeps the MessengerSettings
                        // created by the User initializer.
                        if (xmlNode.HasChildNodes)
                        {
                            user.IMSettings = LoadIMSettings(xmlNode);
                        }
                        break;
                }
            }

            return user;
        }

        /// <summary>
        /// Populates the MessengerSettings and returns the object
        /// </summary>
        /// <param name="xmlIMSettingsNode">Xml document node representing the MessengerSettings</param>
        /// <returns>MessengerSettings</returns>
        private MessengerSettings LoadIMSettings(XmlNode xmlIMSettingsNode)
        {
            // Gateways absent from the XML keep the values of this new MessengerSettings.
            MessengerSettings settings = new MessengerSettings();

            foreach (XmlNode xmlNode in xmlIMSettingsNode.ChildNodes)
            {
                switch (xmlNode.Name)
                {
                    case "Gateway":
                        {
                            // A Gateway element without a name attribute makes Attributes["name"]
                            // null, and reading Value then throws, which also ends in the reset in
                            // LoadConfigurations.
                            string gatewayName = xmlNode.Attributes["name"].Value;

                            string username, password;
                            bool autoLogin;
                            LoadGatewaySettings(xmlNode, out username, out password, out autoLogin);

                            SetGatewayCredentials(settings, gatewayName, username, password, autoLogin);
                        }
                        break;
                }
            }

            return settings;
        }

        /// <summary>
        /// Loads the gateway settings from the gatewayNode xml node
        /// </summary>
        private void LoadGatewaySettings(XmlNode gatewayNode, out string userName, out string password, out bool autoLogin)
        {
            // Outputs start empty or false, so a missing child leaves its value blank; only the
            // text 1 gives AutoLogin true, so an empty element reads as false.
            userName = string.Empty;
            password = string.Empty;
            autoLogin = false;

            foreach (XmlNode xmlNode in gatewayNode.ChildNodes)
            {
                switch (xmlNode.Name)
                {
                    case "Username":
                        userName = xmlNode.InnerText;
                        break;

                    case "Password":
                        password = CustomEncryption.Decrypt(CustomEncryption.FromBase64String(xmlNode.InnerText));
                        break;

                    case "AutoLogin":
                        autoLogin = (xmlNode.InnerText == "1" ? true : false);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the gateway credentials in the MessengerSettings object
        /// </summary>
        private void SetGatewayCredentials(MessengerSettings messengerSettings, string gatewayName, string userName, string password, bool autoLogin)
        {
            // Names must match those written by SaveConfigurations; an unknown name matches no
            // case and its credentials are dropped.
            switch (gatewayName)
            {
                case "WindowsLive":
                    messengerSettings.WindowsLive.UserId = userName;
                    messengerSettings.WindowsLive.Password = password;
                    messengerSettings.WindowsLive.AutoLogin = autoLogin;
                    break;

                case "Google":
                    messengerSettings.Google.UserId = userName;
                    messengerSettings.Google.Password = password;
                    messengerSettings.Google.AutoLogin = autoLogin;
                    break;

                case "Yahoo":
                    messengerSettings.Yahoo.UserId = userName;
                    messengerSettings.Yahoo.Password = password;
                    messengerSettings.Yahoo.AutoLogin = autoLogin;
                    break;

                case "Skype":
                    messengerSettings.Skype.UserId = userName;
                    messengerSettings.Skype.Password = password;
                    messengerSettings.Skype.AutoLogin = autoLogin;
                    break;

                case "AOL":
                    messengerSettings.Aim.UserId = userName;
                    messengerSettings.Aim.Password = password;
                    messengerSettings.Aim.AutoLogin = autoLogin;
                    break;

                case "ICQ":
                    messengerSettings.Icq.UserId = userName;
                    messengerSettings.Icq.Password = password;
                    messengerSettings.Icq.AutoLogin = autoLogin;
                    break;

                case "Twitter":
                    messengerSettings.Twitter.UserId = userName;
                    messengerSettings.Twitter.Password = password;
                    messengerSettings.Twitter.AutoLogin = autoLogin;
                    break;

                case "Facebook":
                    messengerSettings.Facebook.UserId = userName;
                    messengerSettings.Facebook.Password = password;
                    messengerSettings.Facebook.AutoLogin = autoLogin;
                    break;
            }
        }

        /// <summary>
        /// Adds the user to this configuration
        /// </summary>
        internal void AddUser(User user)
        {
            // Changes memory only, so the profile is stored when SaveConfigurations runs; nothing
            // prevents two profiles with the same name.
            userConfigurations.Add(user);
        }

        /// <summary>
        /// Deletes the user from the configurations with the specifed username and saves the changes
        /// </summary>
        internal void ForgetUser(string userName)
        {
            // index starts at -1 so that inside the loop it equals the position of the current
            // profile; bFound stops the code from removing the last profile when nothing matched,
            // because index then ends at Count - 1.
            int index = -1;
            bool bFound = false;
            foreach (User user in userConfigurations)
            {
                index++;
                // Ignores case, as GetUser does; only the first matching profile is removed.
                if (user.UserName.ToLower() == userName.ToLower())
                {
                    bFound = true;
                    break;
                }
            }
            if (bFound)
            {
                // Removing after the loop avoids changing the list while foreach enumerates it;
                // saving right away also reloads the list.
                userConfigurations.RemoveAt(index);
                SaveConfigurations();
            }
        }
    }

}
