using System.Collections.Generic;
using Xmpp;

namespace IxleLio.Common.Services.Messenger
{
    /// <summary>
    /// Whether the user is signed in to each gateway. Read on the parser thread and set on the UI
    /// thread.
    /// </summary>
    public class Services
    {
        public enum ServiceStatus
        {
            LoggedIn,
            Loggout,
            NotRegistered
        }

        #region Members
        static Services instance = new Services();

        Dictionary<GatewayType, ServiceStatus> statuses = new Dictionary<GatewayType, ServiceStatus>();
        #endregion

        #region Constructor
        private Services()
        {
        }

        public static Services GetInstance()
        {
            return instance;
        }
        #endregion

        #region Methods
        /// <summary>
        /// NotRegistered for a gateway never set. GatewayType.None, the user's own server, is
        /// always LoggedIn: its contacts' presence must never be dropped as unregistered.
        /// </summary>
        public ServiceStatus GetServiceStatus(GatewayType gateway)
        {
            if (gateway == GatewayType.None)
                return ServiceStatus.LoggedIn;

            lock (statuses)
            {
                ServiceStatus status;
                if (statuses.TryGetValue(gateway, out status))
                    return status;
                return ServiceStatus.NotRegistered;
            }
        }

        public void SetServiceStatus(GatewayType gateway, ServiceStatus status)
        {
            lock (statuses)
            {
                statuses[gateway] = status;
            }
        }

        /// <summary>
        /// Every gateway back to NotRegistered.
        /// </summary>
        public void Reset()
        {
            lock (statuses)
            {
                statuses.Clear();
            }
        }
        #endregion
    }
}
