/*
 * Code-behind for the detailed service permissions view, which only loads its XAML-defined layout
 * when constructed.
 */
using System.Windows.Controls;

namespace SetACL_Studio.ACLEditor.Views
{
    /// <summary>
    /// Interaction logic for ServicePermissionsDetailedView.xaml.
    /// </summary>
    public partial class ServicePermissionsDetailedView : UserControl
    {
        #region Constructor

        public ServicePermissionsDetailedView() { InitializeComponent(); }

        #endregion
    }
}
