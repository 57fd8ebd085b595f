using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using MessageIds = SetACL_Studio.Resources.Constants.MessageIds;
using SetACL_Studio.Models;
using SetACL_Studio.Helpers;

namespace SetACL_Studio.ADObjectPicker
{
    public class ObjectPickerHelper
    {
        //---------------------------------------------------------------------
        // select users or groups (not computers as there is no SID for computer accounts)
        public static bool UserOrGroupPicker(out string trustee, out string trusteeSID)
        {
            // Both out values are empty on every false return, including cancel and picker errors.
            trustee = "";
            trusteeSID = "";

            try
            {
                using (DirectoryObjectPickerDialog dialog = new DirectoryObjectPickerDialog())
                {
                    dialog.AllowedObjectTypes = ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.BuiltInGroups | ObjectTypes.WellKnownPrincipals;
                    dialog.AttributesToFetch.Add("sAMAccountName");
                    dialog.AttributesToFetch.Add("objectSID");

                    // A machine that is not domain-joined would have no joined domain to start
                    // from, so it opens on the local workgroup instead.
                    if (!App.IsComputerDomainJoined) // #151: we cannot not match empty domain, so instead of Locations.DefaultForStartLocation we match no domain (i.e. workgroup)
                    {
                        dialog.DefaultLocations = Locations.Workgroup;
                    }
                    else
                    {
                        dialog.DefaultLocations = Locations.JoinedDomain;
                    }
                   
                    if (dialog.ShowDialog() != DialogResult.OK)
                    {
                        return false;
                    }

                    DirectoryObject selectedObject = dialog.SelectedObject;
                    if (selectedObject == null)
                    {
                        return false;
                    }

                    // FetchedAttributes follows the order of the AttributesToFetch.Add calls, so
                    // index 0 is sAMAccountName and index 1 is objectSID; reordering those calls
                    // breaks both casts.
                    string sam = (string)selectedObject.FetchedAttributes[0];  // no SAM for self, OWNER RIGHTS and CREATOR OWNER; bug 174
                    if (string.IsNullOrEmpty(sam))
                    {
                        sam = selectedObject.Name; // no SAM for self or local computers (COMPUTER), OWNER RIGHTS and CREATOR OWNER; for local computers bug 184
                    }
                    trustee = sam;
                    // The SID comes back as raw bytes and is turned into its string form here; a
                    // null SID reaches SIDtoString unchecked.
                    trusteeSID = TrusteeHelper.SIDtoString((byte[])selectedObject.FetchedAttributes[1]);
                    return true;
                }
            }
            catch (COMException ex)
            { 
                // Only COM errors are caught and logged with their HRESULT; any other exception
                // reaches the caller.
                App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.InternalError_1var, "Object picker error '" + ex.Message + "', hresult '" + ex.ErrorCode + "'"));

                return false;
            }
        }
    }
}
