using System;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using System.Net;

namespace DraveRo.WebDialerUtils
{
    /// <summary>
    /// This class will take care of the following tasks:
    /// -fires event when Internet is available
    /// </summary>
    public class InternetConectivityManager
    {
        #region memebers

        /// <summary>
        /// Fires when internet becomes available
        /// </summary>
        public event InternetConectivityDelegate OnInternetAvailable;

        /// <summary>
        /// Fires when internet is not available - unavailable
        /// </summary>
        public event InternetConectivityDelegate OnInternetUnAvailable;

        /// <summary>
        /// the Delegate type
        /// </summary>
        public delegate void InternetConectivityDelegate();
        private String InternetConectivityURL = "http://www.vendor.example";
        #endregion members

        #region Constructor
        /// <summary>
        /// Only the probe address is set here (registry InternetConnectivityURL, the built-in one
        /// when that is empty); CheckForInternetConnectivity must be called for any event to fire.
        /// </summary>
        public InternetConectivityManager()
        {
            string url = WelleNo.CommandLine.GetInstance().InternetConnectivityURL;
            if (!String.IsNullOrEmpty(url))
            {
                InternetConectivityURL = url;
            }
        }
        #endregion Constructor

        /// <summary>
        /// Entry point to run through all the steps to check for internet connectivity
        /// </summary>
        public void CheckForInternetConnectivity()
        {         
          // Each call starts a new thread and a new request, so repeated calls can raise
          // overlapping events.
          Thread     thr = new Thread(CheckForInternetConnectivityThreadFunction);
          thr.Start();
        }

        private void CheckForInternetConnectivityThreadFunction()
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(InternetConectivityURL);
            // ReadWriteTimeout only limits stream reads and writes, not the wait for the response
            // itself.
            request.ReadWriteTimeout = 30 * 1000;
            request.BeginGetResponse(new AsyncCallback(DoHTTPGetResponseCallback), request);
        }

        /// <summary>
        /// Runs on a thread pool thread, so subscribers are not on the UI thread and must marshal
        /// any UI changes themselves.
        /// </summary>
        private void DoHTTPGetResponseCallback(IAsyncResult ar)
        {
            try
            {
                HttpWebRequest request = ar.AsyncState as HttpWebRequest;
                HttpWebResponse response = request.EndGetResponse(ar) as HttpWebResponse;
                Stream s = response.GetResponseStream();
                StreamReader readStream = new StreamReader(s);

                String dataString = readStream.ReadToEnd();
                response.Close();
                // A response with an empty body counts as unavailable, the same as a failed
                // request.
                if (dataString.Length == 0)
                {
                    if (OnInternetUnAvailable != null)
                    {
                        OnInternetUnAvailable();
                    }
                }
                else
                {
                    if (OnInternetAvailable != null)
                    {
                        OnInternetAvailable();
                    }
                }               
            }
            catch (Exception)
            {
                // if there is any exception then we couldn't make the HTTP request or that it failed to get a response of some kind, either way the internet is reported as unavailable
                if (OnInternetUnAvailable != null)
                {
                    // Any exception, including an HTTP error status raised by EndGetResponse, is
                    // reported as unavailable.
                    OnInternetUnAvailable();
                }
            }
        }
    }
}
