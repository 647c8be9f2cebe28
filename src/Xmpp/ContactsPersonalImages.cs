using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Xmpp
{
    /// <summary>
    /// A contact's picture as last received, with the vCard it came in and the picture hash the
    /// contact announced in its presence.
    /// </summary>
    public class ContactImage
    {
        #region Properties
        /// <summary>
        /// The picture; a BitmapImage once the vCard arrived, null until then. Kept as object so
        /// the protocol code, which never shows it, does not need WPF.
        /// </summary>
        public object Image { get; set; }

        public VCard VCard { get; set; }

        public string HashCode { get; set; }
        #endregion
    }

    /// <summary>
    /// The pictures of all contacts, keyed by the contact's address without a resource, so every
    /// device of a contact shares one entry. Used from the parser thread and the UI thread.
    /// </summary>
    public class ContactsPersonalImages
    {
        #region Members
        static ContactsPersonalImages instance = new ContactsPersonalImages();

        Dictionary<string, ContactImage> images = new Dictionary<string, ContactImage>();
        #endregion

        #region Constructor
        private ContactsPersonalImages()
        {
        }

        public static ContactsPersonalImages GetInstance()
        {
            return instance;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds the contact's entry or updates it. A null hashCode keeps the hash already stored.
        /// </summary>
        public void Add(string jid, object image, VCard vCard, string hashCode)
        {
            string key = GetKey(jid);
            lock (images)
            {
                ContactImage contactImage;
                if (!images.TryGetValue(key, out contactImage))
                {
                    contactImage = new ContactImage();
                    images[key] = contactImage;
                }
                contactImage.Image = image;
                contactImage.VCard = vCard;
                if (hashCode != null)
                    contactImage.HashCode = hashCode;
            }
        }

        /// <summary>
        /// Returns the contact's entry, or null when the contact has none.
        /// </summary>
        public ContactImage Get(string jid)
        {
            string key = GetKey(jid);
            lock (images)
            {
                ContactImage contactImage;
                images.TryGetValue(key, out contactImage);
                return contactImage;
            }
        }

        /// <summary>
        /// Returns the contact's picture, or null when there is none yet.
        /// </summary>
        public BitmapImage GetImage(string jid)
        {
            ContactImage contactImage = Get(jid);
            if (contactImage == null)
                return null;
            return contactImage.Image as BitmapImage;
        }

        /// <summary>
        /// "login@host/resource" gives "login@host".
        /// </summary>
        private static string GetKey(string jid)
        {
            XmppId xid = new XmppId(jid);
            return new XmppId(xid.LoginEscape, xid.Host, null).ToString();
        }
        #endregion
    }
}
