/*
 * Wraps a native SIP library through P/Invoke so the dialer can register one account, place or
 * take a single call and pick sound devices. The constructor hands three managed callbacks to the
 * native side, which then reports registration changes, call state changes and incoming calls;
 * these handlers turn the numeric states into the class's events. Login must run before any call:
 * it restarts the native stack, initialises it with a log file, starts it and registers the
 * account built from the command-line settings. A registration that reaches state 200 stores the
 * account id MakeCall needs, and every call action works on the one stored current call id.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace DraveRo.WebDialerUtils
{
    public class ZenbenexSIP
    {
        [DllImport("pjsipDll.dll")]
        private static extern int onRegStateCallback(fptr_regstate cb);
        [DllImport("pjsipDll.dll")]
        private static extern int onCallStateCallback(fptr_callstate cb);
        [DllImport("pjsipDll.dll")]
        private static extern int onCallIncoming(fptr_callincoming cb);
        [DllImport("pjsipDll.dll")]
        private static extern int dll_init();
        [DllImport("pjsipDll.dll")]
        private static extern int dll_initWithLog(string userAgent, string logFilePath, int sipServerPort);
        [DllImport("pjsipDll.dll")]
        private static extern int dll_main();
        [DllImport("pjsipDll.dll")]
        private static extern int dll_shutdown();
        [DllImport("pjsipDll.dll")]
        private static extern int dll_registerAccount(string uri, string reguri, string name, string username, string password, string proxy, bool isdefault);
        [DllImport("pjsipDll.dll")]
        private static extern int dll_makeCall(int accountId, string uri);
        [DllImport("pjsipDll.dll")]
        private static extern int dll_ignoreCall(int callId);
        [DllImport("pjsipDll.dll")]
        private static extern int dll_releaseCall(int callId);
        [DllImport("pjsipDll.dll")]
        private static extern int dll_answerCall(int callId, int code);
        [DllImport("pjsipDll.dll")]
        private static extern int dll_dialDtmf(int callId, string digits, int mode);
        [DllImport("pjsipDll.dll")]
        private static extern int dll_setSoundDevice(string playbackDeviceId, string recordingDeviceId);
        [DllImport("pjsipDll.dll")]
        private static extern int dll_reinitializeSoundDevices();
        /// <summary>
        /// Callback signatures the native library invokes; the int each handler returns goes back
        /// to the native caller.
        /// </summary>
        public delegate int fptr_regstate(int accountId, int accState);
        public delegate int fptr_callstate(int call_id, int callInfoState);
        public delegate int fptr_callincoming(int callId, StringBuilder number);

        public delegate void States();
        public event States OnFailedToInitialize;
        public event States OnFailedToStart;

        public delegate void Action(int id, int status);
        public event Action OnSIPRegisteration;
        public event Action OnCallConnecting;
        public event Action OnCallConnected;
        public event Action OnCallDisconnected;

        public delegate void CallIncoming(int id, string number);
        public event CallIncoming OnCallIncoming;

        /// <summary>
        /// Numeric call states as the native library reports them; OnSIPCallStateChanged compares
        /// the raw int against these values, so they must match the native numbering.
        /// </summary>
        public enum CallStates
        {
            Incoming=2,
            Early=3,
            Outgoing=4,
            Connected=5,
            Disconnected=6
        }

        /// <summary>
        /// The callback delegates are kept in fields for the object's lifetime: the native side
        /// holds only function pointers, and a delegate with no managed reference could be
        /// garbage-collected while the library still calls it.
        /// </summary>
        private fptr_regstate regStateCallBack = null;
        private fptr_callstate callStateCallBack = null;
        private fptr_callincoming callIncomingCallBack = null;

        /// <summary>
        /// Both ids start at -1 until a registration succeeds or a call is placed or received; only
        /// one current call is tracked, so a newer call replaces the older id.
        /// </summary>
        private int SIPAccountId = -1;
        private int CurrentCallId = -1;

        public ZenbenexSIP()
        {
            // Shuts the native stack down first, the same call Logout makes, and only then
            // registers the three callbacks.
            dll_shutdown();
            regStateCallBack = new fptr_regstate(this.OnSIPRegistrationStateChanged);
            callStateCallBack = new fptr_callstate(this.OnSIPCallStateChanged);
            callIncomingCallBack = new fptr_callincoming(this.OnSIPCallIncoming);
            onRegStateCallback(regStateCallBack);
            onCallStateCallback(callStateCallBack);
            onCallIncoming(callIncomingCallBack);
        }

        public void Login()
        {
            try
            {
                // Logout shuts the stack down so a repeated Login starts from a fresh
                // initialisation; an exception from it is written to the console and Login carries
                // on.
                Logout();
            }
            catch
            {
                System.Console.Write("Runtime exception occurred while logging into the SIP.");
            }

            WelleNo.CommandLine cmdLine = WelleNo.CommandLine.GetInstance();
            // The log goes to a folder under the user's roaming application data, and the user
            // agent joins the release version with the processor architecture variable.
            string logFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\MelneRix\\PJSIP.Log";
            string userAgent = "VD4W v" + cmdLine.ReleaseVersion + " - " + System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").ToString();

            // A nonzero status means failure: the matching event fires and Login stops before
            // starting or registering anything.
            int status = dll_initWithLog(userAgent, logFilePath, cmdLine.SIPServerPort);
            if (status != 0)
            {
                if (OnFailedToInitialize != null)
                    OnFailedToInitialize();
                return;
            }

            status = dll_main();
            if (status != 0)
            {
                if (OnFailedToStart != null)
                    OnFailedToStart();
                return;
            }

            // Both URIs use the server and port from the command line; for user 100 on host H and
            // port 5060 they read sip:100@H:5060 and sip:H:5060. The account is registered as
            // default with no proxy, and its id is stored only once OnSIPRegistrationStateChanged
            // reports state 200.
            string uri = "sip:" + cmdLine.SIPUser + "@" + cmdLine.SIPServer + ":" + cmdLine.SIPServerPort;
            string reguri = "sip:" + cmdLine.SIPServer + ":" + cmdLine.SIPServerPort;
            string name = "*";
            string username = cmdLine.SIPUser;
            string password = cmdLine.SIPPassword;
            string proxy = string.Empty;
            bool isdefault = true;
            dll_registerAccount(uri, reguri, name, username, password, proxy, isdefault);
        }

        public int OnSIPRegistrationStateChanged(int accountId, int accState)
        {
            // Only state 200 stores the account id that MakeCall uses; every other state still
            // raises OnSIPRegisteration so listeners see it.
            if (accState == 200)
                SIPAccountId = accountId;

            if (OnSIPRegisteration != null)
                OnSIPRegisteration(accountId, accState);

            return 0;
        }

        public int OnSIPCallStateChanged(int call_id, int callInfoState)
        {
            // Early and Outgoing both count as connecting; Incoming raises OnCallIncoming with an
            // empty number because the number arrives through OnSIPCallIncoming; any other value
            // is ignored. This handler never changes CurrentCallId.
            switch (callInfoState)
            {
                case (int)CallStates.Connected:
                    if (OnCallConnected != null)
                        OnCallConnected(call_id, callInfoState);
                    break;

                case (int)CallStates.Early:
                case (int)CallStates.Outgoing:
                    if(OnCallConnecting!=null)
                        OnCallConnecting(call_id, callInfoState);
                    break;

                case (int)CallStates.Incoming:
                    if (OnCallIncoming != null)
                        OnCallIncoming(call_id, string.Empty);
                    break;

                case (int)CallStates.Disconnected:
                    if (OnCallDisconnected != null)
                        OnCallDisconnected(call_id, callInfoState);
                    break;
            }
            return 0;
        }

        public int OnSIPCallIncoming(int callId, StringBuilder number) 
        {
            // Storing the id here is what lets AnswerCall, RejectCall, DropCall and DialDTMF act
            // on the incoming call. This handler returns 1, unlike the other two callbacks.
            CurrentCallId = callId;

            if (OnCallIncoming != null)
                OnCallIncoming(callId, number.ToString());
            return 1;
        }

        public void MakeCall(string numberToDial)
        {
            WelleNo.CommandLine cmdLine = WelleNo.CommandLine.GetInstance();
            // The number becomes a URI on the registered server without a port, so 1234 on host H
            // turns into sip:1234@H. SIPAccountId is still -1 if no registration reached state
            // 200.
            numberToDial = "sip:" + numberToDial + "@" + cmdLine.SIPServer;
            CurrentCallId = dll_makeCall(SIPAccountId, numberToDial);
        }

        /// <summary>
        /// RejectCall, DropCall, AnswerCall and DialDTMF all act on whichever call id was stored
        /// last, by MakeCall or by an incoming call.
        /// </summary>
        public void RejectCall()
        {
            dll_ignoreCall(CurrentCallId);
        }

        public void DropCall()
        {
            dll_releaseCall(CurrentCallId);
        }

        public void AnswerCall()
        {
            // Answers with SIP status 200.
            dll_answerCall(CurrentCallId, 200);
        }

        public void Logout()
        {
            dll_shutdown();
        }

        public void DialDTMF(string digit)
        {
            dll_dialDtmf(CurrentCallId, digit, 0);
        }

        public void SetSoundDevice(string playbackDevice, string recordingDevice)
        {
            // Each device name is cut to its first 31 characters before the native call, so a
            // 40-character name passes on only characters 0 to 30; a null name throws at the
            // Length check.
            if (playbackDevice.Length > 31)
                playbackDevice = playbackDevice.Substring(0, 31);

            if (recordingDevice.Length > 31)
                recordingDevice = recordingDevice.Substring(0, 31);

            dll_setSoundDevice(playbackDevice, recordingDevice);
        }

        public void ReinitializeSoundDevice()
        {
            dll_reinitializeSoundDevices();
        }
    }
}
