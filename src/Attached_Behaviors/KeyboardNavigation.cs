/*
 * Type-ahead for the explorer tree: text typed into a tree view whose DataContext is an
 * ISearchableTree selects the next visible node whose name starts with the typed text, searching
 * from the selected node, scrolls that node into view and gives it keyboard focus. Keys typed
 * shortly after each other form one search text; after a pause a new search text starts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SetACL_Studio.ExplorerTreeView.ViewModels;
using SetACL_Studio.Helpers;

namespace SetACL_Studio.Attached_Behaviors
{
    /// <summary>
    /// Attached behaviour for a TreeView: set KeyboardNavigation.TypeAhead="True" on it.
    /// </summary>
    public static class KeyboardNavigation
    {
        /// <summary>
        /// Pause after which the next key starts a new search text.
        /// </summary>
        private static readonly TimeSpan TypeAheadTimeout = TimeSpan.FromSeconds(1);

        public static readonly DependencyProperty TypeAheadProperty = DependencyProperty.RegisterAttached(
            "TypeAhead", typeof(bool), typeof(KeyboardNavigation), new UIPropertyMetadata(false, OnTypeAheadChanged));

        /// <summary>
        /// The search text typed so far and the time of its last key, kept per tree view.
        /// </summary>
        private static readonly DependencyProperty TypeAheadStateProperty = DependencyProperty.RegisterAttached(
            "TypeAheadState", typeof(TypeAheadState), typeof(KeyboardNavigation), new UIPropertyMetadata(null));

        private class TypeAheadState
        {
            public string SearchText = "";
            public DateTime LastInput = DateTime.MinValue;
        }

        public static bool GetTypeAhead(TreeView treeView)
        {
            return (bool)treeView.GetValue(TypeAheadProperty);
        }

        public static void SetTypeAhead(TreeView treeView, bool value)
        {
            treeView.SetValue(TypeAheadProperty, value);
        }

        static void OnTypeAheadChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TreeView treeView = sender as TreeView;
            if (treeView == null) return;

            if ((bool)e.NewValue)
            {
                treeView.SetValue(TypeAheadStateProperty, new TypeAheadState());
                treeView.PreviewTextInput += TreeView_PreviewTextInput;
            }
            else
            {
                treeView.PreviewTextInput -= TreeView_PreviewTextInput;
            }
        }

        static void TreeView_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TreeView treeView = sender as TreeView;
            if (treeView == null) return;

            // Text typed into a box inside the tree (renaming a node) is no search.
            if (e.OriginalSource is TextBoxBase) return;

            if (String.IsNullOrEmpty(e.Text) || Char.IsControl(e.Text[0])) return;

            var tree = treeView.DataContext as ISearchableTree;
            var state = treeView.GetValue(TypeAheadStateProperty) as TypeAheadState;
            if (tree == null || state == null) return;

            DateTime now = DateTime.Now;
            if (now - state.LastInput > TypeAheadTimeout)
            {
                state.SearchText = "";
            }
            state.SearchText += e.Text;
            state.LastInput = now;

            // Without a selection the search starts at the first node.
            var startNode = treeView.SelectedItem as ObjectBaseViewModel;
            if (startNode == null && treeView.Items.Count > 0)
            {
                startNode = treeView.Items[0] as ObjectBaseViewModel;
            }
            if (startNode == null) return;

            e.Handled = true;

            // Typing further letters of the selected node's name keeps that node selected.
            if (state.SearchText.Length > 1 && treeView.SelectedItem == startNode
                && startNode.KeyboardNavigationName.StartsWith(state.SearchText, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            int topLevelIndex = 0;
            int row = 0;
            ObjectBaseViewModel match = tree.SearchTreeVertically(startNode, state.SearchText, ref topLevelIndex, ref row);
            if (match == null) return;

            match.IsSelected = true;
            TreeViewItem item = TreeViewHelpers.BringIntoView(treeView, row);
            if (item != null)
            {
                // The arrow keys go on from the match.
                item.Focus();
            }
        }
    }
}
