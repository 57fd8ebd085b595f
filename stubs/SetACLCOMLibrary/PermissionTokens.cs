/*
 * Stand-in for the ACL COM library (SetACLCOMLibrary), which cannot be had: the translation
 * between an access mask and the permission tokens the editor's ACE parses ("full", "read",
 * "FILE_ADD_FILE", "READ_CONTROL" ... joined by "+"). Plain C#, no Windows calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SetACLCOMLibrary
{
    /// <summary>
    /// Access mask &lt;-&gt; permission tokens per object type (the SE_OBJECT_TYPE numbers the
    /// program's ObjectTypes mirror: file 1, service 2, printer 3, registry key 4, share 5, WMI 11).
    /// Reading names the named levels whose bits the mask holds (highest first, each only when it
    /// adds bits), then the remaining bits by their specific and standard right names; bits
    /// without a name come out as one hexadecimal token so that nothing is lost when written back.
    /// Generic rights are mapped to the object type's specific rights first.
    /// </summary>
    internal static class PermissionTokens
    {
        private const uint GenericRead = 0x80000000;
        private const uint GenericWrite = 0x40000000;
        private const uint GenericExecute = 0x20000000;
        private const uint GenericAll = 0x10000000;

        // ACE header flags
        private const int ObjectInheritAce = 0x1;
        private const int InheritOnlyAce = 0x8;

        private class TypeTable
        {
            /// <summary>Named levels, highest first.</summary>
            public KeyValuePair<string, uint>[] Levels;
            /// <summary>Specific rights of the type.</summary>
            public KeyValuePair<string, uint>[] Specific;
            /// <summary>Further names that are only read back (never produced).</summary>
            public KeyValuePair<string, uint>[] Aliases;
            /// <summary>Read, write, execute, all; null: generic rights are kept as they are.</summary>
            public uint[] GenericMapping;
        }

        private static KeyValuePair<string, uint> P(string name, uint mask)
        {
            return new KeyValuePair<string, uint>(name, mask);
        }

        private static readonly KeyValuePair<string, uint>[] _standardRights = new[]
        {
            P("READ_CONTROL", 0x20000),
            P("WRITE_OWNER", 0x80000),
            P("WRITE_DAC", 0x40000),
            P("DELETE", 0x10000),
            P("SYNCHRONIZE", 0x100000),
            P("ACCESS_SYSTEM_SECURITY", 0x1000000),
        };

        private static readonly KeyValuePair<string, uint>[] _genericRights = new[]
        {
            P("GENERIC_READ", GenericRead),
            P("GENERIC_WRITE", GenericWrite),
            P("GENERIC_EXECUTE", GenericExecute),
            P("GENERIC_ALL", GenericAll),
        };

        private static readonly TypeTable _file = new TypeTable
        {
            Levels = new[] { P("full", 0x1F01FF), P("change", 0x1301BF), P("write", 0x120116), P("read_execute", 0x1200A9), P("read", 0x120089) },
            Specific = new[]
            {
                P("FILE_LIST_DIRECTORY", 0x1), P("FILE_ADD_FILE", 0x2), P("FILE_ADD_SUBDIRECTORY", 0x4),
                P("FILE_READ_EA", 0x8), P("FILE_WRITE_EA", 0x10), P("FILE_TRAVERSE", 0x20),
                P("FILE_DELETE_CHILD", 0x40), P("FILE_READ_ATTRIBUTES", 0x80), P("FILE_WRITE_ATTRIBUTES", 0x100),
            },
            Aliases = new KeyValuePair<string, uint>[0],
            GenericMapping = new uint[] { 0x120089, 0x120116, 0x1200A0, 0x1F01FF },
        };

        private static readonly TypeTable _service = new TypeTable
        {
            Levels = new[] { P("full", 0xF01FF), P("start_stop", 0x200FD), P("read", 0x2008D) },
            Specific = new[]
            {
                P("SERVICE_QUERY_CONFIG", 0x1), P("SERVICE_CHANGE_CONFIG", 0x2), P("SERVICE_QUERY_STATUS", 0x4),
                P("SERVICE_ENUMERATE_DEPENDENTS", 0x8), P("SERVICE_START", 0x10), P("SERVICE_STOP", 0x20),
                P("SERVICE_PAUSE_CONTINUE", 0x40), P("SERVICE_INTERROGATE", 0x80), P("SERVICE_USER_DEFINED_CONTROL", 0x100),
            },
            Aliases = new KeyValuePair<string, uint>[0],
            GenericMapping = new uint[] { 0x2008D, 0x20002, 0x20170, 0xF01FF },
        };

        private static readonly TypeTable _printer = new TypeTable
        {
            Levels = new[] { P("manage_printer", 0xF000C), P("manage_documents", 0xF0030), P("print", 0x20008) },
            Specific = new[]
            {
                P("PRINTER_ACCESS_ADMINISTER", 0x4), P("PRINTER_ACCESS_USE", 0x8),
                P("JOB_ACCESS_ADMINISTER", 0x10), P("JOB_ACCESS_READ", 0x20),
            },
            Aliases = new KeyValuePair<string, uint>[0],
            GenericMapping = new uint[] { 0x20008, 0x20008, 0x20008, 0xF000C },
        };

        /// <summary>
        /// Entries inherited by the print jobs (object_inherit + inherit_only) map generic rights
        /// to the job rights: GENERIC_ALL there is "manage documents".
        /// </summary>
        private static readonly uint[] _printJobGenericMapping = new uint[] { 0x20020, 0x20010, 0x20010, 0xF0030 };

        private static readonly TypeTable _registry = new TypeTable
        {
            Levels = new[] { P("full", 0xF003F), P("read", 0x20019) },
            Specific = new[]
            {
                P("KEY_QUERY_VALUE", 0x1), P("KEY_SET_VALUE", 0x2), P("KEY_CREATE_SUB_KEY", 0x4),
                P("KEY_ENUMERATE_SUB_KEYS", 0x8), P("KEY_NOTIFY", 0x10), P("KEY_CREATE_LINK", 0x20),
            },
            Aliases = new[] { P("KEY_READ", 0x20019), P("KEY_WRITE", 0x20006), P("KEY_EXECUTE", 0x20019) },
            GenericMapping = new uint[] { 0x20019, 0x20006, 0x20019, 0xF003F },
        };

        private static readonly TypeTable _share = new TypeTable
        {
            Levels = new[] { P("full", 0x1F01FF), P("change", 0x1301BF), P("read", 0x1200A9) },
            Specific = new KeyValuePair<string, uint>[0],
            Aliases = new[] { P("SHARE_READ", 0x1200A9), P("SHARE_CHANGE", 0x1301BF), P("SHARE_WRITE", 0x1F01FF) },
            GenericMapping = new uint[] { 0x120089, 0x120116, 0x1200A0, 0x1F01FF },
        };

        private static readonly TypeTable _wmi = new TypeTable
        {
            Levels = new[] { P("full", 0x6003F), P("execute", 0x3F), P("remote_access", 0x23), P("enable_account", 0x1) },
            Specific = new[]
            {
                P("WBEM_ENABLE", 0x1), P("WBEM_METHOD_EXECUTE", 0x2), P("WBEM_FULL_WRITE_REP", 0x4),
                P("WBEM_PARTIAL_WRITE_REP", 0x8), P("WBEM_WRITE_PROVIDER", 0x10), P("WBEM_REMOTE_ACCESS", 0x20),
                P("WBEM_RIGHT_SUBSCRIBE", 0x40), P("WBEM_RIGHT_PUBLISH", 0x80),
            },
            Aliases = new KeyValuePair<string, uint>[0],
            GenericMapping = null,
        };

        private static TypeTable GetTable(int objectType)
        {
            switch (objectType)
            {
                case 1:
                    return _file;
                case 2:
                    return _service;
                case 3:
                    return _printer;
                case 4:
                    return _registry;
                case 5:
                    return _share;
                case 11:
                    return _wmi;
                default:
                    throw new ArgumentOutOfRangeException("objectType", objectType.ToString());
            }
        }

        /// <summary>
        /// The tokens for an access mask of an entry with the given ACE header flags, joined by
        /// "+"; "" for an empty mask.
        /// </summary>
        public static string MaskToTokens(int objectType, int accessMask, int aceFlags)
        {
            TypeTable table = GetTable(objectType);
            uint mask = unchecked((uint)accessMask);

            uint[] mapping = table.GenericMapping;
            if ((objectType == 3) && ((aceFlags & (ObjectInheritAce | InheritOnlyAce)) == (ObjectInheritAce | InheritOnlyAce)))
            {
                mapping = _printJobGenericMapping;
            }
            if (mapping != null)
            {
                uint generic = mask;
                mask &= ~(GenericRead | GenericWrite | GenericExecute | GenericAll);
                if ((generic & GenericRead) != 0)
                    mask |= mapping[0];
                if ((generic & GenericWrite) != 0)
                    mask |= mapping[1];
                if ((generic & GenericExecute) != 0)
                    mask |= mapping[2];
                if ((generic & GenericAll) != 0)
                    mask |= mapping[3];
            }

            List<string> tokens = new List<string>();
            uint covered = 0;

            foreach (var level in table.Levels)
            {
                if (((mask & level.Value) == level.Value) && ((level.Value & ~covered) != 0))
                {
                    tokens.Add(level.Key);
                    covered |= level.Value;
                }
            }

            uint rest = mask & ~covered;
            foreach (var rights in new[] { table.Specific, _standardRights, _genericRights })
            {
                foreach (var right in rights)
                {
                    if ((rest & right.Value) == right.Value)
                    {
                        tokens.Add(right.Key);
                        rest &= ~right.Value;
                    }
                }
            }

            if (rest != 0)
            {
                tokens.Add("0x" + rest.ToString("X8", CultureInfo.InvariantCulture));
            }

            return string.Join("+", tokens.ToArray());
        }

        /// <summary>
        /// The access mask for tokens joined by "+" (every name MaskToTokens produces, the
        /// further names the editor's ACE knows for the type, and hexadecimal tokens). An unknown
        /// token throws, so that no right is silently dropped.
        /// </summary>
        public static int TokensToMask(int objectType, string permissions)
        {
            TypeTable table = GetTable(objectType);
            uint mask = 0;

            foreach (string token in permissions.Split('+'))
            {
                if (token.Length == 0)
                {
                    continue;
                }

                if (token.StartsWith("0x", StringComparison.Ordinal))
                {
                    mask |= uint.Parse(token.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    continue;
                }

                bool found = false;
                foreach (var rights in new[] { table.Levels, table.Specific, table.Aliases, _standardRights, _genericRights })
                {
                    foreach (var right in rights)
                    {
                        if (right.Key == token)
                        {
                            mask |= right.Value;
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }

                if (!found)
                {
                    throw new ArgumentException("Unknown permission '" + token + "' for object type " + objectType, "permissions");
                }
            }

            return unchecked((int)mask);
        }
    }
}
