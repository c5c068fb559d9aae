/*
 * Code-behind for the installer window that loads its markup and lets the user drag the window by
 * pressing the left mouse button anywhere on it.
 */
using System.Windows;
using System.Windows.Input;

namespace Obrotix.OutlookInstaller.Views
{
    /// <summary>
    /// Interaction logic for OutlookInstallerWindow.xaml
    /// </summary>
    public partial class OutlookInstallerWindow
    {
        public OutlookInstallerWindow()
        {
            InitializeComponent();
            MouseDown += Window_MouseDown;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, hence the check.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
    }
}
