/*
 * A file-system ACE view model that adds no members; its constructor passes all four arguments
 * unchanged to ACEViewModel.
 */
using System.Windows.Threading;
using SetACL_Studio.ACLEditor.Models;
using SetACL_Studio.Helpers;
using SetACL_Studio.Resources;

namespace SetACL_Studio.ACLEditor.ViewModels
{
    public class ACEViewModelFileSystem : ACEViewModel
    {
        public ACEViewModelFileSystem(ACLEditorViewModel aclVM, Dispatcher dispatcher, ACE ace, LevelOfDetail levelOfDetail)
            : base(aclVM, dispatcher, ace, levelOfDetail)
        {
        }
    }
}
