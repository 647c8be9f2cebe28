/*
 * Holds the dialer's shared status, meaning SIP registration and whether a call is active, in one
 * lazily created instance reached through GetInstance, and notifies subscribers through events
 * when these properties are set.
 */
using System.Windows;

using WelleNo;
using WelleNo.Common.Services;

namespace WelleNo.Common.Services.Messenger
{
    /// <summary>
    /// Call Dialer Services
    /// </summary>
    public class WebDialerServices
    {
        public delegate void StatusUpdated();
        public event StatusUpdated OnDialerRegistered;
        public event StatusUpdated OnCallStatusChanged;

        /// <summary>
        /// Setting this to true raises OnDialerRegistered.
        /// </summary>
        bool registeredToSIP = false;
        public bool RegisteredToSIP
        {
            get { return registeredToSIP; }
            set
            {
                registeredToSIP = value;
                // Setting false stores the value without raising anything.
                if (value && OnDialerRegistered != null)
                    OnDialerRegistered();
            }
        }

        bool isSomeCallActive = false;
        public bool IsSomeCallActive
        {
            get { return isSomeCallActive; }
            set
            {
                isSomeCallActive = value;
                // Raised on every set, even when the value is unchanged; for example, setting
                // false twice fires the event twice.
                if (OnCallStatusChanged != null)
                    OnCallStatusChanged();
            }

        }

        private static WebDialerServices myInstance = null;
        private WebDialerServices() { }
        /// <summary>
        /// The instance is created on the first call and reused afterwards; the private constructor
        /// leaves this as the only way to get one.
        /// </summary>
        public static WebDialerServices GetInstance()
        {
            if (myInstance == null)
                myInstance = new WebDialerServices();
            return myInstance;
        }

        /// <summary>
        /// Writes the backing fields directly, so neither event fires on reset.
        /// </summary>
        internal void Reset()
        {
            registeredToSIP = false;
            isSomeCallActive = false;
        }
    }
}
