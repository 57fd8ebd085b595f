/*
 * Builds and drives the explorer tree: a list of model nodes, plus remote computers restored from
 * SerializableDataContainer, is wrapped in ObjectBaseViewModel instances and exposed through the
 * collection's default view. After building the nodes, the constructor starts a background thread
 * that walks the saved selection path one name per level, waiting for each level's children to
 * load before expanding and selecting. Setting SelectedItem saves the root-to-item name path, and
 * adding or removing a computer rewrites the saved list of remote computer names. The commands act
 * on SelectedItem, and the search methods walk visible rows depth-first for type-ahead, counting
 * 1-based row positions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using SetACL_Studio.Attached_Behaviors;
using SetACL_Studio.ExplorerTreeView.Models;
using SetACL_Studio.Helpers;
using SetACL_Studio.Resources;
using SetACL_Studio.Services.ModalWindow;
using SetACL_Studio.ViewModels;

namespace SetACL_Studio.ExplorerTreeView.ViewModels
{
    public class SystemExplorerViewModel : ViewModelBase, ISearchableTree
    {       
        #region Fields

        /// <summary>
        /// Backing list for the tree roots. Code that changes it or looks up indexes in it locks on
        /// this instance.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<ObjectBaseViewModel> _topLevelNodes;
        /// <summary>
        /// Default view of _topLevelNodes, so bindings and the restore thread enumerate the same
        /// view.
        /// </summary>
        private readonly ICollectionView _topLevelNodesView;
        private ObjectBaseViewModel _selectedItem;
        /// <summary>
        /// Passed to every ObjectBaseViewModel that this class creates.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        #endregion // Fields


        #region Constructors

        public SystemExplorerViewModel(Dispatcher dispatcher, List<ObjectBase> topLevelNodes)
        {
            if (dispatcher == null) throw new ArgumentException("Argument must not be null", "dispatcher");

            // dispatcher is needed for node creation
            _dispatcher = dispatcher;

            // Must exist before the restore thread appends the saved computer names to it.
            NodesNotSuccessfullyAccessedYet = new List<string>();

            // add nodes that were added by the user (stored in the container)
            var computerNames = new List<string>();
            List<string> savedNodes;
            // RetrieveData reports whether a value was stored and returns it through the out
            // parameter. savedNodes stays null when nothing was stored.
            var nodeStored = SerializableDataContainer.Instance.RetrieveData<List<string>>(SerializationKeys.SystemExplorerViewModel_topLevelNodes, out savedNodes, true);

            // Restored computers are created without enabling privileges. Every saved name is
            // later queued in NodesNotSuccessfullyAccessedYet, so privileges are enabled only when
            // the restore path passes through that computer.
            if (nodeStored) foreach (var savedNode in savedNodes)
            {
                const bool enablePrivileges = false;
                var newNode = SystemExplorer.NewComputerNode(savedNode, enablePrivileges);
                if (newNode == null) continue;
                // Appends to the caller's list, so the list passed in grows by one entry for each
                // restored computer.
                topLevelNodes.Add(newNode);
                // Holds the names of the computers actually restored. These are the only remote
                // roots a saved selection path may start with.
                computerNames.Add(newNode.Name);
            }

            // Each model node gets its own view model that shares the dispatcher and refers back
            // to this tree.
            _topLevelNodes = new System.Collections.ObjectModel.ObservableCollection<ObjectBaseViewModel>(topLevelNodes.Select(node => new ObjectBaseViewModel(_dispatcher, node, this)).ToList());
            _topLevelNodesView = CollectionViewSource.GetDefaultView(_topLevelNodes);
             
            // retrieve Selected Item from container
            List<string> pathElements;
            nodeStored = SerializableDataContainer.Instance.RetrieveData<List<string>>(SerializationKeys.SystemExplorerViewModel_selectedItem, out pathElements, true);

            // Falls back to Local > FileSystem > C: when no path was stored, or when its root is
            // neither the local computer nor a restored computer. For example, a saved path
            // starting with "SRV1" is dropped if NewComputerNode returned null for SRV1.
            if (!nodeStored || (pathElements[0] != Strings.SystemExplorerTreeView_Node_ComputerLocal && !computerNames.Contains(pathElements[0])))
            {
                pathElements = new List<string> { Strings.SystemExplorerTreeView_Node_ComputerLocal, Strings.SystemExplorerTreeView_Node_FileSystem, "C:" };
            }

            // Runs off the UI thread because each level sleeps while its children load.
            ThreadFactory.Instance.Start(() =>
            {
                // add nodes that were not accessed because the computer was inaccessible
                if (savedNodes != null) NodesNotSuccessfullyAccessedYet.AddRange(savedNodes);

                // set selected item
                ICollectionView nodesList = TopLevelNodes;

                // nodesList starts at the roots and moves to a matched node's children. If an
                // element matches nothing, the next element is searched at the same level.
                for (int elementIndex = 0; elementIndex < pathElements.Count; elementIndex++)
                {
                    string pathElement = pathElements[elementIndex];
                    foreach (ObjectBaseViewModel currentLevelNode in nodesList)
                    {
                        if (currentLevelNode.Name != pathElement) continue;

                        // check if computer is in NodesNotSuccessfullyAccessedYet and if so try to connect again 
                        if (NodesNotSuccessfullyAccessedYet.Contains(currentLevelNode.RemoteComputer))
                        {
                            // For a saved computer this runs only the first time the walk reaches
                            // it, because the name is removed afterwards.
                            SystemExplorer.EnablePrivileges(currentLevelNode.RemoteComputer);
                            NodesNotSuccessfullyAccessedYet.Remove(currentLevelNode.RemoteComputer);
                        }

                        // preload children
                        var initChildren = currentLevelNode.Children;

                        // .. wait for preloading to finish
                        System.Threading.Thread.Sleep(250);
                        // Polls every 5 ms until the child check reports Finished. Non-containers
                        // skip the wait. An Error state ends the whole thread, so nothing further
                        // is selected and no bring-into-view message is sent.
                        while (currentLevelNode.CheckForChildren != ObjectBaseViewModel.CheckForChildrenStates.Finished && currentLevelNode.IsContainer)
                        {
                            System.Threading.Thread.Sleep(5);
                            if (currentLevelNode.CheckForChildren == ObjectBaseViewModel.CheckForChildrenStates.Error) return;
                        }

                        // expand node for the next path element
                        if (elementIndex < pathElements.Count - 1)
                        {
                            // Only elements before the last one are expanded. For [Local,
                            // FileSystem, C:], Local and FileSystem expand, and C: is only
                            // selected.
                            currentLevelNode.IsExpanded = true;
                            nodesList = currentLevelNode.Children;
                        }

                        // Each matched level is selected in turn, so the last selection made is
                        // the deepest element found.
                        currentLevelNode.IsSelected = true;
                        break;
                    }
                }
                // Sent after the walk finishes, so the view scrolls to the final selection.
                App.Messenger.NotifyColleagues(Constants.MessageIds.BringSelectedViewModelItemIntoView);
            });            
        }

        #endregion // Constructors


        #region Properties

        public ICollectionView TopLevelNodes
        {
            get { return _topLevelNodesView; }
        }

       /// <summary>
       /// Names of saved computers whose privileges the restore walk has not enabled yet.
       /// </summary>
       public List<string> NodesNotSuccessfullyAccessedYet { get; set; }

       public ObjectBaseViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Reassigning the same instance stores nothing.
                if (_selectedItem == value) return;

                _selectedItem = value;

                // If _selectedItem is null, there is nothing to store
                if (SelectedItem == null) return;

                // Builds the path by prepending each ancestor's name. C: under FileSystem under
                // Local gives [Local, FileSystem, C:], the shape the constructor reads back.
                var itemSelectedList = new List<string> { SelectedItem.Name };
                var currentNode = _selectedItem;
                while (currentNode.Parent != null)
                {
                    currentNode = currentNode.Parent;
                    itemSelectedList.Insert(0, currentNode.Name);
                }
                // Saved on every selection change, so the last selection survives a restart.
                SerializableDataContainer.Instance.StoreData(SerializationKeys.SystemExplorerViewModel_selectedItem, itemSelectedList);
            }
        }

        #endregion // Properties


        #region Commands

        /// <summary>
        /// Each get returns a new RelayCommand, so the commands keep no state between uses.
        /// </summary>
        public ICommand AddComputerCommand
        {
            get
            {
                return new RelayCommand(param => AddComputer());
            }
        }

        public ICommand RemoveComputerCommand
        {
            get
            {
                // Enabled only when the selected node carries a RemoteComputer name.
                return new RelayCommand(param => RemoveComputer(), param => RemoveComputerEnabled());
            }
        }        

        public ICommand RefreshTreeCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // Holds the lock for the whole recursive reload, so adding or removing a
                    // computer cannot change the roots in the meantime.
                    lock (_topLevelNodes)
                        foreach (var item in _topLevelNodes)
                        {
                            RefreshTreeItemAndRecurse(item);
                        }
                });
            }
        }

        public ICommand RenameTreeItemCommand
        {
            get
            {
                // The can-execute checks here and on create and delete all refuse while a name is
                // being edited in place.
                return new RelayCommand(
                    p =>
                    {
                        if (SelectedItem != null)
                        {
                            SelectedItem.IsEditingName = true;
                        }
                    },
                    p => (SelectedItem != null && SelectedItem.ContextMenuEnabled && SelectedItem.ContextMenuRenameEnabled && !SelectedItem.IsEditingName));
            }
        }

        public ICommand CreateTreeItemSubcontainerCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        if (SelectedItem != null)
                        {
                            SelectedItem.CreateSubcontainer();
                        }
                    },
                    p => (SelectedItem != null && SelectedItem.ContextMenuEnabled && SelectedItem.ContextMenuCreateSubcontainerEnabled && !SelectedItem.IsEditingName));
            }
        }

        public ICommand DeleteTreeItemCommand
        {
            get
            {
                return new RelayCommand(
                    p =>
                    {
                        if (SelectedItem != null)
                        {
                            SelectedItem.Delete(true);
                        }
                    },
                    p => (SelectedItem != null && SelectedItem.ContextMenuEnabled && SelectedItem.ContextMenuDeleteEnabled && !SelectedItem.IsEditingName));
            }
        }

        #endregion // Commands


        #region Public Methods

        /// <summary>
        /// Collapsed nodes are skipped together with their subtrees, even where descendants are
        /// expanded. Children are reloaded before they are enumerated, so the recursion walks the
        /// new children.
        /// </summary>
        public void RefreshTreeItemAndRecurse(ObjectBaseViewModel item)
        {
            // Do not expand collapsed items but only load the children of expanded items
            if (!item.IsExpanded)
                return;

            item.ReLoadChildren();

            foreach (var child in item.Children)
            {
                RefreshTreeItemAndRecurse((ObjectBaseViewModel)child);
            }
        }

        #endregion // Public Methods


        #region Command Methods

        private void AddComputer()
        {
            // Without a modal window service, the command does nothing.
            var modalWindowService = GetService<IModalWindowService>();
            if (modalWindowService == null)
            {
                return;
            }

            var computerNameViewModel = new EnterComputerNameViewModel();
            // The callback acts only when OK was clicked and a non-empty name was entered.
            modalWindowService.Show(Strings.Dialog_AddComputer_Title, computerNameViewModel, true, false, param =>
            {
                if (computerNameViewModel.ClickedOK && !String.IsNullOrEmpty(computerNameViewModel.ComputerName))
                {
                    // Unlike restored computers, a computer added here has its privileges enabled
                    // immediately.
                    var node = SystemExplorer.NewComputerNode(computerNameViewModel.ComputerName, true);

                    if (node != null)
                    {
                        lock (_topLevelNodes)
                        {
                            _topLevelNodes.Add(new ObjectBaseViewModel(_dispatcher, node, this));
                            // The saved list is rebuilt from all roots, and roots with an empty
                            // RemoteComputer are left out.
                            var computerNames = new List<string>();
                            foreach (var topLevelNode in _topLevelNodes)
                            {
                                if (topLevelNode != null && !String.IsNullOrEmpty(topLevelNode.RemoteComputer))
                                {
                                    computerNames.Add(topLevelNode.RemoteComputer);
                                }
                            }
                            SerializableDataContainer.Instance.StoreData(SerializationKeys.SystemExplorerViewModel_topLevelNodes, computerNames);
                        }
                    }
                }
            });            
        }

        private bool RemoveComputerEnabled()
        {
            if (SelectedItem != null && !String.IsNullOrEmpty(SelectedItem.RemoteComputer))
                return true;

            return false;
        }

        private void RemoveComputer()
        {            
            // Repeats the can-execute check, since Execute can be called without it.
            if (SelectedItem == null || String.IsNullOrEmpty(SelectedItem.RemoteComputer)) return;
   
            // The selection may be any node. The root whose RemoteComputer equals the selection's
            // is removed.
            lock (_topLevelNodes)
                foreach (var topLevelNode in _topLevelNodes)
                {
                    if (topLevelNode != null && topLevelNode.RemoteComputer == SelectedItem.RemoteComputer)
                    {
                        _topLevelNodes.Remove(topLevelNode);
                        var computerNames = new List<string>();
                        foreach (var remainingNode in _topLevelNodes)
                        {
                            if (remainingNode != null && !String.IsNullOrEmpty(remainingNode.RemoteComputer))
                            {
                                computerNames.Add(remainingNode.RemoteComputer);
                            }
                        }
                        SerializableDataContainer.Instance.StoreData(SerializationKeys.SystemExplorerViewModel_topLevelNodes, computerNames);
                        // Leaves the loop right after Remove, because continuing to enumerate a
                        // changed ObservableCollection would throw.
                        break;
                    }
                }
        }
        
        #endregion // Command Methods


        #region Implemented Members of ISearchableTree Interface

        /// <summary>
        /// Returns the first matching visible row after startNode, otherwise wraps to the first
        /// match found from the top. topLevelIndex is set only when a match exists. Example: rows
        /// Alpha, Beta (start), Bravo with pattern "b" return Bravo at row 3. If Bravo were the
        /// start, the search would wrap to Beta.
        /// </summary>
        public ObjectBaseViewModel SearchTreeVertically(ObjectBaseViewModel startNode, string searchPattern, ref int topLevelIndex, ref int treePositionMatching)
        {
            var foundPastStartNode = false;
            var passedStartNode = false;
            ObjectBaseViewModel matchingNode = null;
            ObjectBaseViewModel topMatchingItem = null;
            var treePositionCounter = 0;

            foreach (var item in TopLevelNodes)
            {
                matchingNode = SearchTreeBranchVertically((ObjectBaseViewModel)item, startNode, searchPattern,
                    ref foundPastStartNode, ref passedStartNode, ref treePositionMatching, ref treePositionCounter);
                if (matchingNode != null)
                {
                    // Stops at the first root branch holding a match after the start node.
                    // Otherwise it keeps the earliest branch's fallback match.
                    if (foundPastStartNode) break;
                    if (topMatchingItem == null)
                    {
                        topMatchingItem = matchingNode;
                    }
                }
            }

            // No match after the start node, so it wraps to the topmost match, which may also be
            // null.
            if (!foundPastStartNode || matchingNode == null)
            {
                matchingNode = topMatchingItem;
            }

            lock (_topLevelNodes)
            {
                if (matchingNode != null)
                {
                    // Climbs to the match's root so topLevelIndex names the root branch. A root
                    // match uses its own index.
                    var item = matchingNode.Parent;
                    if (item != null)
                    {
                        while (item != null && item.Parent != null)
                        {
                            item = item.Parent;
                        }
                        topLevelIndex = _topLevelNodes.IndexOf(item);
                    }
                    else
                    {
                        topLevelIndex = _topLevelNodes.IndexOf(matchingNode);
                    }
                }
            }

            return matchingNode;
        }

        /// <summary>
        /// Case-insensitive, culture-invariant prefix test on the node's KeyboardNavigationName.
        /// </summary>
        private static bool NameStartsWith(ObjectBaseViewModel node, string searchPattern)
        {
            if (node == null) return false;

            var name = node.KeyboardNavigationName;
            if (name.StartsWith(searchPattern, StringComparison.InvariantCultureIgnoreCase)) return true;

            return false;
        }

        /// <summary>
        /// Pre-order walk over visible rows. treePositionCounter rises once per visited node, so it
        /// holds the current 1-based row. The flags are shared by reference across all branches and
        /// root calls.
        /// </summary>
        private static ObjectBaseViewModel SearchTreeBranchVertically(ObjectBaseViewModel currentNode, ObjectBaseViewModel startNode, string searchPattern,
            ref bool foundPastStartNode, ref bool passedStartNode, ref int treePositionMatching, ref int treePositionCounter)
        {
            ObjectBaseViewModel matchingNode = null;

            // A null node, a null start node or an empty pattern returns null without counting a
            // row.
            if (currentNode == null || startNode == null || String.IsNullOrEmpty(searchPattern))
            {
                return null;
            }

            treePositionCounter++;

            // The start node can only become a fallback match, never a result after the start, so
            // each new search moves past the current row.
            if (currentNode == startNode)
            {
                passedStartNode = true;
                if (matchingNode == null && NameStartsWith(currentNode, searchPattern))
                {
                    matchingNode = currentNode;
                    if (treePositionMatching == 0) treePositionMatching = treePositionCounter;
                }
            }
            else if (NameStartsWith(currentNode, searchPattern))
            {
                // The first match after the start ends the whole search at once, and its row
                // number is recorded.
                if (passedStartNode)
                {
                    foundPastStartNode = true;
                    treePositionMatching = treePositionCounter;
                    return currentNode;
                }
                if (matchingNode == null)
                {
                    matchingNode = currentNode;
                    if (treePositionMatching == 0) treePositionMatching = treePositionCounter;
                }
            }

            // if node is expanded & has children (and it's not empty) - check and possibly search in all children
            if (currentNode.IsExpanded && currentNode.IsContainer)
            {
                // Only expanded containers are descended, so only rows the user can see are
                // counted.
                foreach (var node in currentNode.Children)
                {
                    var tmpNode = SearchTreeBranchVertically((ObjectBaseViewModel)node, startNode, searchPattern,
                        ref foundPastStartNode, ref passedStartNode, ref treePositionMatching, ref treePositionCounter);
                    if (tmpNode != null)
                    {
                        if (foundPastStartNode)
                        {
                            treePositionMatching = treePositionCounter;
                            return tmpNode;
                        }
                        if (matchingNode == null)
                        {
                            matchingNode = tmpNode;
                            // A row of 0 means no position has been recorded yet, so the earliest
                            // fallback row found is kept.
                            if (treePositionMatching == 0)
                            {
                                treePositionMatching = treePositionCounter;
                            }
                        }
                    }
                }
            }

            return matchingNode;
        }

        /// <summary>
        /// Resets the position and scans the roots in order, returning the selected node from the
        /// first branch that has one.
        /// </summary>
        public ObjectBaseViewModel SearchSelectedItem(ref int treePositionSelected)
        {
            treePositionSelected = 0;
            var treePositionCounter = 0;
            foreach (var item in TopLevelNodes)
            {
                var tmpNode = SearchSelectedItem_Helper((ObjectBaseViewModel)item, ref treePositionSelected, ref treePositionCounter);
                if (tmpNode != null)
                {
                    return tmpNode;
                }
            }
            return null;
        }

        private ObjectBaseViewModel SearchSelectedItem_Helper(ObjectBaseViewModel startNode, ref int treePositionSelected, ref int treePositionCounter)
        {
            ObjectBaseViewModel selectedNode = null;

            if (startNode == null)
            {
                return null;
            }

            // Counts every visited node, including loaded children of collapsed nodes, since the
            // descent checks HasDummyChild rather than IsExpanded.
            treePositionCounter++;

            if (startNode.IsSelected)
            {
                selectedNode = startNode;
                treePositionSelected = treePositionCounter;
            }

            var children = startNode.Children;
            if (children != null && !startNode.HasDummyChild)
            {
                foreach (var node in children)
                {
                    var tmpNode = SearchSelectedItem_Helper((ObjectBaseViewModel)node, ref treePositionSelected,
                        ref treePositionCounter);
                    if (tmpNode != null)
                    {
                        // A selected descendant found later replaces an earlier one, and
                        // treePositionSelected holds the row of the last selected node visited.
                        selectedNode = tmpNode;
                    }
                }
            }

            return selectedNode;
        }
        #endregion // Implemented Members of ISearchableTree Interface
    }
}
