/*
 * Tests of the editor's model rules: the entries shown for the level of detail.
 */
using System.Collections.Generic;
using SetACL_Studio.ACLEditor.Models;
using SetACLCOMLibrary;
using Xunit;

namespace SetACL_Studio.Tests
{
    public class EditorModelTests
    {
        [Fact]
        public void Normal_ShowsAnEntryForTheObjectAndItsInheritOnlyTwinAsOne()
        {
            // Two Administrators entries share account, rights and type and differ only in their
            // inherit flags. Two Users entries differ only in their permissions. The last Users
            // entry matches them except that it carries the inherited flag.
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

            // Normal folds the five entries into three. The Administrators pair becomes one entry
            // whose flags drop inherit_only. The two container_inherit Users entries join their
            // permissions as "read+FILE_ADD_FILE". The inherited Users entry stays separate
            // because its flags differ. Verbose keeps all five.
            Assert.Equal(3, normal.Count);
            Assert.Equal("container_inherit+object_inherit+inherited", normal[0].Flags);
            Assert.Equal("read+FILE_ADD_FILE", normal[1].Permissions);
            Assert.Equal("container_inherit+inherited", normal[2].Flags);
            Assert.Equal(5, verbose.Count);
        }
    }
}
