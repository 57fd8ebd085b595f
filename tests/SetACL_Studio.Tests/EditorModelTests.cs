/*
 * Tests of the editor's model rules: an access mask read comes out as the permission tokens the
 * ACE knows (named levels first) and is written back as the same mask; the entries shown for the
 * level of detail; the entry flags and registry paths the security API gets.
 */
using System.Collections.Generic;
using System.Security.AccessControl;
using SetACL_Studio.ACLEditor.Models;
using SetACLCOMLibrary;
using Xunit;

namespace SetACL_Studio.Tests
{
    public class EditorModelTests
    {
        // SE_OBJECT_TYPE numbers as ObjectTypes mirrors them
        private const int File = 1;
        private const int Service = 2;
        private const int Printer = 3;
        private const int Registry = 4;
        private const int Share = 5;
        private const int WMI = 11;

        [Theory]
        [InlineData(File, 0x1301BF, 0, "change")]
        [InlineData(File, 0x12019F, 0, "write+read")]
        [InlineData(File, 0x1F01FF | 0x1000000, 0, "full+ACCESS_SYSTEM_SECURITY")]
        [InlineData(File, 0x120089 | 0x2, 0, "read+FILE_ADD_FILE")]
        [InlineData(File, 0x10000000, 0xB, "full")]                      // CREATOR OWNER: GENERIC_ALL for children
        [InlineData(Registry, 0x20019 | 0x2, 0, "read+KEY_SET_VALUE")]
        [InlineData(Service, 0x10000000, 0, "full")]
        [InlineData(Service, 0x200FD, 0, "start_stop")]
        [InlineData(Printer, 0x10000000, 0x9, "manage_documents")]       // object_inherit + inherit_only: the print jobs
        [InlineData(Printer, 0x10000000, 0, "manage_printer")]
        [InlineData(Printer, 0x20008, 0, "print")]
        [InlineData(Share, 0x1200A9, 0, "read")]
        [InlineData(WMI, 0x6003F, 0, "full")]
        [InlineData(WMI, 0x23, 0, "remote_access")]
        [InlineData(File, 0x0, 0, "")]
        public void Mask_ComesOutAsNamedLevelsThenRightNames(int objectType, int mask, int aceFlags, string expected)
        {
            Assert.Equal(expected, PermissionTokens.MaskToTokens(objectType, mask, aceFlags));
        }

        [Theory]
        [InlineData(File, 0x1F01FF)]
        [InlineData(File, 0x1301BF | 0x40 | 0x1000000)]
        [InlineData(File, 0x2000000)]                                    // no name: hexadecimal token
        [InlineData(Registry, 0xF003F)]
        [InlineData(Registry, 0x2001F | 0x20)]
        [InlineData(Service, 0x2018D)]
        [InlineData(Printer, 0xF004C)]
        [InlineData(Share, 0x1301BF)]
        [InlineData(WMI, 0x600C3)]
        public void Mask_WrittenBackFromItsTokens_IsTheSameMask(int objectType, int mask)
        {
            string tokens = PermissionTokens.MaskToTokens(objectType, mask, 0);

            Assert.Equal(mask, PermissionTokens.TokensToMask(objectType, tokens));
        }

        /// <summary>
        /// Names the ACE holds that reading never gives: those the ACE adds or translates
        /// (manage_printer sets print) and those the editor sets for a new entry.
        /// </summary>
        [Theory]
        [InlineData(Printer, "manage_printer+print", 0xF000C)]
        [InlineData(Printer, "print", 0x20008)]
        [InlineData(WMI, "enable_account", 0x1)]
        [InlineData(Registry, "KEY_WRITE", 0x20006)]
        [InlineData(Share, "SHARE_CHANGE", 0x1301BF)]
        [InlineData(Service, "read+SERVICE_START", 0x2009D)]
        public void TokensTheACEHolds_AreWrittenAsTheirRights(int objectType, string tokens, int expected)
        {
            Assert.Equal(expected, PermissionTokens.TokensToMask(objectType, tokens));
        }

        [Fact]
        public void UnknownToken_IsNotSilentlyDropped()
        {
            Assert.Throws<System.ArgumentException>(() => PermissionTokens.TokensToMask(File, "read+manage_printer"));
        }

        [Fact]
        public void EntryFlags_AreTheTokensTheACEParses()
        {
            AceFlags flags = AceFlags.ContainerInherit | AceFlags.ObjectInherit | AceFlags.InheritOnly | AceFlags.NoPropagateInherit | AceFlags.Inherited;

            Assert.Equal("container_inherit+object_inherit+inherit_only+no_propagate_inherit+inherited", SetACLObject.FlagsToString(flags));
        }

        [Theory]
        [InlineData(@"HKLM\SOFTWARE\X", Registry, @"MACHINE\SOFTWARE\X")]
        [InlineData(@"\\PC\HKU\S-1-5-18", Registry, @"\\PC\USERS\S-1-5-18")]
        [InlineData(@"HKCU", Registry, @"CURRENT_USER")]
        [InlineData(@"\\PC\C$\dir", File, @"\\PC\C$\dir")]
        public void ObjectPath_IsTheNameTheSecurityAPIWants(string path, int objectType, string expected)
        {
            Assert.Equal(expected, SetACLObject.ToApiPath(path, objectType));
        }

        [Fact]
        public void Normal_ShowsAnEntryForTheObjectAndItsInheritOnlyTwinAsOne()
        {
            var entries = new List<ACEStrings>
            {
                new ACEStrings(@"BUILTIN\Administrators", "S-1-5-32-544", "full", "allow", "inherited"),
                new ACEStrings(@"BUILTIN\Administrators", "S-1-5-32-544", "full", "allow", "container_inherit+object_inherit+inherit_only+inherited"),
                new ACEStrings(@"BUILTIN\Users", "S-1-5-32-545", "read", "allow", "container_inherit"),
                new ACEStrings(@"BUILTIN\Users", "S-1-5-32-545", "FILE_ADD_FILE", "allow", "container_inherit"),
                new ACEStrings(@"BUILTIN\Users", "S-1-5-32-545", "read", "allow", "container_inherit+inherited"),
            };

            List<ACEStrings> normal = SD.EntriesForLevelOfDetail(entries, LevelOfDetail.Normal);
            List<ACEStrings> verbose = SD.EntriesForLevelOfDetail(entries, LevelOfDetail.Verbose);

            Assert.Equal(3, normal.Count);
            Assert.Equal("container_inherit+object_inherit+inherited", normal[0].Flags);
            Assert.Equal("read+FILE_ADD_FILE", normal[1].Permissions);
            Assert.Equal("container_inherit+inherited", normal[2].Flags);
            Assert.Equal(5, verbose.Count);
        }
    }
}
