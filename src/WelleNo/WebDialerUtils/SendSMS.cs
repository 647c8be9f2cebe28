/*
 * Posts form-encoded text to a given URL using HttpWebRequest's asynchronous calls and reports the
 * outcome through two events. SendMessage captures the caller's SynchronizationContext and starts
 * the chain. The request-stream callback writes the body and asks for the response. The response
 * callback reads the whole body and posts it back to the captured context, where OnMessageSent
 * fires. A failure in either callback raises OnErrorOccurred directly on that callback's thread.
 */
namespace WelleNo.WebDialerUtils
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using IxleLio.Twitter;
    using System.Threading;

    public class SendSMS
    {
        #region Delegates

        public delegate void MessageSent(string response);
        public delegate void ErrorOccurred();

        #endregion

        #region Events
        public event MessageSent OnMessageSent;
        public event ErrorOccurred OnErrorOccurred;
        #endregion

        /// <summary>
        /// Overwritten on each SendMessage call with the URL that was passed in.
        /// </summary>
        public string SMSServerURL = string.Empty;

        /// <summary>
        /// Shared by all sends on this instance: a second SendMessage before the first completes
        /// replaces the context that the first response will be posted to.
        /// </summary>
        private SynchronizationContext syncContext;

        public void SendMessage(string smsServerURL, string dataToPost)
        {
            SMSServerURL = smsServerURL;
            // Captured here because the callbacks run on other threads. On a thread with no
            // context, Current is null, so the later Post fails inside the catch and
            // OnErrorOccurred is raised instead of OnMessageSent.
            syncContext = SynchronizationContext.Current;
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(SMSServerURL);
            // 30000 ms, which is 30 seconds, for reads and writes on the request and response
            // streams.
            request.ReadWriteTimeout = 30000;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.BeginGetRequestStream(
                                DoHTTPPostRequestReady,
                                new HttpWebRequestData<string>()
                                {
                                    Request = request,
                                    Data = dataToPost
                                });
        }
        private void DoHTTPPostRequestReady(IAsyncResult asyncResult)
        {
            try
            {
                HttpWebRequestData<string> requestData =
                    asyncResult.AsyncState as
                        HttpWebRequestData<string>;
                HttpWebRequest req = requestData.Request;
                Stream postStream = req.EndGetRequestStream(asyncResult);
                // ISO-8859-1 encodes each character as one byte; characters outside it are
                // replaced by the encoder's fallback before they are sent.
                Byte[] byteArray = Encoding.GetEncoding("ISO-8859-1").GetBytes(requestData.Data);

                postStream.Write(byteArray, 0, byteArray.Length);
                postStream.Flush();
                postStream.Close();

                // The request itself is passed as the state, so the response callback can call
                // EndGetResponse on it.
                req.BeginGetResponse(
                        new AsyncCallback(DoHTTPPostResponseCallback),
                        req);
            }
            catch (Exception)
            {
                if (OnErrorOccurred != null) { OnErrorOccurred(); }
            }
        }

        private void DoHTTPPostResponseCallback(IAsyncResult ar)
        {
            try
            {
                HttpWebRequest req = ar.AsyncState as HttpWebRequest;
                HttpWebResponse resp = req.EndGetResponse(ar) as HttpWebResponse;
                Stream resStream = resp.GetResponseStream();
                StreamReader reader = new StreamReader(resStream);
                string result = reader.ReadToEnd();
                resp.Close();
                SendOrPostCallback callback = new SendOrPostCallback(DoHTTPPostExtractResponse);

                // Post queues the callback on the captured context without blocking this thread;
                // the body has already been read into memory, so the response object may be
                // closed.
                syncContext.Post(
                    callback,
                    new HttpWebResponseData<string>()
                    {
                        Response = resp,
                        Data = result
                    });
            }
            catch (Exception)
            {
                if (OnErrorOccurred != null) { OnErrorOccurred(); }
            }
        }

        private void DoHTTPPostExtractResponse(object state)
        {
            // Only the text body reaches subscribers; the response object carried in the state is
            // not used here.
            string textContent = (state as HttpWebResponseData<string>).Data;
            if (OnMessageSent != null) { OnMessageSent(textContent); }
        }
    }
}
