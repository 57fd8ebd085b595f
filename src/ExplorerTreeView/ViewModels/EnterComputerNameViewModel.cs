/*
 * Backs a dialog where the user types a computer name, and offers previously entered names as
 * autocomplete suggestions. The suggestion list is loaded from SerializableDataContainer when the
 * dialog is constructed. It is stored again only when OK adds a name that is not yet in it. The OK
 * command stays disabled while the name is blank. ClickedOK is set before RequestClose is raised,
 * so the caller can read the outcome after the dialog closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using SetACL_Studio.ViewModels;
using SetACL_Studio.Helpers;

namespace SetACL_Studio.ExplorerTreeView.ViewModels
{
    class EnterComputerNameViewModel: ClosableViewModel
    {
        private readonly ObservableCollection<String> _autocompleteCache;
        private String _computerName;
        private bool _clickedOK;

        public EnterComputerNameViewModel()
        {
            // Retrieve autocomplete cache
            bool cacheAlreadyExists;
            // RetrieveData reports whether stored data existed; when it returns false, the out
            // value is replaced below with an empty collection.
            cacheAlreadyExists = SerializableDataContainer.Instance.RetrieveData<ObservableCollection<String>>(SerializationKeys.EnterComputerNameViewModel_autocompleteCache, out _autocompleteCache, true);

            // Create empty autocomplete cache if none exists yet
            if (!cacheAlreadyExists)
                this._autocompleteCache = new ObservableCollection<String>();
        }

        /// <summary>
        /// An ObservableCollection, so names added in DoClose reach bound suggestion lists without
        /// a reload.
        /// </summary>
        public ObservableCollection<String> AutocompleteCache { get { return this._autocompleteCache; } }

        public String ComputerName
        {
            get
            {
                return this._computerName;
            }

            set
            {
                if (this._computerName != value)
                {
                    this._computerName = value;
                    this.OnPropertyChanged("ComputerName");
                }
            }
        }

        public bool ClickedOK
        {
            get
            {
                return this._clickedOK;
            }

            set
            {
                if (this._clickedOK != value)
                {
                    this._clickedOK = value;
                    this.OnPropertyChanged("ClickedOK");
                }
            }
        }

        public ICommand CloseCommand
        {
            get 
            {
                // OK is enabled only while DoCanClose finds a non-blank name.
                return new RelayCommand(
                    param => this.DoClose(),
                    param => this.DoCanClose()
                );
            }
        }

        public ICommand CancelAndCloseCommand
        {
            get 
            {
                return new RelayCommand(
                    param => this.DoCancelAndClose()
                );
            }
        }

        private void DoClose()
        {
            // Null or whitespace-only names are never cached, but the dialog still closes as
            // accepted.
            if (!String.IsNullOrWhiteSpace(this._computerName))
            {
                // Contains uses case-sensitive string equality, so "Server1" and "server1" are
                // both kept. The cache is stored only when an entry was actually added.
                if (!this._autocompleteCache.Contains(this._computerName))
                {
                    this._autocompleteCache.Add(this._computerName);
                    // Save autocomplete cache
                    SerializableDataContainer.Instance.StoreData(SerializationKeys.EnterComputerNameViewModel_autocompleteCache, this._autocompleteCache);
                }
            }
            this.ClickedOK = true;
            this.OnRequestClose();
        }

        private void DoCancelAndClose()
        {
            this.ClickedOK = false;
            this.OnRequestClose();
        }

        private bool DoCanClose()
        {
            // Reads through the property, so it checks the same value that DoClose later uses.
            if (String.IsNullOrWhiteSpace(this.ComputerName))
                return false;
            else
                return true;
        }
    }
}
