/*
 * Builds an in-memory model of one access control entry from the '+'-separated text that the
 * SetACL COM library uses, and turns it back into that text. The constructor reads the inheritance
 * flags, the entry type and the raw permissions, fills a per-object-type table of known rights,
 * and marks the rights named in the input. It then calls
 * DeriveDisplayPermissionsFromActivePermissions, which turns the marked rights into localized
 * display text, a coarse PermissionPercentage and the SpecificPermissionsPresent flag. Parsing
 * problems such as unknown flags, types or rights are sent as error log messages through
 * App.Messenger instead of being thrown. The only exceptions are an object type outside the six
 * handled ones and entry types or access modes the static converters do not know.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SetACL_Studio.Resources;
using SetACL_Studio.Helpers;
using SetACL_Studio.ExplorerTreeView.Models;
using SetACL_Studio.Models;
using MessageIds = SetACL_Studio.Resources.Constants.MessageIds;
using SetACLCOMLibrary;

namespace SetACL_Studio.ACLEditor.Models
{
    /// <summary>
    /// Holds one entry's trustee, type, inheritance state and propagation flags, plus three views
    /// of its rights: the raw tokens as given, a table of booleans keyed by right name, and the
    /// localized display list. The two derived views stay in step only when
    /// DeriveDisplayPermissionsFromActivePermissions is run after the table changes.
    /// </summary>
    public class ACE
    {
        /// <summary>
        /// Tokens from the permissions string split on '+', in input order. Only the constructor
        /// assigns this list, so RawPermissions always reflects construction input, never later
        /// edits to ActivePermissions.
        /// </summary>
        private List<string> _rawPermissions;
        /// <summary>
        /// Right name to enabled flag. The constructor seeds it with every right known for the
        /// object type, all false, then sets the ones found in the raw tokens to true. Keys are
        /// case-sensitive, unlike flags and the entry type.
        /// </summary>
        private ObservableDictionary<string, bool> _activePermissions;
        /// <summary>
        /// Localized names in the fixed order DeriveDisplayPermissionsFromActivePermissions checks
        /// them, not in input order. It is cleared and refilled on each call.
        /// </summary>
        private List<string> _displayPermissions;

        /// <summary>
        /// Copies an entry by running the main constructor on text rebuilt from the source. The
        /// rights come from the source's RawPermissions string, so changes made only to its
        /// ActivePermissions table are not carried over. The flags come from its propagation and
        /// inheritance values, so for example ContainerInherit with ObjectInherit and no
        /// inheritance gives "container_inherit+object_inherit+".
        /// </summary>
        public ACE(ACE ace)
            : this(ace.ObjectType, ace.Trustee, ace.RawPermissions, ACETypeToString(ace.ACEType), PropagationInheritanceToInheritanceFlags(ace.PropagationFlags, ace.Inheritance))
        {
        }

        /// <summary>
        /// inheritanceFlags and permissions are '+'-joined token lists and aceType is a single
        /// word. Flags and type are matched case-insensitively. Inheritance flags are processed
        /// before the type, because an "audit" type relies on an audit_success or audit_fail token
        /// among the flags.
        /// </summary>
        public ACE(ObjectTypes objectType, Trustee trustee, string permissions, string aceType, string inheritanceFlags)
        {
            this.ObjectType = objectType;

            this.Trustee = trustee;

            #region InheritanceFlags

            // Splitting can produce empty tokens, as when PropagationInheritanceToInheritanceFlags
            // appends "+" and an empty inheritance string, e.g. "container_inherit+". An empty
            // input string yields a single empty token.
            foreach (var flag in inheritanceFlags.Split('+'))
            {
                switch (flag.ToLower())
                {
                    // Empty tokens come from leading, trailing or doubled '+' separators and are
                    // skipped silently.
                    case "":
                        break;
                    // Inheritance is overwritten, not combined, so if both pseudo_inherited and
                    // inherited appear, the later token wins.
                    case "pseudo_inherited":
                        this.Inheritance = InheritedStates.PseudoInherited;
                        break;
                    case "inherited":
                        this.Inheritance = InheritedStates.Inherited;
                        break;
                    // Propagation tokens are ORed together, so their order and any repeats make no
                    // difference.
                    case "container_inherit":
                        this.PropagationFlags |= Propagation.ContainerInherit;
                        break;
                    case "object_inherit":
                        this.PropagationFlags |= Propagation.ObjectInherit;
                        break;
                    case "inherit_only":
                        this.PropagationFlags |= Propagation.InheritOnly;
                        break;
                    // Both no_propagate_inherit and no_inheritance set the same NoPropagation bit.
                    // Only no_inheritance is written back by PropagationToString, so a round trip
                    // turns no_propagate_inherit into no_inheritance.
                    case "no_propagate_inherit":
                        this.PropagationFlags |= Propagation.NoPropagation;
                        break;
                    case "no_inheritance":
                        this.PropagationFlags |= Propagation.NoPropagation;
                        break;
                    // Audit tokens may arrive among the flags. They set ACEType here, and the type
                    // switch below can still overwrite it unless the type is "audit".
                    case "audit_success":
                        this.ACEType = ACETypes.AuditSuccess;
                        break;
                    case "audit_fail":
                        this.ACEType = ACETypes.AuditFailure;
                        break;
                    // An unrecognised token is logged and ignored, and construction carries on
                    // with the other tokens.
                    default:
                        App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.InternalError_1var, new string[] { "Unknown inheritance flag '" + flag + "'" }));
                        break;
                }
            }

            #endregion

            #region ACE type

            // Runs after the flag loop, so "allow", "deny" or an explicit audit type replaces any
            // audit token from the flags.
            switch (aceType.ToLower())
            {
                // Generic "audit" leaves ACEType as the flag loop set it. If neither audit token
                // was present, ACEType keeps the default value of its enum.
                case "audit":
                    break;
                case "allow":
                    this.ACEType = ACETypes.Allow;
                    break;
                case "deny":
                    this.ACEType = ACETypes.Deny;
                    break;
                case "audit_success":
                    this.ACEType = ACETypes.AuditSuccess;
                    break;
                case "audit_fail":
                    this.ACEType = ACETypes.AuditFailure;
                    break;
                // An unknown entry type is only logged, and ACEType keeps whatever the flag loop
                // assigned.
                default:
                    App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.InternalError_1var, new string[] { "Unknown ACE type '" + aceType + "'" }));
                    break;
            }

            #endregion

            // Starting value. DeriveDisplayPermissionsFromActivePermissions resets it and
            // recomputes it at the end of construction.
            this.PermissionPercentage = PermissionPercentages.Zero;

            // A tokenless permissions string "" gives a one-element list holding "", which later
            // becomes an empty-key entry that the display and string methods filter out.
            _rawPermissions = permissions.Split('+').ToList();
            _displayPermissions = new List<string>();

            // Each branch below seeds the rights known for one object type so that the UI table
            // lists them all, even unchecked ones. Keys are lower-case group names or upper-case
            // specific right names.
            _activePermissions = new ObservableDictionary<string, bool>();

            if (ObjectType == ObjectTypes.Filesystem)
            {
                _activePermissions["full"] = false;
                _activePermissions["change"] = false;
                _activePermissions["write"] = false;
                _activePermissions["read"] = false;
                _activePermissions["read_execute"] = false;
                _activePermissions["FILE_LIST_DIRECTORY"] = false;
                _activePermissions["FILE_ADD_FILE"] = false;
                _activePermissions["FILE_ADD_SUBDIRECTORY"] = false;
                _activePermissions["FILE_READ_EA"] = false;
                _activePermissions["FILE_WRITE_EA"] = false;
                _activePermissions["FILE_TRAVERSE"] = false;
                _activePermissions["FILE_DELETE_CHILD"] = false;
                _activePermissions["FILE_READ_ATTRIBUTES"] = false;
                _activePermissions["FILE_WRITE_ATTRIBUTES"] = false;
            }
            else if (ObjectType == ObjectTypes.Printers)
            {
                _activePermissions["manage_printer"] = false;
                _activePermissions["manage_documents"] = false;
                _activePermissions["print"] = false;
                _activePermissions["PRINTER_ACCESS_ADMINISTER"] = false;
                _activePermissions["PRINTER_ACCESS_USE"] = false;
                _activePermissions["JOB_ACCESS_ADMINISTER"] = false;
                _activePermissions["JOB_ACCESS_READ"] = false;
            }
            else if (ObjectType == ObjectTypes.Registry)
            {
                _activePermissions["full"] = false;
                _activePermissions["read"] = false;
                _activePermissions["KEY_CREATE_LINK"] = false;
                _activePermissions["KEY_CREATE_SUB_KEY"] = false;
                _activePermissions["KEY_ENUMERATE_SUB_KEYS"] = false;
                _activePermissions["KEY_EXECUTE"] = false;
                _activePermissions["KEY_NOTIFY"] = false;
                _activePermissions["KEY_QUERY_VALUE"] = false;
                _activePermissions["KEY_READ"] = false;
                _activePermissions["KEY_SET_VALUE"] = false;
                _activePermissions["KEY_WRITE"] = false;
            }
            else if (ObjectType == ObjectTypes.Services)
            {
                _activePermissions["full"] = false;
                _activePermissions["start_stop"] = false;
                _activePermissions["read"] = false;
                _activePermissions["SERVICE_CHANGE_CONFIG"] = false;
                _activePermissions["SERVICE_ENUMERATE_DEPENDENTS"] = false;
                _activePermissions["SERVICE_INTERROGATE"] = false;
                _activePermissions["SERVICE_PAUSE_CONTINUE"] = false;
                _activePermissions["SERVICE_QUERY_CONFIG"] = false;
                _activePermissions["SERVICE_QUERY_STATUS"] = false;
                _activePermissions["SERVICE_START"] = false;
                _activePermissions["SERVICE_STOP"] = false;
                _activePermissions["SERVICE_USER_DEFINED_CONTROL"] = false;
            }
            else if (ObjectType == ObjectTypes.Shares)
            {
                _activePermissions["full"] = false;
                _activePermissions["change"] = false;
                _activePermissions["read"] = false;
                _activePermissions["SHARE_READ"] = false;
                _activePermissions["SHARE_CHANGE"] = false;
                _activePermissions["SHARE_WRITE"] = false;
            }
            else if (ObjectType == ObjectTypes.WMI)
            {
                _activePermissions["full"] = false;
                _activePermissions["execute"] = false;
                _activePermissions["remote_access"] = false;
                _activePermissions["enable_account"] = false;
                _activePermissions["WBEM_ENABLE"] = false;
                _activePermissions["WBEM_METHOD_EXECUTE"] = false;
                _activePermissions["WBEM_FULL_WRITE_REP"] = false;
                _activePermissions["WBEM_PARTIAL_WRITE_REP"] = false;
                _activePermissions["WBEM_WRITE_PROVIDER"] = false;
                _activePermissions["WBEM_REMOTE_ACCESS"] = false;
                _activePermissions["WBEM_RIGHT_SUBSCRIBE"] = false;
                _activePermissions["WBEM_RIGHT_PUBLISH"] = false;
            }
            else
            {
                // Only the six object types above are supported. For any other type construction
                // fails at this point, after the fields above have already been set.
                throw new ArgumentOutOfRangeException("ObjectType: " + ObjectType.ToString());
            }

            // These standard rights are seeded for every object type, after the type-specific
            // ones.
            _activePermissions["READ_CONTROL"] = false;
            _activePermissions["WRITE_OWNER"] = false;
            _activePermissions["WRITE_DAC"] = false;
            _activePermissions["DELETE"] = false;
            _activePermissions["SYNCHRONIZE"] = false;
            _activePermissions["ACCESS_SYSTEM_SECURITY"] = false;

            // Each raw token sets its key to true, except for the generic rights remapped below. A
            // token that matches no seeded key goes in as a new key, and the derive step reports
            // it as unknown.
            foreach (string rawPermission in _rawPermissions)
            {
                if (ObjectType == ObjectTypes.Printers)
                {
                    // For printers, GENERIC_ALL counts as manage_documents only when the entry is
                    // both InheritOnly and ObjectInherit. In every other case it falls through and
                    // is stored under the name GENERIC_ALL, which the derive step has no branch
                    // for.
                    if (rawPermission == "GENERIC_ALL")
                    {
                        if ((this.PropagationFlags.Has(Propagation.InheritOnly)) && (this.PropagationFlags.Has(Propagation.ObjectInherit)))
                        {
                            _activePermissions["manage_documents"] = true;
                            continue;
                        }
                    }
                    else if (rawPermission == "GENERIC_EXECUTE")
                    {
                        // For printers, GENERIC_EXECUTE is always shown as the print group.
                        _activePermissions["print"] = true;
                        continue;
                    }
                }
                else if (ObjectType == ObjectTypes.Services)
                {
                    // For services, GENERIC_ALL is always shown as the full group.
                    if (rawPermission == "GENERIC_ALL")
                    {
                        _activePermissions["full"] = true;
                        continue;
                    }
                }

                // Case-sensitive: "FULL" would not match the seeded "full" key.
                _activePermissions[rawPermission] = true;
            }

            // Fills the display list, PermissionPercentage and SpecificPermissionsPresent from the
            // table just built.
            DeriveDisplayPermissionsFromActivePermissions();
        }

        #region Properties

        public Trustee Trustee { get; set; }

        /// <summary>
        /// Rejoins the construction-time tokens with '+', e.g. ["read", "WRITE_DAC"] gives
        /// "read+WRITE_DAC". Empty tokens are kept, so "" comes back as "".
        /// </summary>
        public string RawPermissions { get { return string.Join("+", _rawPermissions.ToArray()); } }

        /// <summary>
        /// Returns the live table, not a copy. Changes made through it show up in
        /// DisplayPermissions and PermissionPercentage only after
        /// DeriveDisplayPermissionsFromActivePermissions runs again.
        /// </summary>
        public ObservableDictionary<string, bool> ActivePermissions { get { return _activePermissions; } }

        /// <summary>
        /// Joins the localized names with ", " in the order the derive step produced them.
        /// </summary>
        public string DisplayPermissions { get { return string.Join(", ", _displayPermissions.ToArray()); } }

        #region Permission percentage

        /// <summary>
        /// Recomputes the display list, PermissionPercentage and SpecificPermissionsPresent from
        /// the current true entries in the table. Public so it can be run again after
        /// ActivePermissions is edited. Each recognised right is removed from a local working list
        /// once handled, and whatever is left at the end is logged as unknown. For a filesystem
        /// entry with change and READ_CONTROL set, the display becomes the Change and ReadControl
        /// strings, the percentage is SeventyFive, and SpecificPermissionsPresent is true.
        /// </summary>
        public void DeriveDisplayPermissionsFromActivePermissions()
        {
            // Reset first, because it is only ever set to true below, never back to false.
            this.SpecificPermissionsPresent = false;

            // Cleared so that repeated calls do not pile up entries.
            _displayPermissions.Clear();

            // shortcut
            List<string> activePermissions = _activePermissions.Where(entry => entry.Value && !String.IsNullOrEmpty(entry.Key)).Select(entry => entry.Key).ToList();

            // Reset so that the maximum below is taken over this call's rights alone.
            this.PermissionPercentageReset();

            if (ObjectType == ObjectTypes.Filesystem)
            {
                // Group rights add a percentage. Specific rights set SpecificPermissionsPresent
                // instead. The checks run from broadest to narrowest, which fixes the display
                // order.
                if (activePermissions.Contains("full"))
                {
                    _displayPermissions.Add(Strings.Permissions_General_Full);
                    this.PermissionPercentageAdd(PermissionPercentages.Hundred);
                    activePermissions.Remove("full");
                }

                if (activePermissions.Contains("change"))
                {
                    _displayPermissions.Add(Strings.Permissions_General_Change);
                    this.PermissionPercentageAdd(PermissionPercentages.SeventyFive);
                    activePermissions.Remove("change");
                }

                if (activePermissions.Contains("write"))
                {
                    _displayPermissions.Add(Strings.Permissions_FileSystem_Write);
                    this.PermissionPercentageAdd(PermissionPercentages.Fifty);
                    activePermissions.Remove("write");
                }

                // read_execute and read both map to TwentyFive. Because PermissionPercentageAdd
                // keeps the maximum, having both does not raise the level.
                if (activePermissions.Contains("read_execute"))
                {
                    _displayPermissions.Add(Strings.Permissions_FileSystem_ReadEx);
                    this.PermissionPercentageAdd(PermissionPercentages.TwentyFive);
                    activePermissions.Remove("read_execute");
                }
                    // Checked independently, so read_execute and read both appear when both are
                    // set.
                    if (activePermissions.Contains("read"))
                    {
                        _displayPermissions.Add(Strings.Permissions_General_Read);
                        this.PermissionPercentageAdd(PermissionPercentages.TwentyFive);
                        activePermissions.Remove("read");
                    }

                // Specific filesystem rights raise no percentage, so an entry with only these
                // stays at Zero.
                if (activePermissions.Contains("FILE_LIST_DIRECTORY"))
                {
                    _displayPermissions.Add(Strings.Permissions_FileSystem_ListFolder);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("FILE_LIST_DIRECTORY");
                }
                if (activePermissions.Contains("FILE_ADD_FILE"))
                {
                    _displayPermissions.Add(Strings.Permissions_FileSystem_AddFile);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("FILE_ADD_FILE");
                }
                if (activePermissions.Contains("FILE_ADD_SUBDIRECTORY"))
                {
                    _displayPermissions.Add(Strings.Permissions_FileSystem_AddSubDir);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("FILE_ADD_SUBDIRECTORY");
                }
                if (activePermissions.Contains("FILE_READ_EA"))
                {
                    _displayPermissions.Add(Strings.Permissions_FileSystem_ReadEA);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("FILE_READ_EA");
                }
                if (activePermissions.Contains("FILE_WRITE_EA"))
                {
                    _displayPermissions.Add(Strings.Permissions_FileSystem_WriteEA);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("FILE_WRITE_EA");
                }
                if (activePermissions.Contains("FILE_TRAVERSE"))
                {
                    _displayPermissions.Add(Strings.Permissions_FileSystem_Traverse);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("FILE_TRAVERSE");
                }
                if (activePermissions.Contains("FILE_DELETE_CHILD"))
                {
                    _displayPermissions.Add(Strings.Permissions_FileSystem_DeleteChild);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("FILE_DELETE_CHILD");
                }
                if (activePermissions.Contains("FILE_READ_ATTRIBUTES"))
                {
                    _displayPermissions.Add(Strings.Permissions_FileSystem_ReadAttr);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("FILE_READ_ATTRIBUTES");
                }
                if (activePermissions.Contains("FILE_WRITE_ATTRIBUTES"))
                {
                    _displayPermissions.Add(Strings.Permissions_FileSystem_WriteAttr);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("FILE_WRITE_ATTRIBUTES");
                }
            }

            else if (ObjectType == ObjectTypes.Printers)
            {
                // For printers, manage_printer implies print. It also writes print as true into
                // the real table, so calling this method changes ActivePermissions. Removing print
                // from the working list stops it being shown twice and keeps its TwentyFive from
                // being added, which would not change the maximum of SeventyFive anyway.
                if (activePermissions.Contains("manage_printer"))
                {
                    _displayPermissions.Add(Strings.Permissions_Printers_ManPrinter);
                    this.PermissionPercentageAdd(PermissionPercentages.SeventyFive);
                    activePermissions.Remove("manage_printer");
                    // This write reaches the shared table, not the local copy, so the checkbox for
                    // print becomes checked too.
                    _activePermissions["print"] = true;
                    _displayPermissions.Add(Strings.Permissions_Printers_Print);
                    activePermissions.Remove("print");
                }

                // manage_documents is also what a printer GENERIC_ALL maps to for inherit-only,
                // object-inherit entries in the constructor.
                if (activePermissions.Contains("manage_documents"))
                {
                    _displayPermissions.Add(Strings.Permissions_Printers_ManDocs);
                    this.PermissionPercentageAdd(PermissionPercentages.Fifty);
                    activePermissions.Remove("manage_documents");
                }

                // Reached with print still present only when manage_printer was not set, because
                // that branch already removed it.
                if (activePermissions.Contains("print"))
                {
                    _displayPermissions.Add(Strings.Permissions_Printers_Print);
                    this.PermissionPercentageAdd(PermissionPercentages.TwentyFive);
                    activePermissions.Remove("print");
                }

                if (activePermissions.Contains("PRINTER_ACCESS_ADMINISTER"))
                {
                    _displayPermissions.Add(Strings.Permissions_Printers_PrinterAccessAdminister);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("PRINTER_ACCESS_ADMINISTER");
                }
                if (activePermissions.Contains("PRINTER_ACCESS_USE"))
                {
                    _displayPermissions.Add(Strings.Permissions_Printers_PrinterAccessUse);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("PRINTER_ACCESS_USE");
                }
                if (activePermissions.Contains("JOB_ACCESS_ADMINISTER"))
                {
                    _displayPermissions.Add(Strings.Permissions_Printers_JobAccessAdminister);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("JOB_ACCESS_ADMINISTER");
                }
                if (activePermissions.Contains("JOB_ACCESS_READ"))
                {
                    _displayPermissions.Add(Strings.Permissions_Printers_JobAccessRead);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("JOB_ACCESS_READ");
                }
            }

            else if (ObjectType == ObjectTypes.Registry)
            {
                // The registry has no change group, so only full and read affect the percentage.
                if (activePermissions.Contains("full"))
                {
                    _displayPermissions.Add(Strings.Permissions_General_Full);
                    this.PermissionPercentageAdd(PermissionPercentages.Hundred);
                    activePermissions.Remove("full");
                }

                if (activePermissions.Contains("read"))
                {
                    _displayPermissions.Add(Strings.Permissions_General_Read);
                    this.PermissionPercentageAdd(PermissionPercentages.TwentyFive);
                    activePermissions.Remove("read");
                }

                if (activePermissions.Contains("KEY_CREATE_LINK"))
                {
                    _displayPermissions.Add(Strings.Permissions_Registry_CreateLink);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("KEY_CREATE_LINK");
                }
                if (activePermissions.Contains("KEY_CREATE_SUB_KEY"))
                {
                    _displayPermissions.Add(Strings.Permissions_Registry_CreateSubkey);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("KEY_CREATE_SUB_KEY");
                }
                if (activePermissions.Contains("KEY_ENUMERATE_SUB_KEYS"))
                {
                    _displayPermissions.Add(Strings.Permissions_Registry_EnumSubkeys);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("KEY_ENUMERATE_SUB_KEYS");
                }
                // KEY_EXECUTE, KEY_READ and KEY_WRITE are removed with no display text and without
                // setting SpecificPermissionsPresent, so they are neither shown nor logged as
                // unknown.
                if (activePermissions.Contains("KEY_EXECUTE"))
                {
                    activePermissions.Remove("KEY_EXECUTE");
                }
                if (activePermissions.Contains("KEY_NOTIFY"))
                {
                    _displayPermissions.Add(Strings.Permissions_Registry_Notify);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("KEY_NOTIFY");
                }
                if (activePermissions.Contains("KEY_QUERY_VALUE"))
                {
                    _displayPermissions.Add(Strings.Permissions_Registry_QueryValue);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("KEY_QUERY_VALUE");
                }
                if (activePermissions.Contains("KEY_READ"))
                {
                    activePermissions.Remove("KEY_READ");
                }
                if (activePermissions.Contains("KEY_SET_VALUE"))
                {
                    _displayPermissions.Add(Strings.Permissions_Registry_SetValue);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("KEY_SET_VALUE");
                }
                if (activePermissions.Contains("KEY_WRITE"))
                {
                    activePermissions.Remove("KEY_WRITE");
                }
            }

            else if (ObjectType == ObjectTypes.Services)
            {
                // For services, GENERIC_ALL was mapped to full in the constructor, so it arrives
                // here as full.
                if (activePermissions.Contains("full"))
                {
                    _displayPermissions.Add(Strings.Permissions_General_Full);
                    this.PermissionPercentageAdd(PermissionPercentages.Hundred);
                    activePermissions.Remove("full");
                }

                if (activePermissions.Contains("start_stop"))
                {
                    _displayPermissions.Add(Strings.Permissions_Services_StartStop);
                    this.PermissionPercentageAdd(PermissionPercentages.Fifty);
                    activePermissions.Remove("start_stop");
                }
                if (activePermissions.Contains("read"))
                {
                    _displayPermissions.Add(Strings.Permissions_General_Read);
                    this.PermissionPercentageAdd(PermissionPercentages.TwentyFive);
                    activePermissions.Remove("read");
                }

                if (activePermissions.Contains("SERVICE_CHANGE_CONFIG"))
                {
                    _displayPermissions.Add(Strings.Permissions_Services_ChangeConfig);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("SERVICE_CHANGE_CONFIG");
                }
                if (activePermissions.Contains("SERVICE_ENUMERATE_DEPENDENTS"))
                {
                    _displayPermissions.Add(Strings.Permissions_Services_EnumerateDependents);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("SERVICE_ENUMERATE_DEPENDENTS");
                }
                if (activePermissions.Contains("SERVICE_INTERROGATE"))
                {
                    _displayPermissions.Add(Strings.Permissions_Services_Interrogate);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("SERVICE_INTERROGATE");
                }
                if (activePermissions.Contains("SERVICE_PAUSE_CONTINUE"))
                {
                    _displayPermissions.Add(Strings.Permissions_Services_PauseContinue);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("SERVICE_PAUSE_CONTINUE");
                }
                if (activePermissions.Contains("SERVICE_QUERY_CONFIG"))
                {
                    _displayPermissions.Add(Strings.Permissions_Services_QueryConfig);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("SERVICE_QUERY_CONFIG");
                }
                if (activePermissions.Contains("SERVICE_QUERY_STATUS"))
                {
                    _displayPermissions.Add(Strings.Permissions_Services_QueryStatus);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("SERVICE_QUERY_STATUS");
                }
                if (activePermissions.Contains("SERVICE_START"))
                {
                    _displayPermissions.Add(Strings.Permissions_Services_Start);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("SERVICE_START");
                }
                if (activePermissions.Contains("SERVICE_STOP"))
                {
                    _displayPermissions.Add(Strings.Permissions_Services_Stop);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("SERVICE_STOP");
                }
                if (activePermissions.Contains("SERVICE_USER_DEFINED_CONTROL"))
                {
                    _displayPermissions.Add(Strings.Permissions_Services_UserDefined);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("SERVICE_USER_DEFINED_CONTROL");
                }
            }

            else if (ObjectType == ObjectTypes.Shares)
            {
                // The share group rights use the same Hundred, SeventyFive and TwentyFive levels
                // as filesystem full, change and read.
                if (activePermissions.Contains("full"))
                {
                    _displayPermissions.Add(Strings.Permissions_General_Full);
                    this.PermissionPercentageAdd(PermissionPercentages.Hundred);
                    activePermissions.Remove("full");
                }

                if (activePermissions.Contains("change"))
                {
                    _displayPermissions.Add(Strings.Permissions_General_Change);
                    this.PermissionPercentageAdd(PermissionPercentages.SeventyFive);
                    activePermissions.Remove("change");
                }

                if (activePermissions.Contains("read"))
                {
                    _displayPermissions.Add(Strings.Permissions_General_Read);
                    this.PermissionPercentageAdd(PermissionPercentages.TwentyFive);
                    activePermissions.Remove("read");
                }

                if (activePermissions.Contains("SHARE_READ"))
                {
                    _displayPermissions.Add(Strings.Permissions_Shares_Read);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("SHARE_READ");
                }
                if (activePermissions.Contains("SHARE_CHANGE"))
                {
                    _displayPermissions.Add(Strings.Permissions_Shares_Change);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("SHARE_CHANGE");
                }
                if (activePermissions.Contains("SHARE_WRITE"))
                {
                    _displayPermissions.Add(Strings.Permissions_Shares_Write);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("SHARE_WRITE");
                }

            }

            else if (ObjectType == ObjectTypes.WMI)
            {
                // The four WMI groups map to Hundred, SeventyFive, Fifty and TwentyFive in the
                // order checked.
                if (activePermissions.Contains("full"))
                {
                    _displayPermissions.Add(Strings.Permissions_General_Full);
                    this.PermissionPercentageAdd(PermissionPercentages.Hundred);
                    activePermissions.Remove("full");
                }

                if (activePermissions.Contains("execute"))
                {
                    _displayPermissions.Add(Strings.Permissions_WMI_Execute);
                    this.PermissionPercentageAdd(PermissionPercentages.SeventyFive);
                    activePermissions.Remove("execute");
                }

                if (activePermissions.Contains("remote_access"))
                {
                    _displayPermissions.Add(Strings.Permissions_WMI_RemoteAccessAndEnable);
                    this.PermissionPercentageAdd(PermissionPercentages.Fifty);
                    activePermissions.Remove("remote_access");
                }

                // enable_account and the specific WBEM_ENABLE use the same display string. Only
                // WBEM_ENABLE sets SpecificPermissionsPresent.
                if (activePermissions.Contains("enable_account"))
                {
                    _displayPermissions.Add(Strings.Permissions_WMI_Enable);
                    this.PermissionPercentageAdd(PermissionPercentages.TwentyFive);
                    activePermissions.Remove("enable_account");
                }


                // Specific WMI rights only set SpecificPermissionsPresent and leave the percentage
                // as the groups above set it.
                if (activePermissions.Contains("WBEM_ENABLE"))
                {
                    _displayPermissions.Add(Strings.Permissions_WMI_Enable);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("WBEM_ENABLE");
                }
                if (activePermissions.Contains("WBEM_METHOD_EXECUTE"))
                {
                    _displayPermissions.Add(Strings.Permissions_WMI_MethodExecute);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("WBEM_METHOD_EXECUTE");
                }
                if (activePermissions.Contains("WBEM_FULL_WRITE_REP"))
                {
                    _displayPermissions.Add(Strings.Permissions_WMI_FullWriteRep);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("WBEM_FULL_WRITE_REP");
                }
                if (activePermissions.Contains("WBEM_PARTIAL_WRITE_REP"))
                {
                    _displayPermissions.Add(Strings.Permissions_WMI_PartialWriteRep);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("WBEM_PARTIAL_WRITE_REP");
                }
                if (activePermissions.Contains("WBEM_WRITE_PROVIDER"))
                {
                    _displayPermissions.Add(Strings.Permissions_WMI_WriteProvider);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("WBEM_WRITE_PROVIDER");
                }
                if (activePermissions.Contains("WBEM_REMOTE_ACCESS"))
                {
                    _displayPermissions.Add(Strings.Permissions_WMI_RemoteAccess);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("WBEM_REMOTE_ACCESS");
                }
                if (activePermissions.Contains("WBEM_RIGHT_SUBSCRIBE"))
                {
                    _displayPermissions.Add(Strings.Permissions_WMI_RightSubscribe);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("WBEM_RIGHT_SUBSCRIBE");
                }
                if (activePermissions.Contains("WBEM_RIGHT_PUBLISH"))
                {
                    _displayPermissions.Add(Strings.Permissions_WMI_RightPublish);
                    this.SpecificPermissionsPresent = true;
                    activePermissions.Remove("WBEM_RIGHT_PUBLISH");
                }
            }

            // The standard rights seeded for every object type are handled after the type-specific
            // branch, so they always come last in the display.
            if (activePermissions.Contains("READ_CONTROL"))
            {
                _displayPermissions.Add(Strings.Permissions_General_ReadControl);
                this.SpecificPermissionsPresent = true;
                activePermissions.Remove("READ_CONTROL");
            }
            if (activePermissions.Contains("WRITE_OWNER"))
            {
                _displayPermissions.Add(Strings.Permissions_General_WriteOwner);
                this.SpecificPermissionsPresent = true;
                activePermissions.Remove("WRITE_OWNER");
            }
            if (activePermissions.Contains("WRITE_DAC"))
            {
                _displayPermissions.Add(Strings.Permissions_General_WriteDAC);
                this.SpecificPermissionsPresent = true;
                activePermissions.Remove("WRITE_DAC");
            }
            if (activePermissions.Contains("DELETE"))
            {
                _displayPermissions.Add(Strings.Permissions_General_Delete);
                this.SpecificPermissionsPresent = true;
                activePermissions.Remove("DELETE");
            }
            if (activePermissions.Contains("SYNCHRONIZE"))
            {
                _displayPermissions.Add(Strings.Permissions_General_Synchronize);
                this.SpecificPermissionsPresent = true;
                activePermissions.Remove("SYNCHRONIZE");
            }
            if (activePermissions.Contains("ACCESS_SYSTEM_SECURITY"))
            {
                _displayPermissions.Add(Strings.Permissions_General_AccessSystemSecurity);
                this.SpecificPermissionsPresent = true;
                activePermissions.Remove("ACCESS_SYSTEM_SECURITY");
            }

            // Anything still here was true in the table but matched no branch, for example an
            // unseeded token stored by the constructor. Each one is logged, and the method does
            // not throw. The empty key from an empty permissions string was already filtered out
            // when the working list was built.
            foreach (string entry in activePermissions)
            {
                if (!String.IsNullOrEmpty(entry))
                {
                    App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.InternalError_1var, new string[] { "Unknown raw permission '" + entry + "'" }));
                }
            }
        }

        #endregion

        /// <summary>
        /// Coarse level of the strongest group right present, set only through the two private
        /// helpers below, with Zero when there are only specific rights or none.
        /// </summary>
        public PermissionPercentages PermissionPercentage { get; private set; }

        private void PermissionPercentageReset()
        {
            PermissionPercentage = PermissionPercentages.Zero;
        }

        /// <summary>
        /// Keeps the larger of the current and the new value using the enum's ordering, so adding
        /// in any order gives the maximum. For example, after SeventyFive, adding TwentyFive leaves
        /// SeventyFive.
        /// </summary>
        private void PermissionPercentageAdd(PermissionPercentages percentageNew)
        {
            if (PermissionPercentage >= percentageNew)
                return;

            PermissionPercentage = percentageNew;
        }

        public ACETypes ACEType { get; set; }

        public InheritedStates Inheritance { get; set; }


        /// <summary>
        /// False for Inherited and PseudoInherited, true for every other state.
        /// </summary>
        public bool IsNotInherited
        {
            get 
            {
                if ((Inheritance == InheritedStates.Inherited) || (Inheritance == InheritedStates.PseudoInherited))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Flag set built by ORing in the constructor, and encoded by PropagationToInt and
        /// PropagationToString.
        /// </summary>
        public Propagation PropagationFlags { get; set; }

        /// <summary>
        /// Set only by the constructor, so the set of seeded keys in the table matches it for the
        /// life of the object.
        /// </summary>
        public ObjectTypes ObjectType { get; private set; }

        /// <summary>
        /// Public setter, but the derive step overwrites it on every run.
        /// </summary>
        public bool SpecificPermissionsPresent { get; set; }

        #endregion

        #region Statics

        #region ACE type
        /// <summary>
        /// Gives the lower-case word the constructor's type switch accepts, so the copy constructor
        /// can round-trip ACEType. Any value outside the four handled ones throws.
        /// </summary>
        public static string ACETypeToString(ACETypes aceType)
        {
            switch (aceType)
            {
                case ACETypes.Allow:
                    return "allow";
                case ACETypes.Deny:
                    return "deny";
                case ACETypes.AuditSuccess:
                    return "audit_success";
                case ACETypes.AuditFailure:
                    return "audit_fail";
                default:
                    throw new ArgumentOutOfRangeException("aceType");
            }
        }

        /// <summary>
        /// Maps the entry type onto the COM library's access mode: Allow to SET_ACCESS, Deny to
        /// DENY_ACCESS, and the two audit types to their matching audit modes. Any other value
        /// throws.
        /// </summary>
        public static ACCESS_MODE ACETypeToAccessMode(ACETypes aceType)
        {
            switch (aceType)
            {
                case ACETypes.Allow:
                    return ACCESS_MODE.SET_ACCESS;
                case ACETypes.Deny:
                    return ACCESS_MODE.DENY_ACCESS;
                case ACETypes.AuditSuccess:
                    return ACCESS_MODE.SET_AUDIT_SUCCESS;
                case ACETypes.AuditFailure:
                    return ACCESS_MODE.SET_AUDIT_FAILURE;
                default:
                    throw new ArgumentOutOfRangeException("aceType");
            }
        }
        #endregion

        #region Propagation
        /// <summary>
        /// Adds a fixed weight for each flag found by Has: ObjectInherit 1, ContainerInherit 2,
        /// NoPropagation 4, InheritOnly 8. For example, ContainerInherit plus ObjectInherit gives
        /// 3, and adding InheritOnly makes it 11. With no flags the result is 0.
        /// </summary>
        public static int PropagationToInt(Propagation propagation)
        {
            int result = 0;

            if (propagation.Has(Propagation.ContainerInherit))
                result = result + 2;
            if (propagation.Has(Propagation.ObjectInherit))
                result = result + 1;
            if (propagation.Has(Propagation.InheritOnly))
                result = result + 8;
            if (propagation.Has(Propagation.NoPropagation))
                result = result + 4;

            return result;
        }

        /// <summary>
        /// Appends tokens in a fixed order, each but the first with a leading '+', then trims '+'
        /// at both ends. For example, ObjectInherit alone becomes "+object_inherit" and then
        /// "object_inherit", and no flags gives "". NoPropagation is always written as
        /// no_inheritance.
        /// </summary>
        private static string PropagationToString(Propagation propagation)
        {
            string result = "";

            if (propagation.Has(Propagation.ContainerInherit))
                result = result + "container_inherit";
            if (propagation.Has(Propagation.ObjectInherit))
                result = result + "+object_inherit";
            if (propagation.Has(Propagation.InheritOnly))
                result = result + "+inherit_only";
            if (propagation.Has(Propagation.NoPropagation))
                result = result + "+no_inheritance";

            // The trim covers the case where ContainerInherit is absent and the first appended
            // token begins with '+'.
            return result.Trim('+');
        }
        #endregion

        #region Inheritance
        /// <summary>
        /// States other than the two inherited ones give "", which the constructor's flag loop
        /// skips as an empty token.
        /// </summary>
        private static string InheritanceToString(InheritedStates inheritance)
        {
            switch (inheritance)
            {
                case InheritedStates.PseudoInherited:
                    return "pseudo_inherited";
                case InheritedStates.Inherited:
                    return "inherited";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Always joins the two parts with '+', even when one part is empty. Propagation with no
        /// inheritance gives a trailing '+', and inheritance with no propagation gives
        /// "+inherited". The constructor's empty-token case absorbs both.
        /// </summary>
        public static string PropagationInheritanceToInheritanceFlags(Propagation propagation, InheritedStates inheritance)
        {
            return PropagationToString(propagation) + "+" + InheritanceToString(inheritance);
        }
        #endregion

        #endregion

        /// <summary>
        /// Lists the keys currently true in the table, comma-joined with no spaces and in the
        /// dictionary's enumeration order. Empty keys are skipped. Unlike RawPermissions, this
        /// reflects later edits and remappings such as GENERIC_EXECUTE becoming print.
        /// </summary>
        public string ActivePermissionsToString()
        {
            return string.Join(",", _activePermissions.Where(entry => entry.Value && !String.IsNullOrEmpty(entry.Key)).Select(entry => entry.Key).ToArray());
        }
    }
}
