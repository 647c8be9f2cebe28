/*
 * Runs a status box in one of three modes: posting a status, replying to a chosen status, or
 * sending a direct message to a status's author. SetStatusToBeReplied and SetDirectMessageToBeSent
 * switch mode by showing one action button plus Cancel and storing the target. btnCancel_OnClick
 * returns to posting mode and clears both targets. Each action starts the progress animation and
 * raises an event for the host. The box stays in its mode until OnMessagePosted resets it or the
 * user cancels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using static IxleLio.Twitter.VTTimeline;

namespace WelleNo
{
    public partial class WhatsInYourMindChildTabPane : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Target of a reply; set only in reply mode and cleared on cancel or after a post.
        /// </summary>
        private VTStatus StatusToBeReplied;

        /// <summary>
        /// Target of a direct message; its user's name is shown in the heading.
        /// </summary>
        private VTStatus DirectMessageToBeSentTo;

        #region "Delegates"

        public delegate void Action(string messageToPost);

        public event Action OnPostMessage;

        public delegate void ReplyToStatus(VTStatus status, string message);

        public event ReplyToStatus OnReplyToStatus;

        public delegate void SendDirectMessage(VTStatus status, string message);

        public event SendDirectMessage OnSendDirectMessage;

        #endregion

        public WhatsInYourMindChildTabPane()
        {
            InitializeComponent();
            this.progressControl.StopAnimating();
            // Calling the cancel handler puts the control into posting mode at start.
            btnCancel_OnClick();
        }

        internal void Reset()
        {
            txtWhatsInYouMind.Text = string.Empty;
            // The handler reads neither argument, so nulls are passed just to refresh the
            // character count. Reset leaves the mode and the stored targets unchanged.
            txtWhatsInYouMind_KeyUp(null, null);
        }

        private void txtWhatsInYouMind_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void txtWhatsInYouMind_KeyUp(object sender, KeyEventArgs e)
        {
            // Shows the characters left out of the 140 allowed by MaxLength; 25 typed characters
            // show 115. It refreshes only on key up or when called directly.
            this.lblCharacterCount.Content = (txtWhatsInYouMind.MaxLength - txtWhatsInYouMind.Text.Length).ToString();
        }

        public void StopAnimation()
        {
            this.progressControl.StopAnimating();
        }

        public void OnMessagePosted()
        {
            // Clears both targets, stops the spinner and returns to posting mode. The count is
            // refreshed last because btnCancel_OnClick empties the text without updating it.
            StatusToBeReplied = null;
            DirectMessageToBeSentTo = null;
            this.progressControl.StopAnimating();
            txtWhatsInYouMind.Text = string.Empty;
            btnCancel_OnClick();
            txtWhatsInYouMind_KeyUp(null, null);
        }

        internal void SetStatusToBeReplied(VTStatus vTStatus)
        {
            this.btnUpdate.Visibility = System.Windows.Visibility.Hidden;
            this.btnReply.Visibility = System.Windows.Visibility.Visible;
            this.btnSendDirectMessage.Visibility = System.Windows.Visibility.Hidden;
            this.btnCancel.Visibility = System.Windows.Visibility.Visible;
            lblHeading.Content = "Reply to " + vTStatus.User.Name;
            StatusToBeReplied = vTStatus;
            // The box is prefilled with "@" and the screen name, which btnReply_OnClick requires
            // to stay in the text.
            txtWhatsInYouMind.Text = "@" + vTStatus.User.ScreenName;
        }

        internal void SetDirectMessageToBeSent(VTStatus vTStatus)
        {
            this.btnUpdate.Visibility = System.Windows.Visibility.Hidden;
            this.btnReply.Visibility = System.Windows.Visibility.Hidden;
            this.btnSendDirectMessage.Visibility = System.Windows.Visibility.Visible;
            this.btnCancel.Visibility = System.Windows.Visibility.Visible;
            lblHeading.Content = "Send Direct Message to " + vTStatus.User.Name;
            DirectMessageToBeSentTo = vTStatus;
            txtWhatsInYouMind.Text = string.Empty;
        }

        internal void Activated()
        {
            txtWhatsInYouMind.Focus();
        }

        private void btnUpdate_Click()
        {
            if (string.IsNullOrEmpty(txtWhatsInYouMind.Text))
            {
                System.Windows.MessageBox.Show("Please enter some status to post.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The animation keeps running until StopAnimation or OnMessagePosted is called;
            // nothing here stops it, even when no handler is subscribed.
            this.progressControl.BeginAnimating();

            // Windows line breaks become single newlines, for status posts only; replies and
            // direct messages are sent as typed.
            string strMessageToPost = txtWhatsInYouMind.Text.Replace("\r\n", "\n");

            if (OnPostMessage != null)
                OnPostMessage(strMessageToPost);
        }

        private void btnReply_OnClick()
        {
            if (string.IsNullOrEmpty(txtWhatsInYouMind.Text))
            {
                System.Windows.MessageBox.Show("Please enter some message to reply with.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (StatusToBeReplied != null)
            {
                // The mention may sit anywhere in the text. Example: when replying to "ann",
                // "thanks @ann" passes, while removing the prefilled "@ann" brings up the warning
                // and nothing is sent.
                if (txtWhatsInYouMind.Text.IndexOf("@" + StatusToBeReplied.User.ScreenName) != -1)
                {

                    this.progressControl.BeginAnimating();
                    if (OnReplyToStatus != null)
                        OnReplyToStatus(StatusToBeReplied, txtWhatsInYouMind.Text);
                }
                else
                {
                    System.Windows.MessageBox.Show("Please enter the screen name of the recipient.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void btnSendDirectMessage_OnClick()
        {
            if (string.IsNullOrEmpty(txtWhatsInYouMind.Text))
            {
                System.Windows.MessageBox.Show("Please enter some message to send.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // With no stored target the click does nothing and shows no message.
            if (DirectMessageToBeSentTo != null)
            {
                this.progressControl.BeginAnimating();

                if (OnSendDirectMessage != null)
                    OnSendDirectMessage(DirectMessageToBeSentTo, txtWhatsInYouMind.Text);
            }
        }

        private void btnCancel_OnClick()
        {
            this.btnUpdate.Visibility = System.Windows.Visibility.Visible;
            this.btnReply.Visibility = System.Windows.Visibility.Hidden;
            this.btnSendDirectMessage.Visibility = System.Windows.Visibility.Hidden;
            this.btnCancel.Visibility = System.Windows.Visibility.Hidden;
            lblHeading.Content = "What's on your mind?";
            txtWhatsInYouMind.Text = string.Empty;
            StatusToBeReplied = null;
            DirectMessageToBeSentTo = null;
        }
    }
}
