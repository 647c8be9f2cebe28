namespace WelleNo.WebDialerUtils
{
    /// <summary>
    /// Call history of the web dialer; its delegate is the plain void() type the pages marshal
    /// with.
    /// </summary>
    public class CallHistory
    {
        public delegate void CallHistoryReceived();
    }
}
