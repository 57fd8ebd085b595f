/*
 * Stand-in for the ACL COM library (SetACLCOMLibrary), which cannot be had: reads and writes the
 * security descriptor of one object on Windows. Files, services, printers, registry keys and
 * shares go through GetNamedSecurityInfo / SetNamedSecurityInfo / TreeResetNamedSecurityInfo
 * (advapi32), WMI namespaces through __SystemSecurity GetSD / SetSD; the descriptor itself is
 * handled with System.Security.AccessControl.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace SetACLCOMLibrary
{
    /// <summary>
    /// The security descriptor of the object set with SetObject: what Read got, changed by the
    /// Set/Clear/Add calls, and written by Write.
    /// </summary>
    public class SetACLObject : ISetACLObject
    {
        private const int TypeFile = 1;
        private const int TypeRegistry = 4;
        private const int TypeWMI = 11;

        private const uint OwnerSecurityInformation = 0x1;
        private const uint GroupSecurityInformation = 0x2;
        private const uint DaclSecurityInformation = 0x4;
        private const uint SaclSecurityInformation = 0x8;
        private const uint ProtectedDaclSecurityInformation = 0x80000000;
        private const uint ProtectedSaclSecurityInformation = 0x40000000;
        private const uint UnprotectedDaclSecurityInformation = 0x20000000;
        private const uint UnprotectedSaclSecurityInformation = 0x10000000;

        private const int ErrorFileNotFound = 2;
        private const int ErrorAccessDenied = 5;
        private const int ErrorInvalidData = 13;
        private const int ErrorPrivilegeNotHeld = 1314;
        private const int ErrorNoneMapped = 1332;

        private string _path = "";
        private int _objectType;
        private string _computer;

        private SecurityIdentifier _owner;
        private SecurityIdentifier _group;
        private RawAcl _dacl;
        private RawAcl _sacl;
        private bool _daclProtected;
        private bool _saclProtected;

        private readonly Dictionary<string, string> _names = new Dictionary<string, string>();

        public string LastErrorMessage { get; private set; }

        public void SetObject(string objectPath, int objectType)
        {
            _path = objectPath;
            _objectType = objectType;
            _computer = GetComputer(objectPath);
        }

        #region Reading

        public int Read(SDINFO sdInfo)
        {
            RawSecurityDescriptor sd;
            int result = ReadDescriptor(ToSecurityInformation(sdInfo), out sd);
            if (result != 0)
            {
                return result;
            }

            if ((sdInfo & SDINFO.SD_OWNER) != 0)
            {
                _owner = sd.Owner;
            }
            if ((sdInfo & SDINFO.SD_GROUP) != 0)
            {
                _group = sd.Group;
            }
            if ((sdInfo & SDINFO.ACL_DACL) != 0)
            {
                _dacl = sd.DiscretionaryAcl;
                _daclProtected = (sd.ControlFlags & ControlFlags.DiscretionaryAclProtected) != 0;
            }
            if ((sdInfo & SDINFO.ACL_SACL) != 0)
            {
                _sacl = sd.SystemAcl;
                _saclProtected = (sd.ControlFlags & ControlFlags.SystemAclProtected) != 0;
            }
            return 0;
        }

        public string OwnerName
        {
            get
            {
                return _owner == null ? "" : LookupName(_owner);
            }
        }

        public string OwnerSID
        {
            get
            {
                return _owner == null ? "" : _owner.Value;
            }
        }

        public bool IsACLPresent(SDINFO acl)
        {
            return GetRawAcl(acl) != null;
        }

        public bool IsACLProtected(SDINFO acl)
        {
            return (acl == SDINFO.ACL_SACL) ? _saclProtected : _daclProtected;
        }

        public List<ACEStrings> GetACEs(SDINFO acl)
        {
            List<ACEStrings> entries = new List<ACEStrings>();
            RawAcl rawAcl = GetRawAcl(acl);
            if (rawAcl == null)
            {
                return entries;
            }

            foreach (GenericAce genericAce in rawAcl)
            {
                // Object and callback entries (directory objects) have no place in the editor
                QualifiedAce ace = genericAce as QualifiedAce;
                if ((ace == null) || (ace is ObjectAce))
                {
                    continue;
                }

                List<string> types = new List<string>();
                if (ace.AceQualifier == AceQualifier.AccessAllowed)
                {
                    types.Add("allow");
                }
                else if (ace.AceQualifier == AceQualifier.AccessDenied)
                {
                    types.Add("deny");
                }
                else if (ace.AceQualifier == AceQualifier.SystemAudit)
                {
                    // An entry auditing success and failure is shown as one entry of each kind
                    if ((ace.AceFlags & AceFlags.SuccessfulAccess) != 0)
                    {
                        types.Add("audit_success");
                    }
                    if ((ace.AceFlags & AceFlags.FailedAccess) != 0)
                    {
                        types.Add("audit_fail");
                    }
                }

                string permissions = PermissionTokens.MaskToTokens(_objectType, ace.AccessMask, (int)(ace.AceFlags & AceFlags.InheritanceFlags));
                string flags = FlagsToString(ace.AceFlags);
                string name = LookupName(ace.SecurityIdentifier);

                foreach (string type in types)
                {
                    entries.Add(new ACEStrings(name, ace.SecurityIdentifier.Value, permissions, type, flags));
                }
            }

            return entries;
        }

        /// <summary>
        /// container_inherit, object_inherit, inherit_only, no_propagate_inherit, inherited,
        /// joined by "+".
        /// </summary>
        internal static string FlagsToString(AceFlags aceFlags)
        {
            List<string> flags = new List<string>();
            if ((aceFlags & AceFlags.ContainerInherit) != 0)
                flags.Add("container_inherit");
            if ((aceFlags & AceFlags.ObjectInherit) != 0)
                flags.Add("object_inherit");
            if ((aceFlags & AceFlags.InheritOnly) != 0)
                flags.Add("inherit_only");
            if ((aceFlags & AceFlags.NoPropagateInherit) != 0)
                flags.Add("no_propagate_inherit");
            if ((aceFlags & AceFlags.Inherited) != 0)
                flags.Add("inherited");
            return string.Join("+", flags.ToArray());
        }

        #endregion

        #region Changing and writing

        public int SetOwner(string trustee)
        {
            SecurityIdentifier sid = ResolveTrustee(trustee);
            if (sid == null)
            {
                return ErrorNoneMapped;
            }
            _owner = sid;
            return 0;
        }

        public void ClearACL(SDINFO acl)
        {
            RawAcl rawAcl = new RawAcl(GenericAcl.AclRevision, 0);
            if (acl == SDINFO.ACL_SACL)
            {
                _sacl = rawAcl;
            }
            else
            {
                _dacl = rawAcl;
            }
        }

        public int AddACE(SDINFO acl, string trustee, string permissions, ACCESS_MODE accessMode, int inheritance)
        {
            SecurityIdentifier sid = ResolveTrustee(trustee);
            if (sid == null)
            {
                return ErrorNoneMapped;
            }

            int mask;
            try
            {
                mask = PermissionTokens.TokensToMask(_objectType, permissions);
            }
            catch (ArgumentException ex)
            {
                LastErrorMessage = ex.Message;
                return ErrorInvalidData;
            }

            AceFlags flags = (AceFlags)inheritance & AceFlags.InheritanceFlags;
            AceQualifier qualifier;
            switch (accessMode)
            {
                case ACCESS_MODE.DENY_ACCESS:
                    qualifier = AceQualifier.AccessDenied;
                    break;
                case ACCESS_MODE.SET_AUDIT_SUCCESS:
                    qualifier = AceQualifier.SystemAudit;
                    flags |= AceFlags.SuccessfulAccess;
                    break;
                case ACCESS_MODE.SET_AUDIT_FAILURE:
                    qualifier = AceQualifier.SystemAudit;
                    flags |= AceFlags.FailedAccess;
                    break;
                default:
                    qualifier = AceQualifier.AccessAllowed;
                    break;
            }

            if (GetRawAcl(acl) == null)
            {
                ClearACL(acl);
            }
            RawAcl rawAcl = GetRawAcl(acl);

            // Explicit entries in canonical order: denying ones before allowing ones
            int index = rawAcl.Count;
            if (qualifier == AceQualifier.AccessDenied)
            {
                for (int i = 0; i < rawAcl.Count; i++)
                {
                    QualifiedAce ace = rawAcl[i] as QualifiedAce;
                    if ((ace != null) && (ace.AceQualifier == AceQualifier.AccessAllowed))
                    {
                        index = i;
                        break;
                    }
                }
            }

            rawAcl.InsertAce(index, new CommonAce(flags, qualifier, mask, sid, false, null));
            return 0;
        }

        public void SetProtection(SDINFO acl, bool isProtected)
        {
            if (acl == SDINFO.ACL_SACL)
            {
                _saclProtected = isProtected;
            }
            else
            {
                _daclProtected = isProtected;
            }
        }

        public int Write(SDINFO sdInfo)
        {
            if (_objectType == TypeWMI)
            {
                // SetSD takes the whole descriptor: the components not written are read first
                RawSecurityDescriptor current;
                int result = ReadDescriptor(0, out current);
                if (result != 0)
                {
                    return result;
                }
                return WriteWMI(BuildDescriptor(current, sdInfo));
            }

            return WriteNamed(ToSecurityInformation(sdInfo));
        }

        #endregion

        #region Backup, restore, reset

        public int Backup(string backupFile)
        {
            RawSecurityDescriptor sd;
            int result = ReadDescriptor(OwnerSecurityInformation | GroupSecurityInformation | DaclSecurityInformation | SaclSecurityInformation, out sd);
            if ((result == ErrorPrivilegeNotHeld) || (result == ErrorAccessDenied))
            {
                // Without the security privilege the SACL stays out of the backup
                result = ReadDescriptor(OwnerSecurityInformation | GroupSecurityInformation | DaclSecurityInformation, out sd);
            }
            if (result != 0)
            {
                return result;
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(backupFile));
                File.WriteAllLines(backupFile, new string[] { _path, _objectType.ToString(), sd.GetSddlForm(AccessControlSections.All) });
            }
            catch (Exception ex)
            {
                LastErrorMessage = "Backup file '" + backupFile + "': " + ex.Message;
                return ex is UnauthorizedAccessException ? ErrorAccessDenied : ErrorInvalidData;
            }
            return 0;
        }

        public int Restore(string backupFile)
        {
            RawSecurityDescriptor sd;
            try
            {
                string[] lines = File.ReadAllLines(backupFile);
                SetObject(lines[0], int.Parse(lines[1]));
                sd = new RawSecurityDescriptor(lines[2]);
            }
            catch (Exception ex)
            {
                LastErrorMessage = "Backup file '" + backupFile + "': " + ex.Message;
                return ex is FileNotFoundException ? ErrorFileNotFound : ErrorInvalidData;
            }

            _owner = sd.Owner;
            _group = sd.Group;
            _dacl = sd.DiscretionaryAcl;
            _daclProtected = (sd.ControlFlags & ControlFlags.DiscretionaryAclProtected) != 0;
            _sacl = sd.SystemAcl;
            _saclProtected = (sd.ControlFlags & ControlFlags.SystemAclProtected) != 0;

            SDINFO components = SDINFO.SD_OWNER | SDINFO.SD_GROUP | SDINFO.ACL_DACL;
            if ((sd.ControlFlags & ControlFlags.SystemAclPresent) != 0)
            {
                components |= SDINFO.ACL_SACL;
            }

            if (_objectType == TypeWMI)
            {
                return WriteWMI(sd);
            }

            // Owner and group are only written where they differ, as that needs more rights
            RawSecurityDescriptor current;
            if (ReadDescriptor(OwnerSecurityInformation | GroupSecurityInformation, out current) == 0)
            {
                if ((current.Owner != null) && current.Owner.Equals(_owner))
                {
                    components &= ~SDINFO.SD_OWNER;
                }
                if ((current.Group != null) && current.Group.Equals(_group))
                {
                    components &= ~SDINFO.SD_GROUP;
                }
            }

            // Inherited entries come from the parent again unless the ACL is protected
            if (!_daclProtected)
            {
                _dacl = ExplicitEntries(_dacl);
            }
            if (!_saclProtected)
            {
                _sacl = ExplicitEntries(_sacl);
            }
            int result = WriteNamed(ToSecurityInformation(components));
            if ((result == ErrorPrivilegeNotHeld) && ((components & SDINFO.ACL_SACL) != 0))
            {
                // Without the security privilege the SACL cannot be written back
                result = WriteNamed(ToSecurityInformation(components & ~SDINFO.ACL_SACL));
            }
            return result;
        }

        public int ResetChildren(SDINFO sdInfo)
        {
            if (_objectType == TypeWMI)
            {
                return ResetChildrenWMI(sdInfo);
            }
            if ((_objectType != TypeFile) && (_objectType != TypeRegistry))
            {
                // Services, printers and shares have no children
                return 0;
            }

            int result = Read(sdInfo);
            if (result != 0)
            {
                return result;
            }

            uint securityInformation = ToSecurityInformation(sdInfo);
            byte[] owner = null;
            byte[] dacl = null;
            byte[] sacl = null;
            if ((sdInfo & SDINFO.SD_OWNER) != 0)
            {
                owner = SidBytes(_owner);
            }
            if ((sdInfo & SDINFO.ACL_DACL) != 0)
            {
                dacl = AclBytes(_daclProtected ? _dacl : ExplicitEntries(_dacl));
                securityInformation |= _daclProtected ? ProtectedDaclSecurityInformation : UnprotectedDaclSecurityInformation;
            }
            if ((sdInfo & SDINFO.ACL_SACL) != 0)
            {
                sacl = AclBytes(_saclProtected ? _sacl : ExplicitEntries(_sacl));
                securityInformation |= _saclProtected ? ProtectedSaclSecurityInformation : UnprotectedSaclSecurityInformation;
            }

            // The object keeps its own descriptor; below it explicit entries go (KeepExplicit
            // false) and everything inherits from it
            const int progressInvokeNever = 1;
            int error = (int)NativeMethods.TreeResetNamedSecurityInfo(ToApiPath(_path, _objectType), _objectType, securityInformation, owner, null, dacl, sacl, false, IntPtr.Zero, progressInvokeNever, IntPtr.Zero);
            return SetError(error, "TreeResetNamedSecurityInfo");
        }

        /// <summary>
        /// WMI namespaces: every namespace below the object loses its explicit entries and its
        /// protection, or gets the object's owner.
        /// </summary>
        private int ResetChildrenWMI(SDINFO sdInfo)
        {
            int result = Read(SDINFO.SD_OWNER);
            if (result != 0)
            {
                return result;
            }
            SecurityIdentifier owner = _owner;
            string rootPath = _path;

            List<string> namespaces = new List<string>();
            result = CollectNamespaces(rootPath, namespaces);

            foreach (string childNamespace in namespaces)
            {
                if (result != 0)
                {
                    break;
                }

                SetObject(childNamespace, TypeWMI);
                RawSecurityDescriptor sd;
                result = ReadDescriptor(0, out sd);
                if (result != 0)
                {
                    break;
                }

                if ((sdInfo & SDINFO.SD_OWNER) != 0)
                {
                    sd.Owner = owner;
                }
                if ((sdInfo & SDINFO.ACL_DACL) != 0)
                {
                    sd.DiscretionaryAcl = InheritedEntries(sd.DiscretionaryAcl);
                    sd.SetFlags(sd.ControlFlags & ~ControlFlags.DiscretionaryAclProtected);
                }
                if ((sdInfo & SDINFO.ACL_SACL) != 0)
                {
                    sd.SystemAcl = InheritedEntries(sd.SystemAcl);
                    sd.SetFlags(sd.ControlFlags & ~ControlFlags.SystemAclProtected);
                }
                result = WriteWMI(sd);
            }

            SetObject(rootPath, TypeWMI);
            return result;
        }

        private int CollectNamespaces(string parent, List<string> namespaces)
        {
            try
            {
                using (ManagementClass namespaceClass = new ManagementClass(WMIScope(parent), new ManagementPath("__NAMESPACE"), null))
                {
                    foreach (ManagementObject child in namespaceClass.GetInstances())
                    {
                        string childNamespace = parent + "\\" + child["Name"];
                        namespaces.Add(childNamespace);
                        int result = CollectNamespaces(childNamespace, namespaces);
                        if (result != 0)
                        {
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return WMIError(ex, parent);
            }
            return 0;
        }

        #endregion

        #region Descriptor access

        private int ReadDescriptor(uint securityInformation, out RawSecurityDescriptor sd)
        {
            sd = null;

            if (_objectType == TypeWMI)
            {
                try
                {
                    using (ManagementClass security = new ManagementClass(WMIScope(_path), new ManagementPath("__SystemSecurity"), null))
                    {
                        ManagementBaseObject outParams = security.InvokeMethod("GetSD", null, null);
                        int returnValue = (int)(uint)outParams["ReturnValue"];
                        if (returnValue != 0)
                        {
                            return SetError(WMIToWin32(returnValue), "GetSD");
                        }
                        sd = new RawSecurityDescriptor((byte[])outParams["SD"], 0);
                        return 0;
                    }
                }
                catch (Exception ex)
                {
                    return WMIError(ex, _path);
                }
            }

            IntPtr owner, group, dacl, sacl, descriptor;
            int error = (int)NativeMethods.GetNamedSecurityInfo(ToApiPath(_path, _objectType), _objectType, securityInformation, out owner, out group, out dacl, out sacl, out descriptor);
            if (error != 0)
            {
                return SetError(error, "GetNamedSecurityInfo");
            }

            try
            {
                byte[] binary = new byte[NativeMethods.GetSecurityDescriptorLength(descriptor)];
                Marshal.Copy(descriptor, binary, 0, binary.Length);
                sd = new RawSecurityDescriptor(binary, 0);
            }
            finally
            {
                NativeMethods.LocalFree(descriptor);
            }
            return 0;
        }

        private int WriteNamed(uint securityInformation)
        {
            byte[] owner = null;
            byte[] group = null;
            byte[] dacl = null;
            byte[] sacl = null;

            if ((securityInformation & OwnerSecurityInformation) != 0)
            {
                owner = SidBytes(_owner);
            }
            if ((securityInformation & GroupSecurityInformation) != 0)
            {
                group = SidBytes(_group);
            }
            if ((securityInformation & DaclSecurityInformation) != 0)
            {
                // No DACL written is a NULL DACL
                dacl = AclBytes(_dacl);
                securityInformation |= _daclProtected ? ProtectedDaclSecurityInformation : UnprotectedDaclSecurityInformation;
            }
            if ((securityInformation & SaclSecurityInformation) != 0)
            {
                sacl = AclBytes(_sacl);
                securityInformation |= _saclProtected ? ProtectedSaclSecurityInformation : UnprotectedSaclSecurityInformation;
            }

            int error = (int)NativeMethods.SetNamedSecurityInfo(ToApiPath(_path, _objectType), _objectType, securityInformation, owner, group, dacl, sacl);
            return SetError(error, "SetNamedSecurityInfo");
        }

        private int WriteWMI(RawSecurityDescriptor sd)
        {
            try
            {
                using (ManagementClass security = new ManagementClass(WMIScope(_path), new ManagementPath("__SystemSecurity"), null))
                {
                    byte[] binary = new byte[sd.BinaryLength];
                    sd.GetBinaryForm(binary, 0);

                    ManagementBaseObject inParams = security.GetMethodParameters("SetSD");
                    inParams["SD"] = binary;
                    ManagementBaseObject outParams = security.InvokeMethod("SetSD", inParams, null);
                    return SetError(WMIToWin32((int)(uint)outParams["ReturnValue"]), "SetSD");
                }
            }
            catch (Exception ex)
            {
                return WMIError(ex, _path);
            }
        }

        /// <summary>
        /// The current descriptor with the given components replaced by those set here.
        /// </summary>
        private RawSecurityDescriptor BuildDescriptor(RawSecurityDescriptor current, SDINFO sdInfo)
        {
            if ((sdInfo & SDINFO.SD_OWNER) != 0)
            {
                current.Owner = _owner;
            }
            if ((sdInfo & SDINFO.ACL_DACL) != 0)
            {
                current.DiscretionaryAcl = _daclProtected ? _dacl : WithInheritedEntries(_dacl, current.DiscretionaryAcl);
                ControlFlags flags = current.ControlFlags & ~(ControlFlags.DiscretionaryAclProtected | ControlFlags.DiscretionaryAclPresent);
                if (_daclProtected)
                    flags |= ControlFlags.DiscretionaryAclProtected;
                if (_dacl != null)
                    flags |= ControlFlags.DiscretionaryAclPresent;
                current.SetFlags(flags);
            }
            if ((sdInfo & SDINFO.ACL_SACL) != 0)
            {
                current.SystemAcl = _saclProtected ? _sacl : WithInheritedEntries(_sacl, current.SystemAcl);
                ControlFlags flags = current.ControlFlags & ~(ControlFlags.SystemAclProtected | ControlFlags.SystemAclPresent);
                if (_saclProtected)
                    flags |= ControlFlags.SystemAclProtected;
                if (_sacl != null)
                    flags |= ControlFlags.SystemAclPresent;
                current.SetFlags(flags);
            }
            return current;
        }

        private RawAcl GetRawAcl(SDINFO acl)
        {
            return (acl == SDINFO.ACL_SACL) ? _sacl : _dacl;
        }

        /// <summary>
        /// The explicit entries to write followed by the entries the namespace inherits now: SetSD
        /// takes the whole descriptor, as GetSD gave it, so that nothing inherited is lost.
        /// </summary>
        private static RawAcl WithInheritedEntries(RawAcl acl, RawAcl currentAcl)
        {
            if ((acl != null) && (currentAcl != null))
            {
                foreach (GenericAce ace in InheritedEntries(currentAcl))
                {
                    acl.InsertAce(acl.Count, ace);
                }
            }
            return acl;
        }

        private static RawAcl ExplicitEntries(RawAcl acl)
        {
            return FilterEntries(acl, false);
        }

        private static RawAcl InheritedEntries(RawAcl acl)
        {
            return FilterEntries(acl, true);
        }

        private static RawAcl FilterEntries(RawAcl acl, bool inherited)
        {
            if (acl == null)
            {
                return null;
            }
            RawAcl result = new RawAcl(acl.Revision, acl.Count);
            foreach (GenericAce ace in acl)
            {
                if (((ace.AceFlags & AceFlags.Inherited) != 0) == inherited)
                {
                    result.InsertAce(result.Count, ace);
                }
            }
            return result;
        }

        private static uint ToSecurityInformation(SDINFO sdInfo)
        {
            uint result = 0;
            if ((sdInfo & SDINFO.SD_OWNER) != 0)
                result |= OwnerSecurityInformation;
            if ((sdInfo & SDINFO.SD_GROUP) != 0)
                result |= GroupSecurityInformation;
            if ((sdInfo & SDINFO.ACL_DACL) != 0)
                result |= DaclSecurityInformation;
            if ((sdInfo & SDINFO.ACL_SACL) != 0)
                result |= SaclSecurityInformation;
            return result;
        }

        private static byte[] SidBytes(SecurityIdentifier sid)
        {
            if (sid == null)
            {
                return null;
            }
            byte[] binary = new byte[sid.BinaryLength];
            sid.GetBinaryForm(binary, 0);
            return binary;
        }

        private static byte[] AclBytes(RawAcl acl)
        {
            if (acl == null)
            {
                return null;
            }
            byte[] binary = new byte[acl.BinaryLength];
            acl.GetBinaryForm(binary, 0);
            return binary;
        }

        #endregion

        #region Paths, names, errors

        /// <summary>
        /// "\\computer\..." gives the computer; a local path gives null.
        /// </summary>
        private static string GetComputer(string path)
        {
            if ((path == null) || !path.StartsWith(@"\\"))
            {
                return null;
            }
            int end = path.IndexOf('\\', 2);
            return end < 0 ? path.Substring(2) : path.Substring(2, end - 2);
        }

        /// <summary>
        /// The object name the security API wants: registry paths name the hive as MACHINE,
        /// USERS, CURRENT_USER or CLASSES_ROOT (HKCC is the current hardware profile under
        /// MACHINE); a drive or share root of the file system ("C:", "\\PC\C$") gets its backslash,
        /// as "C:" alone is the drive's current directory; all other paths stay as they are.
        /// </summary>
        internal static string ToApiPath(string path, int objectType)
        {
            if (objectType == TypeFile)
            {
                return (path.EndsWith(":") || (path.StartsWith(@"\\") && (path.Split('\\').Length == 4))) ? path + "\\" : path;
            }
            if (objectType != TypeRegistry)
            {
                return path;
            }

            string prefix = "";
            string rest = path;
            if (path.StartsWith(@"\\"))
            {
                int end = path.IndexOf('\\', 2);
                prefix = path.Substring(0, end + 1);
                rest = path.Substring(end + 1);
            }

            int separator = rest.IndexOf('\\');
            string hive = (separator < 0) ? rest : rest.Substring(0, separator);
            string key = (separator < 0) ? "" : rest.Substring(separator);

            switch (hive.ToUpperInvariant())
            {
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    hive = "MACHINE";
                    break;
                case "HKU":
                case "HKEY_USERS":
                    hive = "USERS";
                    break;
                case "HKCU":
                case "HKEY_CURRENT_USER":
                    hive = "CURRENT_USER";
                    break;
                case "HKCR":
                case "HKEY_CLASSES_ROOT":
                    hive = "CLASSES_ROOT";
                    break;
                case "HKCC":
                case "HKEY_CURRENT_CONFIG":
                    hive = @"MACHINE\SYSTEM\CurrentControlSet\Hardware Profiles\Current";
                    break;
            }
            return prefix + hive + key;
        }

        private static ManagementScope WMIScope(string namespacePath)
        {
            string scopePath = namespacePath.StartsWith(@"\\") ? namespacePath : @"\\.\" + namespacePath;
            ConnectionOptions options = new ConnectionOptions();
            options.EnablePrivileges = true;
            return new ManagementScope(scopePath, options);
        }

        /// <summary>
        /// Account name of a SID ("DOMAIN\name", or "name" for well-known ones), looked up on the
        /// object's computer; the SID string where it has no name.
        /// </summary>
        private string LookupName(SecurityIdentifier sid)
        {
            string name;
            if (_names.TryGetValue(sid.Value, out name))
            {
                return name;
            }

            byte[] binary = SidBytes(sid);
            StringBuilder account = new StringBuilder(256);
            StringBuilder domain = new StringBuilder(256);
            uint accountLength = (uint)account.Capacity;
            uint domainLength = (uint)domain.Capacity;
            int use;
            if (NativeMethods.LookupAccountSid(_computer, binary, account, ref accountLength, domain, ref domainLength, out use))
            {
                name = (domain.Length > 0) ? domain + "\\" + account : account.ToString();
            }
            else
            {
                name = sid.Value;
            }

            _names[sid.Value] = name;
            return name;
        }

        /// <summary>
        /// A SID string or an account name (looked up on the object's computer); null if neither.
        /// </summary>
        private SecurityIdentifier ResolveTrustee(string trustee)
        {
            if (string.IsNullOrEmpty(trustee))
            {
                LastErrorMessage = "No trustee given";
                return null;
            }

            if (trustee.StartsWith("S-1-", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    return new SecurityIdentifier(trustee);
                }
                catch (ArgumentException)
                {
                    // not a SID after all: look it up as a name
                }
            }

            byte[] sid = new byte[SecurityIdentifier.MaxBinaryLength];
            uint sidLength = (uint)sid.Length;
            StringBuilder domain = new StringBuilder(256);
            uint domainLength = (uint)domain.Capacity;
            int use;
            if (!NativeMethods.LookupAccountName(_computer, trustee, sid, ref sidLength, domain, ref domainLength, out use))
            {
                LastErrorMessage = "Trustee '" + trustee + "': " + new Win32Exception(Marshal.GetLastWin32Error()).Message;
                return null;
            }
            return new SecurityIdentifier(sid, 0);
        }

        private int SetError(int error, string function)
        {
            if (error != 0)
            {
                LastErrorMessage = function + " '" + _path + "': " + new Win32Exception(error).Message;
            }
            return error;
        }

        private int WMIError(Exception ex, string namespacePath)
        {
            LastErrorMessage = "WMI namespace '" + namespacePath + "': " + ex.Message;

            if (ex is UnauthorizedAccessException)
            {
                return ErrorAccessDenied;
            }
            ManagementException managementException = ex as ManagementException;
            if (managementException != null)
            {
                return WMIToWin32((int)managementException.ErrorCode);
            }
            COMException comException = ex as COMException;
            if ((comException != null) && ((comException.ErrorCode & 0x7FFF0000) == 0x00070000))
            {
                // HRESULT_FROM_WIN32, e.g. the RPC server is unavailable
                return comException.ErrorCode & 0xFFFF;
            }
            return ex.HResult;
        }

        /// <summary>
        /// WBEM status to Win32 error where there is one.
        /// </summary>
        private static int WMIToWin32(int status)
        {
            switch (unchecked((uint)status))
            {
                case 0x80041003:    // WBEM_E_ACCESS_DENIED
                    return ErrorAccessDenied;
                case 0x80041002:    // WBEM_E_NOT_FOUND
                case 0x8004100E:    // WBEM_E_INVALID_NAMESPACE
                    return ErrorFileNotFound;
                default:
                    return status;
            }
        }

        #endregion

        private static class NativeMethods
        {
            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetNamedSecurityInfoW")]
            public static extern uint GetNamedSecurityInfo(string objectName, int objectType, uint securityInfo, out IntPtr sidOwner, out IntPtr sidGroup, out IntPtr dacl, out IntPtr sacl, out IntPtr securityDescriptor);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "SetNamedSecurityInfoW")]
            public static extern uint SetNamedSecurityInfo(string objectName, int objectType, uint securityInfo, byte[] sidOwner, byte[] sidGroup, byte[] dacl, byte[] sacl);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "TreeResetNamedSecurityInfoW")]
            public static extern uint TreeResetNamedSecurityInfo(string objectName, int objectType, uint securityInfo, byte[] owner, byte[] group, byte[] dacl, byte[] sacl, bool keepExplicit, IntPtr fnProgress, int progressInvokeSetting, IntPtr args);

            [DllImport("advapi32.dll")]
            public static extern uint GetSecurityDescriptorLength(IntPtr securityDescriptor);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "LookupAccountSidW")]
            public static extern bool LookupAccountSid(string systemName, byte[] sid, StringBuilder name, ref uint nameLength, StringBuilder domainName, ref uint domainNameLength, out int use);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "LookupAccountNameW")]
            public static extern bool LookupAccountName(string systemName, string accountName, byte[] sid, ref uint sidLength, StringBuilder domainName, ref uint domainNameLength, out int use);

            [DllImport("kernel32.dll")]
            public static extern IntPtr LocalFree(IntPtr memory);
        }
    }
}
