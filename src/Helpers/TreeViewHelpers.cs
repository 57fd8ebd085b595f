/*
 * Scrolls a tree view to a row, counted as the tree's view model counts its nodes: 1-based, in
 * display order, through the items whose rows have been created.
 */
using System.Windows;
using System.Windows.Controls;

namespace SetACL_Studio.Helpers
{
    public static class TreeViewHelpers
    {
        /// <summary>
        /// Returns the row's tree item, or null when it has none.
        /// </summary>
        public static TreeViewItem BringIntoView(TreeView treeView, int row)
        {
            if (treeView == null || row < 1)
                return null;

            treeView.UpdateLayout();
            int remaining = row;
            TreeViewItem item = FindRow(treeView, ref remaining);
            if (item == null)
                return null;

            // Only the item's own row, not its expanded children.
            var header = item.Template != null ? item.Template.FindName("PART_Header", item) as FrameworkElement : null;
            if (header != null)
                header.BringIntoView();
            else
                item.BringIntoView();
            return item;
        }

        private static TreeViewItem FindRow(ItemsControl parent, ref int remaining)
        {
            for (int i = 0; i < parent.Items.Count; i++)
            {
                var item = parent.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                if (item == null)
                    continue;

                if (--remaining == 0)
                    return item;

                TreeViewItem found = item.IsExpanded ? FindRow(item, ref remaining) : null;
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
