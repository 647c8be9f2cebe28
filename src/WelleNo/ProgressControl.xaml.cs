/*
 * Shows a busy indicator: BeginAnimating makes the control visible and starts a storyboard looked
 * up from LayoutRoot's resources at construction, and StopAnimating collapses it and stops that
 * storyboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WelleNo
{
    public partial class ProgressControl : UserControl
    {
        public ProgressControl()
        {
            InitializeComponent();
            sbStartAnimation = (Storyboard)LayoutRoot.TryFindResource("sbStartAnimation");
        }
        public void BeginAnimating()
        {
            this.Visibility = Visibility.Visible;
            sbStartAnimation.Begin();
        }
        public void StopAnimating()
        {
            this.Visibility = Visibility.Collapsed;
            sbStartAnimation.Stop();
        }

        Storyboard sbStartAnimation;
    }
}
