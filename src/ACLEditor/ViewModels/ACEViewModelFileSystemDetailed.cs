/*
 * ACE view model for the detailed file-system display; it adds no members of its own and passes
 * its ACL editor view model, dispatcher, ACE and level of detail unchanged to the ACEViewModel
 * base constructor.
 */
using System.Windows;
using System.Windows.Threading;

using SetACL_Studio.ACLEditor.Models;
using SetACL_Studio.Helpers;
using SetACL_Studio.Resources;
using SetACL_Studio.WinAPI;

namespace SetACL_Studio.ACLEditor.ViewModels
{
    public class ACEViewModelFileSystemDetailed : ACEViewModel
    {
        #region Construction --------------------
        public ACEViewModelFileSystemDetailed(ACLEditorViewModel aclVM, Dispatcher dispatcher, ACE ace, LevelOfDetail levelOfDetail)
            : base(aclVM, dispatcher, ace, levelOfDetail)
        {
        }
        #endregion Construction
    }
}
