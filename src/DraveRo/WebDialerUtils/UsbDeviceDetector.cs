using System;
using System.Management;

namespace DraveRo.WebDialerUtils
{
    /*
    * Desigine and implement a software component that is capable 
    * of detecting that USB devices have been attached and de-attached 
    * from the system in which it is running.
    */

    internal class USBDeviceDetector
    {
        /// <summary>
        /// Handlers take no arguments, so subscribers learn only that some USB device changed, not
        /// which one.
        /// </summary>
        public delegate void DeviceEvent();


        /// <summary>
        /// Backing delegates for the two events; they change only inside the locked add and remove
        /// accessors below.
        /// </summary>
        private DeviceEvent deviceAdded;
        private DeviceEvent deviceRemoved;
        private ManagementEventWatcher managementEventWatcher;


        public event DeviceEvent OnDeviceAdded
        {
            add
            {
                // Serializes concurrent subscribe and unsubscribe calls, since delegate
                // combination is a read-modify-write of the field.
                lock (this)
                {
                    deviceAdded += value;
                }
            }
            remove
            {
                lock (this)
                {
                    deviceAdded -= value;
                }
            }
        }
        public event DeviceEvent OnDeviceRemoved
        {
            add
            {
                lock (this)
                {
                    deviceRemoved += value;
                }
            }
            remove
            {
                lock (this)
                {
                    deviceRemoved -= value;
                }
            }
        }

        /// 
        /// Sets up the watcher that monitors USB device changes and notifies this class via an event.
        /// 
        public void initDetector()
        {
            //  WQL event query string that will monitor device changes in the system. 
            WqlEventQuery wqlEventQuery = new WqlEventQuery(
                "__InstanceOperationEvent"
                , "TargetInstance ISA 'Win32_USBControllerDevice' ");


            // WMI checks this class at most once per second, so a plug or unplug can be reported
            // up to a second late.
            wqlEventQuery.WithinInterval =
                (TimeSpan.FromSeconds(1));

            // Initialize an event watcher and subscribe to events that match this query 

            managementEventWatcher = new ManagementEventWatcher(wqlEventQuery);

            // Set up the delegate that will handle events intercepted by the watcher. 

            managementEventWatcher.EventArrived
                        += new EventArrivedEventHandler(onEventArrived);
        }

        public void startDetector()
        {
            // initDetector must have run first, or the watcher field is still null.
            managementEventWatcher.Start();
        }

        public void stopDetector()
        {
            managementEventWatcher.Stop();
        }

        /// <summary>
        /// Runs on a WMI thread for every creation, deletion or modification event. The device
        /// still resolving with a non-empty DeviceID counts as added, including for modification
        /// events. A ManagementException while reading it counts as removed.
        /// </summary>
        private void onEventArrived(
        object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject targetInstance =
             e.NewEvent["TargetInstance"]
               as ManagementBaseObject;

            if (targetInstance != null)
            {
                // Dependent holds the WMI object path of the attached device; the object binds
                // lazily when its first property is read.
                using (ManagementObject managementObject =
                        new ManagementObject(

                      // Obtain the device  
                      targetInstance["Dependent"].ToString()))
                {
                    if (managementObject != null)
                    {

                        // Reading a property of a device that is gone throws ManagementException,
                        // which is what signals removal here.
                        try
                        {


                            //USB driver identifier.
                            if (managementObject.GetPropertyValue(
                                         "DeviceID").ToString() != string.Empty)
                            {
                                if (this.deviceAdded != null)
                                {
                                    // Invoke delegate added for device add notification.  
                                    deviceAdded();
                                }
                            }
                        }
                        catch (ManagementException)
                        {
                            if (this.deviceRemoved != null)
                            {
                                // Invoke delegate added for device REMOVED. 
                                deviceRemoved();
                            }
                        }
                    }
                }
            }
        }
    }
}
