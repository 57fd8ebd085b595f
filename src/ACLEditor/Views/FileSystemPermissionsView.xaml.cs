/*
 * Code-behind for the file-system permissions view; the constructor only loads the markup through
 * InitializeComponent and adds no further logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace SetACL_Studio.ACLEditor.Views
{
    /// <summary>
    /// Interaction logic for FileSystemPermissionsView.xaml
    /// </summary>
    public partial class FileSystemPermissionsView : UserControl
    {
        public FileSystemPermissionsView()
        {
            InitializeComponent();
        }
    }
}
