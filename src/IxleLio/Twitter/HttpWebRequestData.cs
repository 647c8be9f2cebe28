namespace IxleLio.Twitter
{
    using System.Net;

    /// <summary>
    /// State handed through an asynchronous request: the request and the data to post with it.
    /// </summary>
    public class HttpWebRequestData<T>
    {
        public HttpWebRequest Request { get; set; }
        public T Data { get; set; }
    }

    /// <summary>
    /// State handed back from an asynchronous request: the response and the data read from it.
    /// </summary>
    public class HttpWebResponseData<T>
    {
        public HttpWebResponse Response { get; set; }
        public T Data { get; set; }
    }
}
