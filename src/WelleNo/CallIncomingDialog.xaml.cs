/*
 * Incoming-call panel that shows caller details, repeats a ringtone, animates in and out and
 * reports the user's accept or reject choice through events. The constructor loads four
 * storyboards from resources and builds two dispatcher timers. OnCallIncoming starts ringing, and
 * the button handlers or OnCallEnded stop it and begin the disappear animation, whose Completed
 * handler collapses the control. Reset clears the caller fields and duration counters, and a
 * one-second timer formats elapsed time as HH:MM:SS.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using NLog;

namespace WelleNo
{
    /// <summary>
    /// Interaction logic for CallIncomingDialog.xaml
    /// </summary>
    public partial class CallIncomingDialog : UserControl
    {
        /// <summary>
        /// Reads and writes the named label's text; while the label is null the getter returns null
        /// and the setter does nothing.
        /// </summary>
        public String CallerName
        {
           get
           {
               if (lblCallerName != null)
               {
                   return lblCallerName.Text;
               }

               return null;
           }
           set
           {
               if (lblCallerName != null)
               {
                   lblCallerName.Text = value;
               }
           }
        }

        /// <summary>
        /// Same null-guarded pass-through as CallerName, for the number label.
        /// </summary>
        public String CallerNumber
        {
            get
            {
                if (lblCallerNumber != null)
                {
                    return lblCallerNumber.Text;
                }

                return null;
            }
            set
            {
                if (lblCallerNumber != null)
                {
                    lblCallerNumber.Text = value;
                }
            }
        }

        /// <summary>
        /// Null-guarded pass-through to the caller image's Source.
        /// </summary>
        public ImageSource CallerImage
        {
            get 
            { 
                if (imgCallerImage != null)
                {
                    return imgCallerImage.Source;
                }

                return null;
            }
            set
            {
                if (imgCallerImage != null)
                {
                    imgCallerImage.Source = value;
                }
            }
        }

        #region Events

        /// <summary>
        /// Handlers take no arguments; the button handlers raise OnAcceptCall or OnRejectCall only
        /// when a subscriber exists.
        /// </summary>
        public delegate void CallActions();
        public event CallActions OnAcceptCall;
        public event CallActions OnRejectCall;
        public event CallActions OnEndCall;

        #endregion Events

        #region Variables

        Storyboard StoryAppear;
        Storyboard StoryIncoming;
        Storyboard StoryDisappear;
        Storyboard StoryFailed;
        System.Windows.Threading.DispatcherTimer callDurationTimer;
        System.Windows.Threading.DispatcherTimer ringtoneTimer;
        System.Windows.Media.MediaPlayer MP = new System.Windows.Media.MediaPlayer();

        /// <summary>
        /// Elapsed call time pieces, advanced by callDurationTimer_Tick and zeroed by Reset.
        /// </summary>
        private int Hour = 0;
        private int Minute = 0;
        private int Seconds = 0;

        #endregion Variables

        #region Logger

        private static Logger logger = LogManager.GetCurrentClassLogger();

        #endregion Logger

        #region Constructor 

        public CallIncomingDialog()
        {
            InitializeComponent();

            try
            {
                // Every storyboard must exist as a resource: a missing one leaves a null here, the
                // Completed subscription below throws, the exception is only logged, and the
                // timers after it stay unset.
                StoryAppear = (Storyboard)this.TryFindResource("StoryAppear");
                StoryIncoming = (Storyboard)this.TryFindResource("StoryIncoming");
                StoryDisappear = (Storyboard)this.TryFindResource("StoryDisappear");
                StoryFailed = (Storyboard)this.TryFindResource("StoryFailed");
                StoryDisappear.Completed += new EventHandler(StoryDisappear_Completed);
                StoryFailed.Completed += new EventHandler(StoryFailed_Completed);

                callDurationTimer = new System.Windows.Threading.DispatcherTimer();
                // One-second ticks drive the duration display.
                callDurationTimer.Interval = new TimeSpan(0, 0, 1);
                callDurationTimer.Tick += new EventHandler(callDurationTimer_Tick);

                ringtoneTimer = new System.Windows.Threading.DispatcherTimer();
                // Every 15 seconds the ringtone is replayed while the call is unanswered.
                ringtoneTimer.Interval = new TimeSpan(0, 0, 15);
                ringtoneTimer.Tick += new EventHandler(ringtoneTimer_Tick);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Exception occurred while initializing the Call Incoming Dialog. " + ex.Message + " - " + ex.StackTrace, ex);
            }

            #region Buttons Customizing

            // Button setup sits outside the try block, so it runs even when storyboard or timer
            // setup failed.
            btnAcceptCall.ShowButtonImage = true;
            btnAcceptCall.ButtonType = DraveRo.SmallDialerActionButton.ActionButtonType.Green;
            btnAcceptCall.ButtonLabel = "Accept";

            btnRejectCall.ShowButtonImage = true;
            btnRejectCall.ButtonType = DraveRo.SmallDialerActionButton.ActionButtonType.Red;
            btnRejectCall.ButtonLabel = "Reject";

            #endregion Buttons Customizing
        }

        #endregion Constructor

        #region Call Functions

        #region Reset

        public void Reset()
        {
            // Zeroing the counters here makes the next duration display count from zero.
            this.Hour = this.Minute = this.Seconds = 0;
            this.lblCallDuration.Text = String.Empty;
            this.lblTitle.Text = "Incoming Call";
            this.CallerName = String.Empty;
            this.CallerNumber = String.Empty;
        }

        #endregion Reset

        #region Incoming Call

        public void OnCallIncoming()
        {
            // The repeat timer starts together with the first playback, so the first replay comes
            // 15 seconds after this call.
            ringtoneTimer.Start();
            Ringtone.Play();
            StoryIncoming.Begin();
        }

        #endregion Incoming Call

        #region Call Ended

        public void OnCallEnded()
        {
            // Stopping both timers first keeps a later tick from replaying the ringtone or
            // advancing the duration after the call ends.
            ringtoneTimer.Stop();
            Ringtone.Stop();
            callDurationTimer.Stop();

            lblTitle.Text = "Call Ended...";

            // The disappear animation is begun only while the control is shown, since its
            // Completed handler just collapses it.
            if (this.Visibility != System.Windows.Visibility.Collapsed)
            {
                StoryDisappear.Begin();
            }
        }

        #endregion Call Ended

        #region On Reject / Accept

        private void btnRejectCall_OnClick()
        {
            ringtoneTimer.Stop();
            Ringtone.Stop();
            StoryIncoming.Stop();

            // Ringing and the incoming animation are already stopped when subscribers run; the
            // title changes and the control animates away afterwards.
            if (OnRejectCall != null)
            {
                OnRejectCall();
            }

            lblTitle.Text = "Call Rejected...";

            StoryDisappear.Begin();
        }

        private void btnAcceptCall_OnClick()
        {
            ringtoneTimer.Stop();
            Ringtone.Stop();

            StoryIncoming.Stop();
            if (OnAcceptCall != null)
            {
                OnAcceptCall();
            }

            // Unlike the reject path, the title is left as it was while the control animates away.
            StoryDisappear.Begin();
        }

        #endregion On Reject / Accept

        #endregion Call Functions

        #region Ringtone Timer Functions

        private void ringtoneTimer_Tick(object sender, EventArgs e)
        {
            // Each tick stops and replays the ringtone, 15 seconds apart, until a button handler
            // or OnCallEnded stops the timer.
            Ringtone.Stop();
            Ringtone.Play();
        }

        #endregion Ringtone Timer Functions

        #region Story Functions

        private void StoryFailed_Completed(object sender, EventArgs e)
        {
            // Collapses the control once the failure animation finishes.
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        void callDurationTimer_Tick(object sender, EventArgs e)
        {
            // Worked example: at 00:59:59 a tick makes Seconds 60, which rolls into Minute 60,
            // which rolls into Hour 1, showing Duration: 01:00:00; Hour has no upper wrap.
            Seconds++;

            if (Seconds == 60)
            {
                Minute++;
                Seconds = 0;
            }

            if (Minute == 60)
            {
                Hour++;
                Minute = 0;
                Seconds = 0;
            }

            lblCallDuration.Text = "Duration: " + GetPretyInteger(Hour) + ":" + GetPretyInteger(Minute) + ":" + GetPretyInteger(Seconds);
        }

        private string GetPretyInteger(int number)
        {
            // Pads single digits to two characters, so 7 gives 07 while 12 and 100 are returned
            // unchanged.
            if (number < 10)
            {
                return "0" + number.ToString();
            }

            return number.ToString();
        }

        private void StoryDisappear_Completed(object sender, EventArgs e)
        {
            // Ends the accept, reject and end paths by hiding the control after the animation.
            this.Visibility = System.Windows.Visibility.Collapsed;
        }

        #endregion Story Functions
    }
}
