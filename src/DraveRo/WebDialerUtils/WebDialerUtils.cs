/*
 * Downloads image bytes on a thread-pool thread through an asynchronous delegate call and hands
 * them to the caller's callback. BeginDownload passes the caller's ImageAsyncData as state.
 * DownloadImageCompleted stores the bytes, or null on any failure, in DownloadedData, then runs
 * the callback through GUIThread when it is set, or else on the worker thread.
 */
using System;
using System.Net;
using System.Net.Cache;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Threading;

namespace DraveRo.WebDialerUtils
{
    using System;
    using System.Net;
    using System.Windows.Threading;

    public class ImageDownloader
    {
        public delegate byte[] ImageDownloadDelegate(string url);

        public Dispatcher GUIThread
        {
            get;
            set;
        }

        public IAsyncResult BeginDownload(string url, ImageAsyncData data)
        {
            ImageDownloadDelegate del = new ImageDownloadDelegate(DownloadImage);
            return del.BeginInvoke(url, DownloadImageCompleted, data);
        }

        private byte[] DownloadImage(string url)
        {
            try
            {
                // CacheIfAvailable lets a repeated URL be served from the local cache.
                RequestCachePolicy policy = new RequestCachePolicy(RequestCacheLevel.CacheIfAvailable);

                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    client.CachePolicy = policy;
                    return client.DownloadData(url);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void DownloadImageCompleted(IAsyncResult result)
        {
            var asyncResult = result as System.Runtime.Remoting.Messaging.AsyncResult;
            ImageDownloadDelegate del = asyncResult.AsyncDelegate as ImageDownloadDelegate;
            ImageAsyncData data = asyncResult.AsyncState as ImageAsyncData;
            // EndInvoke pairs with the BeginInvoke above and yields the bytes, or null when the
            // download threw.
            data.DownloadedData = del.EndInvoke(result);
            // Through the dispatcher the callback runs on its thread and can use WPF objects; it
            // gets the same data object from ar.AsyncState.
            if (GUIThread != null)
                this.GUIThread.BeginInvoke(new Action<IAsyncResult>((IAsyncResult ar) =>
                {
                    ImageAsyncData callbackdata = ar.AsyncState as ImageAsyncData;
                    callbackdata.CallBack.Invoke(ar);
                }), result);
              
            else
                data.CallBack.Invoke(result);
            
        }

        public static System.Windows.Media.Imaging.BitmapImage GetImageFromBytes(byte[] imageBytes)
        {
            try
            {
                System.Windows.Media.Imaging.BitmapImage image = new BitmapImage();

                image.BeginInit();
                // Null bytes make the MemoryStream constructor throw, and a failed decode also
                // throws; both end in null.
                image.StreamSource = new MemoryStream(imageBytes);

                image.EndInit();


                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Carries the caller's Id and callback through the asynchronous call and receives the
    /// downloaded bytes.
    /// </summary>
    public class ImageAsyncData
    {
        public object Id { get; set; }
        public object DownloadedData { get; set; }
        public AsyncCallback CallBack { get; set; }
    }

}
