namespace DraveRo.WebDialerUtils
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;

    /// <summary>
    /// The web dialer's account requests (balance, call history, last call, country code, dialer
    /// contacts, contacts upload, SMS history): an asynchronous GET of url?username=…&amp;password=…
    /// plus any further query text, or an asynchronous form POST, handing on the reply text, or the
    /// failure, on a worker thread. The registered number and the update check use the plain GET,
    /// the Twitter client the POST.
    /// </summary>
    internal static class WebDialerRequest
    {
        public static void Get(string url, string sipUser, string sipPassword, string query, Action<string> onReply, Action<Exception> onError)
        {
            Get(url
                + "?username=" + Uri.EscapeDataString(sipUser)
                + "&password=" + Uri.EscapeDataString(sipPassword)
                + query, onReply, onError);
        }

        public static void Get(string url, Action<string> onReply, Action<Exception> onError)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.ReadWriteTimeout = 30000;
            request.Method = "GET";
            request.BeginGetResponse(ar => ReadResponse(request, ar, onReply, onError), null);
        }

        /// <summary>
        /// Posts form data whose values are already URL-escaped.
        /// </summary>
        public static void Post(string url, string form, Action<string> onReply, Action<Exception> onError)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.ReadWriteTimeout = 30000;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.BeginGetRequestStream(asyncResult =>
            {
                try
                {
                    byte[] byteArray = Encoding.UTF8.GetBytes(form);
                    using (Stream postStream = request.EndGetRequestStream(asyncResult))
                    {
                        postStream.Write(byteArray, 0, byteArray.Length);
                    }
                    request.BeginGetResponse(ar => ReadResponse(request, ar, onReply, onError), null);
                }
                catch (Exception ex)
                {
                    onError(ex);
                }
            }, null);
        }

        private static void ReadResponse(HttpWebRequest request, IAsyncResult ar, Action<string> onReply, Action<Exception> onError)
        {
            string reply;
            try
            {
                using (HttpWebResponse resp = request.EndGetResponse(ar) as HttpWebResponse)
                using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                {
                    reply = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // A refusal (e.g. 401) carries a response; closing it gives the connection back.
                if (ex is WebException && ((WebException)ex).Response != null)
                {
                    ((WebException)ex).Response.Close();
                }
                onError(ex);
                return;
            }
            onReply(reply);
        }
    }
}
