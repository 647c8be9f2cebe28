/*
 * A WPF window that closes from its close button and can be dragged by its title rectangle or its
 * logo.
 */
using System.Windows;
using System.Windows.Input;

namespace DraveRo
{
    /// <summary>
    /// Interaction logic for AboutMelneRix.xaml
    /// </summary>
    public partial class AboutMelneRix : Window
    {
        public AboutMelneRix()
        {
            InitializeComponent();


        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void rectTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button held down, which this MouseLeftButtonDown
            // handler guarantees; the logo handler relies on the same rule.
            this.DragMove();
        }

        private void imgZenbenexLogo_LoggedIn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }

  
}
