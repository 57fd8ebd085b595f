/*
 * Code-behind for the detailed registry permissions view; the constructor only loads the markup
 * through InitializeComponent and adds no further logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace SetACL_Studio.ACLEditor.Views
{
    /// <summary>
    /// Interaction logic for RegistryPermissionsDetailedView.xaml
    /// </summary>
    public partial class RegistryPermissionsDetailedView : UserControl
    {
        public RegistryPermissionsDetailedView()
        {
            InitializeComponent();
        }
    }
}
