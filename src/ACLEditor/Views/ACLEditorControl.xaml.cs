/*
 * Code-behind for the ACL editor control; the constructor only loads the markup, a single list
 * view named ACLEditorListView, through InitializeComponent.
 */
using System.Windows.Controls;
using System.Windows.Threading;

using SetACL_Studio.ACLEditor.ViewModels;
using SetACL_Studio.Resources;

namespace SetACL_Studio.ACLEditor.Views
{
    /// <summary>
    /// Interaction logic for ACLEditorControl.xaml
    /// </summary>
    public partial class ACLEditorControl : UserControl
    {
        public ACLEditorControl()
        {
            InitializeComponent();
        }
    }
}
