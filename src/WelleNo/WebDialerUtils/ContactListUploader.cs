namespace WelleNo.WebDialerUtils
{
    using System;

    /// <summary>
    /// Uploads the dialer contact list to the contacts sync web service (CommandLine
    /// ContactsSyncURL), which answers with a text containing "200" once the contacts are kept.
    /// </summary>
    public class ContactListUploader
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #region Delegates

        public delegate void ContactsUploaded(string response);

        #endregion

        #region Events

        /// <summary>
        /// Both are raised on a worker thread: OnContactsUploaded with the reply,
        /// OnErrorOccurred with the error text.
        /// </summary>
        public event ContactsUploaded OnContactsUploaded;
        public event ContactsUploaded OnErrorOccurred;

        #endregion

        public void UploadContactList(string sipUser, string sipPassword, string contacts)
        {
            DraveRo.WebDialerUtils.WebDialerRequest.Post(CommandLine.GetInstance().ContactsSyncURL,
                "username=" + Uri.EscapeDataString(sipUser)
                    + "&password=" + Uri.EscapeDataString(sipPassword)
                    + "&contacts=" + Uri.EscapeDataString(contacts),
                result =>
                {
                    if (OnContactsUploaded != null) { OnContactsUploaded(result); }
                },
                ex =>
                {
                    logger.ErrorException("Exception occurred while uploading the contact list. " + ex.Message, ex);
                    if (OnErrorOccurred != null) { OnErrorOccurred(ex.Message); }
                });
        }
    }
}
