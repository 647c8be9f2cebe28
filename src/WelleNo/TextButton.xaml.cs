/*
 * Shows a label inside a rectangle and gives it a two-state look: entering the control turns the
 * text light gray and shows the hover rectangle, and leaving restores dark gray text and the
 * normal rectangle. ButtonText reads and writes the label's content directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WelleNo
{
	public partial class TextButton : UserControl
	{
        #region "Properties"
        public string ButtonText
        {
            get
            {
                // lblButton is null until InitializeComponent has run, so the getter then returns
                // an empty string and the setter drops the value.
                if (lblButton != null)
                {
                    return (string)lblButton.Content;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                if (lblButton != null)
                {
                    lblButton.Content = value;
                }
            }
        }

        #endregion


        public TextButton()
		{
			this.InitializeComponent();
		}

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            lblButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 242, 242, 242));
            rectNormal.Visibility = Visibility.Collapsed;
            rectHover.Visibility = Visibility.Visible;
        }

        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            lblButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 82, 82, 82));
            rectNormal.Visibility = Visibility.Visible;
            rectHover.Visibility = Visibility.Collapsed;
        }
    }
}
