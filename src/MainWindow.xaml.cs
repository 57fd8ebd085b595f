/*
 * Hosts the main window: the constructor wires the main, log and security descriptor view models,
 * and window layout is persisted across runs through SerializableDataContainer. Closing writes the
 * window placement, log row height, explorer column width and the column widths of the log and ACE
 * lists. OnSourceInitialized reads them back after the window handle exists, falling back to fixed
 * defaults or to measured minimums when nothing is stored. Keys written in one method must match
 * those read in the other.
 */
using SetACL_Studio.ACLEditor.ViewModels;
using SetACL_Studio.Helpers;
using SetACL_Studio.ViewModels;
using SetACL_Studio.WinAPI;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SetACL_Studio
{
    public partial class MainWindow : Window
    {
        #region Initialization

        public MainWindow()
        {
            InitializeComponent();

            // Separate DataContexts: the log list and the descriptor editor do not inherit the
            // main window view model.
            this.DataContext = new MainWindowViewModel();
            AppLog.DataContext = App.AppLogViewModel;

            // The editor gets this window's dispatcher.
            SDEditor.DataContext = new SDEditorViewModel(this.Dispatcher);
        }


        private void Window_Main_Closing(object sender, CancelEventArgs e)
        {
            // Placement is taken from the native window so that position and size can be restored
            // together.
            SerializableDataContainer.Instance.StoreData(SerializationKeys.MainWindow_position_2, WindowPlacement.GetPlacement(this));
            SerializableDataContainer.Instance.StoreData(SerializationKeys.MainWindow_AppLogHeight, RowAppLog.Height.Value);
            SerializableDataContainer.Instance.StoreData(SerializationKeys.MainWindow_SystemExplorerWidth, ColumnSystemExplorer.Width.Value);

            // column widths, read back by OnSourceInitialized
            GridView gridViewAppLog = AppLog.View as GridView;
            if (gridViewAppLog != null)
            {
                // ActualWidth is stored because it reflects the user's resizing; the indexes
                // assume the log view has at least four columns.
                SerializableDataContainer.Instance.StoreData(SerializationKeys.MainWindow_AppLog_Column0Width, gridViewAppLog.Columns[0].ActualWidth);
                SerializableDataContainer.Instance.StoreData(SerializationKeys.MainWindow_AppLog_Column1Width, gridViewAppLog.Columns[1].ActualWidth);
                SerializableDataContainer.Instance.StoreData(SerializationKeys.MainWindow_AppLog_Column2Width, gridViewAppLog.Columns[2].ActualWidth);
                SerializableDataContainer.Instance.StoreData(SerializationKeys.MainWindow_AppLog_Column3Width, gridViewAppLog.Columns[3].ActualWidth);
            }
            // Reaches into the nested descriptor editor for the ACE list; five columns are
            // assumed.
            GridView gridViewACEs = SDEditor.ACLEditor.ACLEditorListView.View as GridView;
            if (gridViewACEs != null)
            {
                SerializableDataContainer.Instance.StoreData(SerializationKeys.ACLEditor_ACEs_Column0Width, gridViewACEs.Columns[0].ActualWidth);
                SerializableDataContainer.Instance.StoreData(SerializationKeys.ACLEditor_ACEs_Column1Width, gridViewACEs.Columns[1].ActualWidth);
                SerializableDataContainer.Instance.StoreData(SerializationKeys.ACLEditor_ACEs_Column2Width, gridViewACEs.Columns[2].ActualWidth);
                SerializableDataContainer.Instance.StoreData(SerializationKeys.ACLEditor_ACEs_Column3Width, gridViewACEs.Columns[3].ActualWidth);
                SerializableDataContainer.Instance.StoreData(SerializationKeys.ACLEditor_ACEs_Column4Width, gridViewACEs.Columns[4].ActualWidth);
            }
        }

        /// <summary>
        /// Layout is restored here because the native window and measured sizes, such as the header
        /// and status bar heights, are available by this point.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // needed to change SizeToContent property until ContentArea loads up ...
            SizeToContent = System.Windows.SizeToContent.Manual;

            // set again (just for being sure ...)
            Window_Main.MaxWidth = Double.PositiveInfinity;

            // restore window position
            WINDOWPLACEMENT placement;
            // When nothing is stored, the window falls back to 1000 by 720.
            bool retrievable = SerializableDataContainer.Instance.RetrieveData<WINDOWPLACEMENT>(SerializationKeys.MainWindow_position_2, out placement, true);
            if (retrievable)
            {
                WindowPlacement.SetPlacement(this, placement);
            }
            else
            {
                this.Width = 1000;
                this.Height = 720;
            }

            // AppLogHeight to min 3 items
            GridViewHeaderRowPresenter header = VisualTreeSearcher.FindVisualChild<GridViewHeaderRowPresenter>(AppLog);
            // Example: a header 25 units high gives a minimum row height of 75, roughly room for
            // three entries; this is also the start height before any saved value.
            if (header != null)
            {
                ListViewParent.MinHeight = header.ActualHeight * 3;
                RowAppLog.MinHeight = ListViewParent.MinHeight;
                RowAppLog.Height = new GridLength(ListViewParent.MinHeight);
            }

            // restore AppLog row height
            double savedLength;
            // Read after the minimum is set, so a saved height replaces the start height but the
            // row minimum stays in force.
            retrievable = SerializableDataContainer.Instance.RetrieveData<double>(SerializationKeys.MainWindow_AppLogHeight, out savedLength, true);
            if (retrievable)
            {
                RowAppLog.Height = new GridLength(savedLength);
            }

            RowSystemExplorer.MinHeight = 200;

            // fixed height
            RowStatusBar.MinHeight = MainWindowStatusBar.ActualHeight + MainWindowStatusBarBorder.BorderThickness.Top;
            // Sized from the measured status bar plus its border's top thickness, so the row
            // exactly fits it.
            RowStatusBar.Height = new GridLength(MainWindowStatusBar.ActualHeight + MainWindowStatusBarBorder.BorderThickness.Top);

            // calculate logitem column widths (hack needed, because "StarWidth" is not allowed)
            GridView gridViewAppLog = AppLog.View as GridView;
            if (gridViewAppLog != null)
            {
                retrievable = SerializableDataContainer.Instance.RetrieveData<double>(SerializationKeys.MainWindow_AppLog_Column0Width, out savedLength, true);
                // Zero or negative saved widths are ignored, keeping the width from the view's
                // definition.
                if( retrievable && savedLength > 0)
                {
                    gridViewAppLog.Columns[0].Width = savedLength;
                }

                retrievable = SerializableDataContainer.Instance.RetrieveData<double>(SerializationKeys.MainWindow_AppLog_Column1Width, out savedLength, true);
                if( retrievable && savedLength > 0)
                {
                    gridViewAppLog.Columns[1].Width = savedLength;
                }

                retrievable = SerializableDataContainer.Instance.RetrieveData<double>(SerializationKeys.MainWindow_AppLog_Column2Width, out savedLength, true);
                if( retrievable && savedLength > 0)
                {
                    gridViewAppLog.Columns[2].Width = savedLength;
                }

                retrievable = SerializableDataContainer.Instance.RetrieveData<double>(SerializationKeys.MainWindow_AppLog_Column3Width, out savedLength, true);
                if( retrievable && savedLength > 0)
                {
                    gridViewAppLog.Columns[3].Width = savedLength;
                }
            }

            // calculate acleditor item column widths (hack needed, because "StarWidth" is not allowed)
            GridView gridViewACEs = SDEditor.ACLEditor.ACLEditorListView.View as GridView;
            if (gridViewACEs != null)
            {
                // Same rule as the log columns: only stored widths above zero are applied.
                retrievable = SerializableDataContainer.Instance.RetrieveData<double>(SerializationKeys.ACLEditor_ACEs_Column0Width, out savedLength, true);
                if (retrievable && savedLength > 0)
                {
                    gridViewACEs.Columns[0].Width = savedLength;
                }

                retrievable = SerializableDataContainer.Instance.RetrieveData<double>(SerializationKeys.ACLEditor_ACEs_Column1Width, out savedLength, true);
                if (retrievable && savedLength > 0)
                {
                    gridViewACEs.Columns[1].Width = savedLength;
                }

                retrievable = SerializableDataContainer.Instance.RetrieveData<double>(SerializationKeys.ACLEditor_ACEs_Column2Width, out savedLength, true);
                if (retrievable && savedLength > 0)
                {
                    gridViewACEs.Columns[2].Width = savedLength;
                }

                retrievable = SerializableDataContainer.Instance.RetrieveData<double>(SerializationKeys.ACLEditor_ACEs_Column3Width, out savedLength, true);
                if (retrievable && savedLength > 0)
                {
                    gridViewACEs.Columns[3].Width = savedLength;
                }

                retrievable = SerializableDataContainer.Instance.RetrieveData<double>(SerializationKeys.ACLEditor_ACEs_Column4Width, out savedLength, true);
                if (retrievable && savedLength > 0)
                {
                    gridViewACEs.Columns[4].Width = savedLength;
                }
            }

            // restore SystemExplorer width
            retrievable = SerializableDataContainer.Instance.RetrieveData<double>(SerializationKeys.MainWindow_SystemExplorerWidth, out savedLength, true);
            // Restored unconditionally once present; unlike the column widths, no check on the
            // value is made.
            if (retrievable)
            {
                ColumnSystemExplorer.Width = new GridLength(savedLength);
            }
        }

        #endregion
    }
}
