/*
 * Shows a stack of notification items in a window pinned to the top right of the primary screen.
 * AddNotification shows the window when the stack is empty, fades each new item in and may play a
 * sound. An item leaves the stack when its timer ends or when it is clicked, and the window fades
 * out and hides once the stack is empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DraveRo;
using NLog;

namespace WelleNo
{
    /// <summary>
    /// Interaction logic for frmNotify.xaml
    /// </summary>
    public partial class frmNotify : Window
    {
     
     
    #region EventAndDelegate

    public delegate void NotificationClicked(NotifyItem notifyItem);

    #endregion

    /// <summary>
    /// Raised with the clicked item before that item is removed.
    /// </summary>
    public event NotificationClicked OnNotificationClicked;
        public frmNotify()
        {
            InitializeComponent();
            SizeToContent = SizeToContent.WidthAndHeight;
        }

        private void ImgOK_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Fades the whole window out over 100 ms and drops every item; the window is not
            // hidden, but with the stack empty the next AddNotification calls Show again.
            DoubleAnimation dAnim = new DoubleAnimation(0,new Duration(new TimeSpan(0,0,0,0,100)));
            this.BeginAnimation(Window.OpacityProperty,dAnim);
            spNotifications.Children.Clear();
        }

        private void frmNotifyWin_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Hides Window.Show. Opacity is set to 0 before base.Show so the window appears
        /// transparent, it is placed at the top, 270 pixels left of the primary screen's right
        /// edge, and then it fades in over 100 ms.
        /// </summary>
        private void Show()
        {
            this.Visibility = Visibility.Visible;
            this.Opacity =0;
            base.Show();
            Left = SystemParameters.PrimaryScreenWidth-270;
            Top = 0;

            DoubleAnimation dAnim = new DoubleAnimation(1, new Duration(new TimeSpan(0, 0, 0, 0, 100)));
            this.BeginAnimation(Window.OpacityProperty, dAnim);
        }

        public void AddNotification(ImageSource displayImage , string displayName, string detail,object tag)
        {
            if(spNotifications.Children.Count ==0)
            {
                Show();
            }

            NotifyItem nofityItem = new NotifyItem();
            nofityItem.SubHeading = detail;
            nofityItem.Heading = displayName;
            nofityItem.Tag = tag;
            nofityItem.NotifyImage = displayImage;
            nofityItem.Opacity = 0;
            spNotifications.Children.Add(nofityItem);
            nofityItem.OnTimeEnded += new NotifyItem.NotifyEvent(notifyItem_OnTimeEnded);
            nofityItem.OnLeftButtonClick += new NotifyItem.NotifyEvent(notifyItem_OnLeftButtonClick);
            
            DoubleAnimation dAnim = new DoubleAnimation(1, new Duration(new TimeSpan(0, 0, 0, 1, 0)));
            nofityItem.BeginAnimation(UIElement.OpacityProperty, dAnim);

            // Stopped on every add and played again only if the PlaySoundNotification setting is
            // on.
            LoginAlert.Stop();

            if (DraveRo.Properties.Settings.Default.PlaySoundNotification)
                LoginAlert.Play();
        }

        private void notifyItem_OnLeftButtonClick(NotifyItem notifyItem)
        {
            if (OnNotificationClicked != null)
            {
                OnNotificationClicked(notifyItem);
            }
            notifyItem_OnTimeEnded(notifyItem);
        }

        /// <summary>
        /// Detaches both handlers after removal; a new delegate for the same method and target
        /// compares equal, so -= removes the handlers added in AddNotification.
        /// </summary>
        private void notifyItem_OnTimeEnded(NotifyItem notifyItem)
        {
            spNotifications.Children.Remove(notifyItem);    
            notifyItem.OnTimeEnded -= new NotifyItem.NotifyEvent(notifyItem_OnTimeEnded);
            notifyItem.OnLeftButtonClick -= new NotifyItem.NotifyEvent(notifyItem_OnLeftButtonClick);
            notifyItem = null;
            if (spNotifications.Children.Count == 0)
            {
                DoubleAnimation dAnim = new DoubleAnimation(0, new Duration(new TimeSpan(0, 0, 0, 0, 100)));
                this.BeginAnimation(Window.OpacityProperty, dAnim);
                Hide();
            }
        }
    }
}
