/*
 * Code-behind for a XAML user control that only loads its markup.
 */
using System.Windows.Controls;

namespace Obrotix.OutlookInstaller.Views
{
    /// <summary>
    /// Interaction logic for OutlookInstallerPane.xaml
    /// </summary>
    public partial class OutlookInstallerPane : UserControl
    {
        public OutlookInstallerPane()
        {
            InitializeComponent();
        }
    }
}
