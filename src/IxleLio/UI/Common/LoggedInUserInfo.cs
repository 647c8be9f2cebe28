using System.Windows.Media.Imaging;
using Xmpp.Protocol;

namespace IxleLio.UI.Common
{
    /// <summary>
    /// Holds what is known about the signed-in user (status, names, personal message, picture,
    /// country code) for the pages that show or send it.
    /// </summary>
    public class LoggedInUserInfo
    {
        #region Delegates

        public delegate void InfoUpdated();

        #endregion

        #region Events

        /// <summary>
        /// Raised on the setter's thread when the nick name, personal message or picture changes.
        /// </summary>
        public event InfoUpdated OnInfoUpdated;

        #endregion

        #region Members

        private static LoggedInUserInfo MyOnlyInstance;

        private string nickName = string.Empty;
        private string personalMessage = string.Empty;
        private BitmapImage personalImage;

        #endregion

        #region Constructor

        private LoggedInUserInfo()
        {
            Reset();
        }

        public static LoggedInUserInfo GetInstance()
        {
            if (MyOnlyInstance == null)
            {
                MyOnlyInstance = new LoggedInUserInfo();
            }

            return MyOnlyInstance;
        }

        #endregion

        #region Properties

        public Presence.PresenceType OnlineStatus { get; set; }

        public string UserName { get; set; }

        public string LoggedInUserCountryCode { get; set; }

        public string NickName
        {
            get { return nickName; }
            set
            {
                nickName = value;
                RaiseInfoUpdated();
            }
        }

        /// <summary>
        /// Never null: a null value is kept as an empty string.
        /// </summary>
        public string PersonalMessage
        {
            get { return personalMessage; }
            set
            {
                personalMessage = value ?? string.Empty;
                RaiseInfoUpdated();
            }
        }

        public BitmapImage PersonalImage
        {
            get { return personalImage; }
            set
            {
                personalImage = value;
                RaiseInfoUpdated();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Back to the signed-out state: Available, everything else empty; raises no event.
        /// </summary>
        public void Reset()
        {
            OnlineStatus = Presence.PresenceType.Available;
            UserName = string.Empty;
            LoggedInUserCountryCode = string.Empty;
            nickName = string.Empty;
            personalMessage = string.Empty;
            personalImage = null;
        }

        private void RaiseInfoUpdated()
        {
            if (OnInfoUpdated != null)
            {
                OnInfoUpdated();
            }
        }

        #endregion
    }
}
