/*
 * Printer-specific detailed ACE view model that adds no behavior of its own; it passes every
 * constructor argument unchanged to ACEViewModel.
 */
using System.Windows.Threading;
using SetACL_Studio.ACLEditor.Models;

namespace SetACL_Studio.ACLEditor.ViewModels
{
  public class ACEViewModelPrintersDetailed : ACEViewModel
  {
    #region Constructor
    public ACEViewModelPrintersDetailed(ACLEditorViewModel aclVM, Dispatcher dispatcher, ACE ace, LevelOfDetail levelOfDetail) 
      : base(aclVM, dispatcher, ace, levelOfDetail)
    {
    }
    #endregion
  }
}
