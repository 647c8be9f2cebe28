namespace WelleNo.WebDialerUtils
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using IxleLio.Twitter;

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
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(CommandLine.GetInstance().ContactsSyncURL);
            request.ReadWriteTimeout = 30000;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.BeginGetRequestStream(
                                DoHTTPPostRequestReady,
                                new HttpWebRequestData<string>()
                                {
                                    Request = request,
                                    Data = "username=" + Uri.EscapeDataString(sipUser)
                                        + "&password=" + Uri.EscapeDataString(sipPassword)
                                        + "&contacts=" + Uri.EscapeDataString(contacts)
                                });
        }

        private void DoHTTPPostRequestReady(IAsyncResult asyncResult)
        {
            try
            {
                HttpWebRequestData<string> requestData = asyncResult.AsyncState as HttpWebRequestData<string>;
                HttpWebRequest req = requestData.Request;
                byte[] byteArray = Encoding.UTF8.GetBytes(requestData.Data);
                using (Stream postStream = req.EndGetRequestStream(asyncResult))
                {
                    postStream.Write(byteArray, 0, byteArray.Length);
                }

                req.BeginGetResponse(new AsyncCallback(DoHTTPPostResponseCallback), req);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while uploading the contact list. " + ex.Message, ex);
                if (OnErrorOccurred != null) { OnErrorOccurred(ex.Message); }
            }
        }

        private void DoHTTPPostResponseCallback(IAsyncResult ar)
        {
            string result;
            try
            {
                HttpWebRequest req = ar.AsyncState as HttpWebRequest;
                using (HttpWebResponse resp = req.EndGetResponse(ar) as HttpWebResponse)
                using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while uploading the contact list. " + ex.Message, ex);
                if (OnErrorOccurred != null) { OnErrorOccurred(ex.Message); }
                return;
            }

            if (OnContactsUploaded != null) { OnContactsUploaded(result); }
        }
    }
}
