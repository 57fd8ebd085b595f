using System.Windows.Threading;
using SetACL_Studio.ACLEditor.Models;
using SetACL_Studio.Resources;

namespace SetACL_Studio.ACLEditor.ViewModels
{
    /// <summary>
    /// This class represents an ACE: a single user or group
    /// and the permissions these have.
    /// </summary>
    public class ACEViewModelWMIDetailed : ACEViewModel
    {
        // constructor
        public ACEViewModelWMIDetailed(ACLEditorViewModel aclVM, Dispatcher dispatcher, ACE ace, LevelOfDetail levelOfDetail)
            : base(aclVM, dispatcher, ace, levelOfDetail)
        {

        }
    }
}
