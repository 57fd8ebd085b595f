/*
 * WPF user control whose layout comes entirely from its XAML markup, with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace SetACL_Studio.ACLEditor.Views
{
    public partial class WMIPropagationView : UserControl
    {
        public WMIPropagationView()
        {
            InitializeComponent();
        }
    }
}
