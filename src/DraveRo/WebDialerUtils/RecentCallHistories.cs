/*
 * Keeps one in-memory list of recent-call-history entries per user number and persists it in the
 * application settings as an XML document. Save builds the XML, passes it through
 * CustomEncryption.Encrypt, UTF-8 encodes it and stores it as Base64; Load reverses these steps in
 * the opposite order and rebuilds the list through LoadCallHistories and LoadHistoryItem.
 * UpdateRecentCallHistory and GetRecentCallHistory only touch the in-memory list, so changes reach
 * the settings only when Save is called. Callers reach the shared list through GetInstance.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using IxleLio.Common.Services.Cryptography;
using DraveRo.Properties;
using System.Text;
namespace DraveRo.WebDialerUtils
{
    class RecentCallHistories
    {
        /// <summary>
        /// Holds RecentCallHistoryItem objects; the public methods recreate it if it is null.
        /// </summary>
        private ArrayList recentCallHistoriesCollection;

        /// <summary>
        /// Created lazily on the first GetInstance call and then returned by every later call.
        /// </summary>
        static RecentCallHistories MyOnlyInstance;

        /// <summary>
        /// Initializes a new instance of the RecentCallHistories class.
        /// </summary>
        private RecentCallHistories()
        {
            recentCallHistoriesCollection = new ArrayList();
        }

        public static RecentCallHistories GetInstance()
        {
            if (MyOnlyInstance == null)
            {
                MyOnlyInstance = new RecentCallHistories();
            }

            return MyOnlyInstance;
        }

        /// <summary>
        /// Loads the recent call histories from the application settings.
        /// </summary>
        public void Load()
        {
            // Clearing before reading means a repeated Load replaces the list instead of appending
            // duplicates, and an empty or failed load leaves it empty.
            if (recentCallHistoriesCollection == null)
            {
                recentCallHistoriesCollection = new ArrayList();
            }
            else
            {
                recentCallHistoriesCollection.Clear();
            }

            try
            {


                string base64EncodedString = Settings.Default.RecentCallHistories;

                // Decoding mirrors Save in reverse: Base64 to bytes, bytes to UTF-8 text, then
                // decryption.
                byte[] data = Convert.FromBase64String(base64EncodedString);
                string decryptedXml = Encoding.UTF8.GetString(data);
                decryptedXml = CustomEncryption.Decrypt(decryptedXml);
                // When decryption yields nothing, the already-cleared list stays empty and nothing
                // is rewritten.
                if (string.IsNullOrEmpty(decryptedXml))
                {
                    return;
                };

                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, the parser does not fetch external DTDs or entities referenced
                // by the stored text.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(decryptedXml);

                // Only a top-level element named RecentCallHistories is read; the XML declaration
                // and other nodes fall through the switch.
                foreach (XmlNode xmlNode in xmlDoc.ChildNodes)
                {
                    switch (xmlNode.Name)
                    {
                        case "RecentCallHistories":
                            if (xmlNode.HasChildNodes)
                            {
                                LoadCallHistories(xmlNode);
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while decoding, decrypting or parsing discards partial results and
                // overwrites the stored setting with an empty RecentCallHistories document; if
                // that Save also fails, the error is dropped and the list stays empty.
                recentCallHistoriesCollection.Clear();
                //Save default setting
                try
                {
                    Save();
                }
                catch (Exception)
                {
                }
            }
        }

        private void LoadCallHistories(XmlNode xmlRecentCallHistoriesNode)
        {
            // Child elements with other names, and RecentCallHistoryItem elements with no
            // children, are skipped.
            foreach (XmlNode childItemNode in xmlRecentCallHistoriesNode.ChildNodes)
            {
                switch (childItemNode.Name)
                {
                    case "RecentCallHistoryItem":
                        if (childItemNode.HasChildNodes)
                        {
                            RecentCallHistoryItem item = LoadHistoryItem(childItemNode);
                            recentCallHistoriesCollection.Add(item);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds one item from its UserName and History children; a missing child leaves that
        /// field null, and if a name repeats, the later element's text wins.
        /// </summary>
        private RecentCallHistoryItem LoadHistoryItem(XmlNode xmlCallHistoryItemNode)
        {
            RecentCallHistoryItem item = new RecentCallHistoryItem();
            foreach (XmlNode xmlNode in xmlCallHistoryItemNode.ChildNodes)
            {
                switch (xmlNode.Name)
                {
                    case "UserName":
                        item.userNumber = xmlNode.InnerText;
                        break;
                    case "History":
                        item.recentCallHistory = xmlNode.InnerText;
                        break;
                }
            }

            return item;
        }

        public void Save()
        {
            XmlDocument xmlRecentCallHistoriesDocument = new XmlDocument();
            XmlDeclaration xmlDeclaration = xmlRecentCallHistoriesDocument.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xmlRecentCallHistories = xmlRecentCallHistoriesDocument.CreateElement("RecentCallHistories");

            // DocumentElement is still null here, so InsertBefore with a null reference node
            // appends the declaration, and the root appended next follows it.
            xmlRecentCallHistoriesDocument.InsertBefore(xmlDeclaration, xmlRecentCallHistoriesDocument.DocumentElement);

            xmlRecentCallHistoriesDocument.AppendChild(xmlRecentCallHistories);

            foreach (RecentCallHistoryItem item in recentCallHistoriesCollection)
            {

                XmlElement xmlCallHistoryItemNode = xmlRecentCallHistoriesDocument.CreateElement("RecentCallHistoryItem");
                XmlElement xmlUserNameNode = xmlRecentCallHistoriesDocument.CreateElement("UserName");
                xmlUserNameNode.InnerText = item.userNumber;
                xmlCallHistoryItemNode.AppendChild(xmlUserNameNode);

                XmlElement xmlHistoryNode = xmlRecentCallHistoriesDocument.CreateElement("History");
                xmlHistoryNode.InnerText = item.recentCallHistory;
                xmlCallHistoryItemNode.AppendChild(xmlHistoryNode);

                xmlRecentCallHistories.AppendChild(xmlCallHistoryItemNode);
            }

            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter))
                {
                    xmlRecentCallHistoriesDocument.WriteTo(xmlTextWriter);

                    string recentCallHistoriesString = stringWriter.ToString();
                    // The encrypted text is UTF-8 encoded and Base64 wrapped so Load can undo each
                    // step in reverse.
                    recentCallHistoriesString = CustomEncryption.Encrypt(recentCallHistoriesString);
                    byte[] passwordData = Encoding.UTF8.GetBytes(recentCallHistoriesString);
                    string encodedString = Convert.ToBase64String(passwordData, 0, passwordData.Length);
                    Settings.Default.RecentCallHistories = encodedString;

                    Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Matching uses string.Equals, which is case-sensitive, so "alice" and "Alice" become
        /// separate entries; the first match is updated in place, otherwise a new item is appended,
        /// and nothing is persisted until Save.
        /// </summary>
        public void UpdateRecentCallHistory(string userName, string recentCallHistory)
        {
            if (recentCallHistoriesCollection == null)
            {
                recentCallHistoriesCollection = new ArrayList();
            };

            foreach (RecentCallHistoryItem item in recentCallHistoriesCollection)
            {
                if (item.userNumber.Equals(userName))
                {
                    item.recentCallHistory = recentCallHistory;
                    return;
                }
            }

            RecentCallHistoryItem newRecentHistory = new RecentCallHistoryItem();
            newRecentHistory.userNumber = userName;
            newRecentHistory.recentCallHistory = recentCallHistory;

            recentCallHistoriesCollection.Add(newRecentHistory);
        }

        /// <summary>
        /// Returns the history of the first entry whose user number equals userName exactly, or
        /// string.Empty when none matches.
        /// </summary>
        public string GetRecentCallHistory(string userName)
        {
            if (recentCallHistoriesCollection == null)
            {
                recentCallHistoriesCollection = new ArrayList();
            };

            foreach (RecentCallHistoryItem item in recentCallHistoriesCollection)
            {
                if (item.userNumber.Equals(userName))
                {
                    return item.recentCallHistory;
                }
            }

            return string.Empty;
        }

        public class RecentCallHistoryItem
        {
            public string userNumber ;
            public string recentCallHistory;
        
        }
    }
}
