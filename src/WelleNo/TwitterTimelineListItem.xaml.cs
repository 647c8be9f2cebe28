/*
 * Fills one timeline row from a status and turns clicks on its three action images into events.
 * Setting Status writes the name, text, time and picture at once. Each action image shows its
 * hover picture while the mouse is over it and its normal picture otherwise. A left button press
 * on an image raises the matching event with this row as argument.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using IxleLio.Twitter;

namespace WelleNo
{
    /// <summary>
    /// One status of the friends' timeline: the author's picture and name, the text, the time and
    /// the reply, retweet and direct message actions.
    /// </summary>
    public partial class TwitterTimelineListItem : UserControl
    {
        #region Delegates

        /// <summary>
        /// Handlers receive the row itself, so the list can tell which status was acted on.
        /// </summary>
        public delegate void Action(TwitterTimelineListItem me);
        /// <summary>
        /// Raised from the image click handlers below; a row with no subscriber ignores the click.
        /// </summary>
        public event Action OnRetweetStatus;
        public event Action OnReplyToStatus;
        public event Action OnSendDirectMessage;

        #endregion

        private VTTimeline.VTStatus status;
        public VTTimeline.VTStatus Status
        {
            get { return status; }
            // Only code of this assembly can set the status; the setter reads status.User, so the
            // status and its user must not be null.
            internal set
            {
                status = value;
                // The name line reads "Name (@screenname)": Name "Ann" and ScreenName "ann1" give
                // "Ann (@ann1)".
                lblUserName.Content = status.User.Name + " (@" + status.User.ScreenName + ")";
                txtStatus.Text = status.Text;
                // The creation time is turned into local time and shown with the general short
                // date and short time pattern "g".
                lblTime.Content = status.CreatedAt.ToLocalTime().ToString("g");
                // Without a picture address the default contact picture is shown.
                imgUser.Source = string.IsNullOrEmpty(status.User.ProfileImageURL)
                    ? IMImages.DefaultContact
                    : new BitmapImage(new Uri(status.User.ProfileImageURL, UriKind.Absolute));
            }
        }

        public TwitterTimelineListItem()
        {
            InitializeComponent();
            // The three action images start with their normal pictures; the mouse handlers below
            // swap them for hover pictures and back.
            imgReply.Source = IMImages.ReplyTweet;
            imgRetweet.Source = IMImages.Retweet;
            imgDirectMessage.Source = IMImages.DirectMessage;
        }

        #region Actions

        private void imgReply_MouseEnter(object sender, MouseEventArgs e)
        {
            imgReply.Source = IMImages.ReplyTweetHover;
        }

        private void imgReply_MouseLeave(object sender, MouseEventArgs e)
        {
            imgReply.Source = IMImages.ReplyTweet;
        }

        private void imgReply_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnReplyToStatus != null)
                OnReplyToStatus(this);
        }

        private void imgRetweet_MouseEnter(object sender, MouseEventArgs e)
        {
            imgRetweet.Source = IMImages.RetweetHover;
        }

        private void imgRetweet_MouseLeave(object sender, MouseEventArgs e)
        {
            imgRetweet.Source = IMImages.Retweet;
        }

        private void imgRetweet_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnRetweetStatus != null)
                OnRetweetStatus(this);
        }

        private void imgDirectMessage_MouseEnter(object sender, MouseEventArgs e)
        {
            imgDirectMessage.Source = IMImages.DirectMessageHover;
        }

        private void imgDirectMessage_MouseLeave(object sender, MouseEventArgs e)
        {
            imgDirectMessage.Source = IMImages.DirectMessage;
        }

        private void imgDirectMessage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnSendDirectMessage != null)
                OnSendDirectMessage(this);
        }

        #endregion
    }
}
