/*
 * Shows the signed-in user's name, personal message, picture and online status, and lets the user
 * edit each of them in place. In the constructor it subscribes to the shared LoggedInUserInfo
 * instance and copies that instance's name, message and picture into the labels and image whenever
 * it reports an update. Edits go the other way through four events; the only thing this control
 * writes back itself is a picked picture, to LoggedInUserInfo and to the configured user entry. To
 * edit the name or message, a label is covered by a text box that commits on Return, on lost focus
 * or on a click on Rectangle, and cancels on Escape. The status combo box maps fixed item
 * positions to presence values, and Reset moves it back to the first item without raising
 * OnStatusUpdated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using static Xmpp.Protocol.Presence;
using IxleLio.UI.Common;
using DraveRo.Configuration;
using System.Windows.Controls.Primitives;
using System.IO.Packaging;

namespace WelleNo
{
    /// <summary>
    /// Interaction logic for LoggedInUserDetails.xaml
    /// </summary>
    public partial class LoggedInUserDetails : UserControl
    {
        #region Events

        /// <summary>
        /// Raised with the text box's content each time a name edit is committed by Return, lost
        /// focus or Rectangle_MouseDown; an empty string is passed on as is.
        /// </summary>
        public delegate void NickNameUpdated(string nickName);
        public event NickNameUpdated OnNickNameUpdated;

        /// <summary>
        /// Raised under the same rules as OnNickNameUpdated, for the personal message editor.
        /// </summary>
        public delegate void PersonalMessageUpdated(string personalMessage);
        public event PersonalMessageUpdated OnPersonalMessageUpdated;

        /// <summary>
        /// Raised from cmbOnlineStatus_SelectionChanged with the presence that matches the index of
        /// the picked item.
        /// </summary>
        public delegate void StatusUpdated(Xmpp.Protocol.Presence.PresenceType onlineStatus);
        public event StatusUpdated OnStatusUpdated;

        /// <summary>
        /// Raised after a picture is picked, with the file's bytes after resizing, or with the
        /// bytes as read if resizing throws.
        /// </summary>
        public delegate void ImageUpdated(byte[] imageBytes);
        public event ImageUpdated OnImageUpdated;

        /// <summary>
        /// Inside this class, the name Action refers to this parameterless delegate rather than
        /// System.Action.
        /// </summary>
        public delegate void Action();

        #endregion


        #region Data member

        RectConverter convertor = new RectConverter();
        /// <summary>
        /// Shared instance from GetInstance; the constructor subscribes to its OnInfoUpdated, and
        /// the picture picker writes PersonalImage to it.
        /// </summary>
        private IxleLio.UI.Common.LoggedInUserInfo loggedInUserInfo = IxleLio.UI.Common.LoggedInUserInfo.GetInstance();
        /// <summary>
        /// Bytes of the last picture picked; set to null when picking or reading fails.
        /// </summary>
        private byte[] imageBytes;
        /// <summary>
        /// While true, cmbOnlineStatus_SelectionChanged returns at once; only Reset sets it, and
        /// only around its own change of SelectedIndex.
        /// </summary>
        private bool IsReseting;

        #endregion

        #region Constructor

        public LoggedInUserDetails()
        {
            InitializeComponent();

            OnlineStatusComboBoxItem available = new OnlineStatusComboBoxItem();
            available.Status = PresenceType.Available;

            OnlineStatusComboBoxItem away = new OnlineStatusComboBoxItem();
            away.Status = PresenceType.Away;

            OnlineStatusComboBoxItem busy = new OnlineStatusComboBoxItem();
            busy.Status = PresenceType.Busy;

            OnlineStatusComboBoxItem offline = new OnlineStatusComboBoxItem();
            offline.Status = PresenceType.Unavailable;

            Separator seperator = new Separator();

            // The insertion order fixes the indexes the rest of the class relies on: 0 Available,
            // 1 Away, 2 Busy, 3 the separator, 4 Unavailable. cmbOnlineStatus_SelectionChanged and
            // SetStatus both switch on these numbers, so adding or reordering items means changing
            // both.
            this.cmbOnlineStatus.Items.Add(available);
            this.cmbOnlineStatus.Items.Add(away);
            this.cmbOnlineStatus.Items.Add(busy);
            this.cmbOnlineStatus.Items.Add(seperator);
            this.cmbOnlineStatus.Items.Add(offline);
 
            this.cmbOnlineStatus.SelectedIndex = 0;

            loggedInUserInfo.OnInfoUpdated += new IxleLio.UI.Common.LoggedInUserInfo.InfoUpdated(loggedInUserInfo_OnInfoUpdated);
        }

        #endregion

        #region Functions handling the UI

        /// <summary>
        /// A null or empty name or message leaves the label as it was instead of clearing it, so
        /// the previous text stays on screen.
        /// </summary>
        void loggedInUserInfo_OnInfoUpdated()
        {
            if (!string.IsNullOrEmpty(loggedInUserInfo.NickName))
            {
                this.lblLoggedInUser.Content = loggedInUserInfo.NickName;
            }
            if (!string.IsNullOrEmpty(loggedInUserInfo.PersonalMessage))
            {
                this.lblPersonalMessage.Content = loggedInUserInfo.PersonalMessage;
            }
            if (loggedInUserInfo.PersonalImage != null)
            {
                CommandLine commandLines = CommandLine.GetInstance();
                IMConfigurations config = IMConfigurations.GetInstance();
                // The new picture is also saved on the configured entry of the signed-in user, stored
                // under the number the user typed; a user not found there is skipped.
                IMConfigurations.User user = config.GetUser(commandLines.UserProvidedNumber);
                if (user != null)
                    user.UserImage = loggedInUserInfo.PersonalImage;

                // A picture whose BaseUri is null hides lblUpload; any other picture, or no
                // picture at all, leaves it visible.
                if (loggedInUserInfo.PersonalImage.BaseUri == null)
                {
                    lblUpload.Visibility = Visibility.Hidden;
                }
                else
                {
                    lblUpload.Visibility = Visibility.Visible;
                }
                this.imgLoggedInUser.Source = loggedInUserInfo.PersonalImage;
            }
            else
            {
                lblUpload.Visibility = Visibility.Visible;
                this.imgLoggedInUser.Source = IMImages.DefaultContact;
            }
        }

        /// <summary>
        /// Opens the name editor filled with the label's current text; focusing the box is what
        /// lets a later LostFocus commit the edit. rectUserName_MouseLeftButtonDown does the same,
        /// so a click on either the label or the rectangle opens the editor.
        /// </summary>
        private void lblLoggedInUser_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            txtEditUserName.Text = (string)lblLoggedInUser.Content;
            txtEditUserName.Visibility = Visibility.Visible;
            txtEditUserName.Focus();
        }

        private void rectUserName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            txtEditUserName.Text = (string)lblLoggedInUser.Content;
            txtEditUserName.Visibility = Visibility.Visible;
            txtEditUserName.Focus();
        }

        private void txtEditUserName_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return and LostFocus both commit the edit. The box is hidden before the focus
                // moves, so the LostFocus that hiding causes commits nothing a second time.
                lblLoggedInUser.Content = txtEditUserName.Text;
                txtEditUserName.Visibility = Visibility.Hidden;

                if (OnNickNameUpdated != null)
                    OnNickNameUpdated(txtEditUserName.Text);
            }
            else if (e.Key == Key.Escape)
            {
                // Escape only hides the box. The label is unchanged, and the LostFocus that hiding
                // causes finds the box hidden and commits nothing.
                txtEditUserName.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Commits the typed name to the label and raises OnNickNameUpdated. Rectangle_MouseDown
        /// also calls this directly with null arguments, which it never reads.
        /// </summary>
        private void txtEditUserName_LostFocus(object sender, RoutedEventArgs e)
        {
            // A box already hidden by Return or Escape has been committed or cancelled.
            if (txtEditUserName.Visibility != Visibility.Visible)
                return;
            lblLoggedInUser.Content = txtEditUserName.Text;
            txtEditUserName.Visibility = Visibility.Hidden;

            if (OnNickNameUpdated != null)
                OnNickNameUpdated(txtEditUserName.Text);
        }

        private void lblPersonalMessage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            txtEditPersonalMessage.Text = (string)lblPersonalMessage.Content;
            txtEditPersonalMessage.Visibility = Visibility.Visible;
            txtEditPersonalMessage.Focus();
        }

        private void rectPersonalMessage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            txtEditPersonalMessage.Text = (string)lblPersonalMessage.Content;
            txtEditPersonalMessage.Visibility = Visibility.Visible;
            txtEditPersonalMessage.Focus();
        }

        /// <summary>
        /// Follows the same rules as the name editor: Return commits, and Escape hides the box
        /// without changing the label. Because the box is hidden first, the LostFocus that follows
        /// returns at its visibility check.
        /// </summary>
        private void txtEditPersonalMessage_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                lblPersonalMessage.Content = txtEditPersonalMessage.Text;
                txtEditPersonalMessage.Visibility = Visibility.Hidden;

                if (OnPersonalMessageUpdated != null)
                    OnPersonalMessageUpdated(txtEditPersonalMessage.Text);
            }
            else if (e.Key == Key.Escape)
            {
                txtEditPersonalMessage.Visibility = Visibility.Hidden;
            }
        }

        private void txtEditPersonalMessage_LostFocus(object sender, RoutedEventArgs e)
        {
            // A box already hidden by Return or Escape has been committed or cancelled.
            if (txtEditPersonalMessage.Visibility != Visibility.Visible)
                return;
            lblPersonalMessage.Content = txtEditPersonalMessage.Text;
            txtEditPersonalMessage.Visibility = Visibility.Hidden;

            if (OnPersonalMessageUpdated != null)
                OnPersonalMessageUpdated(txtEditPersonalMessage.Text);
        }

        /// <summary>
        /// Lets the user pick a .jpg file, shows it at once, and sends its resized bytes out
        /// through OnImageUpdated. lblUpload_MouseLeftButtonDown calls this handler too.
        /// </summary>
        private void imgLoggedInUser_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "JPEGs (*.jpg)|*.jpg";
                if (dialog.ShowDialog() == true)
                {
                    // The whole file is read into a buffer sized from its length, and only then is
                    // the BitmapImage built from the same path.
                    FileStream fs = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read);

                    imageBytes = new byte[fs.Length];

                    fs.Read(imageBytes, 0, imageBytes.Length);
                    fs.Close();

                    // The picture that is shown and stored on loggedInUserInfo is the file as
                    // picked; only the bytes sent through the event are resized.
                    BitmapImage img = new BitmapImage(new Uri(dialog.FileName, UriKind.RelativeOrAbsolute));
                    loggedInUserInfo.PersonalImage = img;
                    this.imgLoggedInUser.Source = img;
                    try
                    {
                        // If ResizeImage throws, the empty catch keeps imageBytes as the file's
                        // bytes, so OnImageUpdated still fires, with the unresized data.
                        imageBytes = DraveRo.Common.Services.ImageUtils.ResizeImage(imageBytes, img.Width, img.Height, 96, 96);
                    }
                    catch (Exception)
                    {
                    }
                   
                    if (OnImageUpdated != null)
                        OnImageUpdated(imageBytes);
                }
            }
            catch (Exception)
            {
                // Any exception outside the resize, such as one from opening or reading the file,
                // ends here: a message box titled with CompanyName is shown and imageBytes is
                // cleared.
                MessageBox.Show("Unable to update your image.", CommandLine.GetInstance().CompanyName, MessageBoxButton.OK);
                imageBytes = null;
            }
        }

        /// <summary>
        /// Triggers when onlinestatus changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbOnlineStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early while the cmbOnlineStatus field is not yet set.
            if (this.cmbOnlineStatus == null)
                return;

            if (IsReseting)
                return;

            // Index 3 (the separator) and -1 (no selection) match no case, so neither raises
            // OnStatusUpdated.
            switch (cmbOnlineStatus.SelectedIndex)
            {
                case 0:
                    if (OnStatusUpdated != null)
                        OnStatusUpdated(PresenceType.Available);
                    break;
                case 1:
                    if (OnStatusUpdated != null)
                        OnStatusUpdated(PresenceType.Away);
                    break;
                case 2:
                    if (OnStatusUpdated != null)
                        OnStatusUpdated(PresenceType.Busy);
                    break;
                case 4:
                    if (OnStatusUpdated != null)
                        OnStatusUpdated(PresenceType.Unavailable);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Moves the combo box to the item for the given presence. Unavailable and any other value
        /// have no case here, so the selection stays as it is. This method does not set IsReseting,
        /// so unlike Reset, a selection change made here is not kept from reaching
        /// cmbOnlineStatus_SelectionChanged.
        /// </summary>
        internal void SetStatus(PresenceType presenceType)
        {
            switch (presenceType)
            {
                case PresenceType.Available:
                    cmbOnlineStatus.SelectedIndex = 0;
                    break;
                case PresenceType.Away:
                    cmbOnlineStatus.SelectedIndex = 1;
                    break;
                case PresenceType.Busy:
                    cmbOnlineStatus.SelectedIndex = 2;
                    break;
            }
        }

        /// <summary>
        /// Returns the combo box to Available without announcing it. The flag is set before the
        /// change and cleared after it because SelectionChanged is raised synchronously inside the
        /// SelectedIndex setter. If index 0 is already selected, nothing changes.
        /// </summary>
        internal void Reset()
        {
            IsReseting = true;
            cmbOnlineStatus.SelectedIndex = 0;
            IsReseting = false;
        }

        /// <summary>
        /// Reuses the picture picker; that handler reads neither of its arguments, so the null
        /// arguments work.
        /// </summary>
        private void lblUpload_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgLoggedInUser_MouseLeftButtonDown(null,null);
        }

        /// <summary>
        /// Opens the configured MyAccountURL through Process.Start.
        /// </summary>
        private void lblMyAccount_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(CommandLine.GetInstance().MyAccountURL);
        }

        /// <summary>
        /// Commits whichever editor is open and focused by calling its LostFocus handler directly.
        /// That handler hides the box, so a real LostFocus arriving afterwards finds the box hidden
        /// and returns.
        /// </summary>
        private void Rectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (txtEditUserName.Visibility == Visibility.Visible && txtEditUserName.IsFocused)
            {
                txtEditUserName_LostFocus(null, null);
            }
            if (txtEditPersonalMessage.Visibility == Visibility.Visible && txtEditPersonalMessage.IsFocused)
            {
                txtEditPersonalMessage_LostFocus(null, null);
            }
        }
    }
}
