/*
 * Shows one pop-up notification that closes itself with an animation. A five-second
 * DispatcherTimer is started in the constructor, and its first tick plays the closing storyboard.
 * Hovering stops the timer, leaving restarts it, and releasing the right button closes the item at
 * once. When the closing storyboard completes, OnTimeEnded passes this item to its listeners.
 * Releasing the left button raises OnLeftButtonClick but does not close the item.
 */
namespace WelleNo
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    public partial class NotifyItem : UserControl
    {
        private DispatcherTimer disappearTimer;
        private Storyboard sbClosing;
        private Storyboard sbEnter;
        private Storyboard sbLeave;
        private Storyboard sbDown;
        public delegate void NotifyEvent(NotifyItem notifyItem);
        private NotifyEvent m_ev;

        public NotifyItem()
        {
            // The timer is created before InitializeComponent, but it is only started at the end
            // of the constructor, after the storyboards are wired.
            disappearTimer = new DispatcherTimer();
            disappearTimer.Interval = new TimeSpan(0, 0, 5); //稍后隐藏时间
            disappearTimer.Tick += new EventHandler(disappearTimer_Tick);
            InitializeComponent();
            // These lookups must come after InitializeComponent so the XAML resources exist. The
            // keys must be defined there: sbClosing is dereferenced two lines below, and the other
            // storyboards are used when the mouse events fire.
            sbClosing = TryFindResource("StoryClosing") as Storyboard;
            sbEnter = TryFindResource("StoryEnter") as Storyboard;
            sbLeave = TryFindResource("StoryLeave") as Storyboard;
            sbDown = TryFindResource("StoryDown") as Storyboard;
            sbClosing.Completed += new EventHandler(sbClosing_Completed);
            disappearTimer.Start();
        }

        //标题
        public string Heading
        {
            get { return this.tbName.Text;}
            set {this.tbName.Text = value;}
        }

        //副标题
        public string SubHeading
        {
            get { return this.tbDetail.Text; }
            set { this.tbDetail.Text = value; }
        }

        //图标
        public ImageSource NotifyImage
        {
            get { return this.displayImage.Source; }
            // A null value is ignored, so the previously set image stays in place.
            set { if (value != null) { this.displayImage.Source = value; } }
        }

        //动画关闭后事件
        public event NotifyEvent OnTimeEnded
        {
            add { m_ev += value; } 
            remove { m_ev -= value;}
        }

        //此通知点击后事件
        private NotifyEvent m_clickEvent;
        public event NotifyEvent OnLeftButtonClick
        {
            add { m_clickEvent += value; }
            remove { m_clickEvent -= value; }
        }

        //呗关闭动画调用后处理事件
        void sbClosing_Completed(object sender, EventArgs e)
        {
            // Passes this item, so a single handler can tell which notification finished and act
            // on it.
            if (m_ev != null) { m_ev(this); }
        }

        //定时到期后关闭
        private void disappearTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire only once, so the closing storyboard is not
            // started again on later ticks.
            disappearTimer.Stop();
            sbClosing.Begin();
        }

        //鼠标离开区域
        private void LayoutRoot_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Calling Start on the stopped timer begins a fresh five-second interval. The
            // countdown therefore restarts from full each time the pointer leaves, not from where
            // it was paused.
            disappearTimer.Start();
            sbLeave.Begin();
        }

        //鼠标进入区域
        private void LayoutRoot_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {      
            // While the pointer is over the item, no tick can start the closing animation.
            disappearTimer.Stop();
            sbEnter.Begin();
        }

        //鼠标左键按下
        private void LayoutRoot_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            sbDown.Begin();
        }

        //鼠标左键弹起
        private void LayoutRoot_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click does not stop the timer or close the item; the countdown keeps running, so
            // listeners decide whether to close it.
            if (m_clickEvent != null) { m_clickEvent(this); }
        }

        //鼠标右键弹起
        private void LayoutRoot_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The timer is stopped so a later tick cannot begin the closing storyboard a second
            // time.
            disappearTimer.Stop();
            sbClosing.Begin();
        }
    }
}
