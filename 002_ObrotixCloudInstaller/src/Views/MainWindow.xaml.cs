/*
 * Main installer window, which the user can move by dragging anywhere on it with the left mouse
 * button.
 */
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;

namespace Obrotix.CloudInstaller.Views
{
    [UsedImplicitly]
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            MouseDown += Window_MouseDown;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only drag when user clicked (not when finished dragging)
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove only works while the left button is held down, which is why the check
                // above is needed.
                DragMove();
            }
        }
    }
}
