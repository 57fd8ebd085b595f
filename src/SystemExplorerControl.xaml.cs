/*
 * A tree view of system objects. The constructor builds a single computer root node, left out when
 * NewComputerNode returns null, and sets a SystemExplorerViewModel as the DataContext. Tree
 * selection changes are copied into the view model. Once the control has loaded, it answers the
 * BringSelectedViewModelItemIntoView message by finding the row of the selected item and scrolling
 * the tree to that row. A node whose context menu is off opens no menu at all.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SetACL_Studio.ExplorerTreeView.Models;
using SetACL_Studio.ExplorerTreeView.ViewModels;
using SetACL_Studio.Helpers;
using SetACL_Studio.Resources;

namespace SetACL_Studio
{
    /// <summary>
    /// Interaction logic for SystemExplorerControl.xaml.
    /// </summary>
    public partial class SystemExplorerControl : UserControl
    {
        SystemExplorerViewModel _viewModel;

        public SystemExplorerControl()
        {
            InitializeComponent();

            var roots = new List<ObjectBase>();
            var pc = SystemExplorer.NewComputerNode(null, true);
            if (pc != null)
                roots.Add(pc);

            _viewModel = new SystemExplorerViewModel(Dispatcher, roots);
            DataContext = _viewModel;
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Ignores a null selection and any item that is not an ObjectBaseViewModel, leaving
            // the view model's selection unchanged.
            if (!(e.NewValue is ObjectBaseViewModel))
                return;

            if (_viewModel == null)
                return;

            _viewModel.SelectedItem = (ObjectBaseViewModel)e.NewValue;

            e.Handled = true;
        }

        private void OnTreeContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // A node whose menu is off opens none; unhandled, WPF would open the menu of the
            // nearest tree item above it, with that item's data.
            var element = e.OriginalSource as DependencyObject;
            while (element != null && !(element is TreeViewItem))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            if (element != null && !ContextMenuService.GetIsEnabled(element))
            {
                e.Handled = true;
            }
        }

        public void BringSelectedViewModelItemIntoView()
        {
            // The message arrives on the thread that sent it (the restore thread); the tree can
            // only be touched on its own thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new System.Action(BringSelectedViewModelItemIntoView), System.Windows.Threading.DispatcherPriority.Background);
                return;
            }

            if (_viewModel == null)
                return;

            // Starts at 0 and is passed by reference to SearchSelectedItem; the value it holds
            // afterwards is the row handed to TreeViewHelpers.BringIntoView.
            int row = 0;
            var selectedViewModel = _viewModel.SearchSelectedItem(ref row);
            if (selectedViewModel == null)
                return;

            TreeViewHelpers.BringIntoView(TreeView, row);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Registered in Loaded rather than in the constructor, so that the handler runs only
            // after the control and its TreeView are part of the visual tree.
            App.Messenger.Register(Constants.MessageIds.BringSelectedViewModelItemIntoView, BringSelectedViewModelItemIntoView);
        }
    }
}
