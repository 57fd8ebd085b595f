/*
 * Tests of the explorer tree's model rules that run without Windows: the paths of the objects
 * (local and remote), the path helpers rename and the display name use, the hives HKRegistryKey
 * accepts, and the computer node the saved selection is matched against.
 */
using System;
using System.Linq;
using SetACL_Studio.ExplorerTreeView.Models;
using SetACL_Studio.Helpers;
using SetACL_Studio.Models;
using SetACL_Studio.Resources;
using Xunit;

namespace SetACL_Studio.Tests
{
    public class TreeTests
    {
        /// <summary>
        /// An object of the given kind as the tree builds it.
        /// </summary>
        private static ObjectBase Create(string kind, string remoteComputer, string path)
        {
            // Any kind other than the four named here, such as "printer", yields a PrinterObject.
            switch (kind)
            {
                case "file":
                    return new FileSystemObject(remoteComputer, path, IconTypes.Folder, true, false);
                case "registry":
                    return new RegistryObject(remoteComputer, path, IconTypes.RegistryKey, false);
                case "wmi":
                    return new WMIObject(remoteComputer, path, false);
                case "share":
                    return new ShareObject(remoteComputer, path);
                default:
                    return new PrinterObject(remoteComputer, path, IconTypes.Printer);
            }
        }

        /// <summary>
        /// A file path already carries the \\PC prefix, so its FullPath equals its Path. Registry,
        /// WMI, share and printer paths are relative and get \\PC\ added in front. The remote name
        /// works with or without leading backslashes: "\\PC" and "PC" both give \\PC\HKU\S-1-5-18.
        /// Name is the last path element, and a root such as "C:" or "HKLM" is its own name.
        /// </summary>
        [Theory]
        [InlineData("file", "", @"C:", @"C:", "C:")]
        [InlineData("file", "", @"C:\dir", @"C:\dir", "dir")]
        [InlineData("file", "PC", @"\\PC\C$", @"\\PC\C$", "C$")]
        [InlineData("file", "PC", @"\\PC\C$\dir", @"\\PC\C$\dir", "dir")]
        [InlineData("registry", "", @"HKLM", @"HKLM", "HKLM")]
        [InlineData("registry", "", @"HKLM\SOFTWARE\X", @"HKLM\SOFTWARE\X", "X")]
        [InlineData("registry", "PC", @"HKLM\SOFTWARE\X", @"\\PC\HKLM\SOFTWARE\X", "X")]
        [InlineData("registry", @"\\PC", @"HKU\S-1-5-18", @"\\PC\HKU\S-1-5-18", "S-1-5-18")]
        [InlineData("wmi", "", @"root\cimv2", @"root\cimv2", "cimv2")]
        [InlineData("wmi", "PC", @"root\cimv2", @"\\PC\root\cimv2", "cimv2")]
        [InlineData("share", "PC", "Data", @"\\PC\Data", "Data")]
        [InlineData("printer", "PC", "Laser", @"\\PC\Laser", "Laser")]
        public void FullPathAndName_LocalAndRemote(string kind, string remoteComputer, string path, string fullPath, string name)
        {
            ObjectBase obj = Create(kind, remoteComputer, path);

            Assert.Equal(fullPath, obj.FullPath);
            Assert.Equal(name, obj.Name);
        }

        /// <summary>
        /// The rename records StripLastPathElement(FullPath) + "\" + new name; after the path
        /// has changed the way RenameSubtree changes it, the undo handler must find the object by
        /// Path (files) or FullPath (registry keys), and the new name shows.
        /// </summary>
        [Theory]
        [InlineData("file", "", @"C:\old")]
        [InlineData("file", "", @"C:\a\old")]
        [InlineData("file", "PC", @"\\PC\C$\a\old")]
        [InlineData("registry", "", @"HKLM\old")]
        [InlineData("registry", "PC", @"HKLM\SOFTWARE\old")]
        public void Rename_UndoFindsTheRenamedObject(string kind, string remoteComputer, string path)
        {
            ObjectBase obj = Create(kind, remoteComputer, path);
            // The undo path is computed from FullPath before the change. For the remote key
            // HKLM\SOFTWARE\old on PC it is \\PC\HKLM\SOFTWARE\new.
            string undoPath = FileSystemHelpers.StripLastPathElement(obj.FullPath) + "\\new";

            // Only the relative Path is changed. FullPath and Name must follow it, so the same key
            // ends up at \\PC\HKLM\SOFTWARE\new with the name "new".
            obj.Path = FileSystemHelpers.StripLastPathElement(obj.Path) + "\\new";

            Assert.Equal(undoPath, kind == "file" ? obj.Path : obj.FullPath);
            Assert.Equal("new", obj.Name);
        }

        [Fact]
        public void RegistryObject_PathChangeMovesTheKey()
        {
            var key = new RegistryObject("", @"HKLM\SOFTWARE\old", IconTypes.RegistryKey, false);
            // The key object is captured before the change so the test can tell whether it was
            // replaced or modified in place.
            HKRegistryKey before = key.Key;

            key.Path = @"HKCU\SOFTWARE\new";

            // Setting Path produces a new HKRegistryKey whose hive comes from the new path, here
            // HKCU instead of HKLM.
            Assert.NotSame(before, key.Key);
            Assert.Equal("HKCU", key.Key.HiveName);
        }

        [Theory]
        [InlineData("", "HKCR,HKCU,HKLM,HKU,HKCC")]
        [InlineData("PC", "HKLM,HKU")]
        public void RegistryRoots_AreTheHivesOfTheComputer(string remoteComputer, string hives)
        {
            // The local computer offers five hives, while a remote one offers only HKLM and HKU,
            // and in that order.
            var roots = RegistryObject.GetRootObjects(remoteComputer);

            Assert.Equal(hives, string.Join(",", roots.Select(root => root.Name)));
            Assert.All(roots, root =>
            {
                Assert.True(root.IsRootObject && root.IsContainer);
                Assert.Equal(IconTypes.RegistryHive, root.IconType);
                Assert.Equal(ObjectTypes.Registry, root.ObjectType);
            });
        }

        /// <summary>
        /// The local computer's node carries the name the saved selection starts with,
        /// and no computer name, so it is neither saved nor removable. (Its children are not
        /// read here: VirtualObject.Children names App.)
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("")]
        public void LocalComputerNode_IsNamedForTheSavedSelection(string computer)
        {
            // Null and empty are both treated as the local computer.
            VirtualObject node = SystemExplorer.NewComputerNode(computer, false);

            Assert.Equal(Strings.SystemExplorerTreeView_Node_ComputerLocal, node.Name);
            Assert.Equal(IconTypes.Computer, node.IconType);
            Assert.True(node.IsVirtual && node.IsRootObject && node.IsContainer);
            Assert.True(string.IsNullOrEmpty(node.RemoteComputer));
        }

        /// <summary>
        /// Only the backslash separates elements, so "dir/sub" stays whole. A drive root such as
        /// C:\ is returned as it is, and null gives an empty string.
        /// </summary>
        [Theory]
        [InlineData(null, "")]
        [InlineData(@"C:\Programme", "Programme")]
        [InlineData(@"C:\dir\file.ext", "file.ext")]
        [InlineData("file.ext", "file.ext")]
        [InlineData(@"C:\", @"C:\")]
        [InlineData(@"C:\dir/sub", "dir/sub")]
        public void GetLastPathElement(string path, string expected)
        {
            Assert.Equal(expected, FileSystemHelpers.GetLastPathElement(path));
        }

        /// <summary>
        /// "C:\Programme" strips to "C:" with no trailing backslash. "C:\" and a bare file name
        /// both strip to empty, and the share \\PC\C$ strips to the server \\PC.
        /// </summary>
        [Theory]
        [InlineData(null, "")]
        [InlineData(@"C:\Programme\Tools", @"C:\Programme")]
        [InlineData(@"C:\Programme", "C:")]
        [InlineData(@"C:\", "")]
        [InlineData("file.ext", "")]
        [InlineData(@"\\PC\C$\dir", @"\\PC\C$")]
        [InlineData(@"\\PC\C$", @"\\PC")]
        public void StripLastPathElement(string path, string expected)
        {
            Assert.Equal(expected, FileSystemHelpers.StripLastPathElement(path));
        }

        [Theory]
        [InlineData(null, "file.ext")]
        [InlineData("", "file.ext")]
        [InlineData("Shown", "Shown")]
        public void SystemExplorerObject_DisplayNameFallsBackToTheLastPathElement(string displayName, string expected)
        {
            // The fallback takes the last element of the object path, "file.ext", not of the
            // longer tree path given as the third argument.
            var seo = new SystemExplorerObject(ObjectTypes.Filesystem, @"C:\dir\file.ext", @"Local Computer\File system\C:\dir\file.ext", displayName, false, false, false, false, null);

            Assert.Equal(expected, seo.DisplayName);
        }

        /// <summary>
        /// Hive names are matched without regard to case, and the long HKEY_ forms map to the short
        /// names. A null computer is treated the same as an empty one, that is, as local.
        /// </summary>
        [Theory]
        [InlineData("", "HKLM", "HKLM")]
        [InlineData("", "hkey_local_machine", "HKLM")]
        [InlineData("", "HKCR", "HKCR")]
        [InlineData("", "HKEY_CLASSES_ROOT", "HKCR")]
        [InlineData("", "hku", "HKU")]
        [InlineData("", "HKEY_USERS", "HKU")]
        [InlineData("", "HKCU", "HKCU")]
        [InlineData("", "HKEY_CURRENT_USER", "HKCU")]
        [InlineData("", "HKCC", "HKCC")]
        [InlineData("", "HKEY_CURRENT_CONFIG", "HKCC")]
        [InlineData(null, "HKLM", "HKLM")]
        [InlineData("PC", "HKEY_LOCAL_MACHINE", "HKLM")]
        [InlineData("PC", "HKU", "HKU")]
        public void HKRegistryKey_AcceptsHiveNames(string remoteComputer, string hiveName, string shortName)
        {
            Assert.Equal(shortName, new HKRegistryKey(remoteComputer, hiveName, @"SOFTWARE\X").HiveName);
        }

        /// <summary>
        /// HKPD is refused even locally. A remote computer refuses HKCU, HKCR and HKCC in both
        /// their short and long forms.
        /// </summary>
        [Theory]
        [InlineData("", "HKPD")]
        [InlineData("PC", "HKCU")]
        [InlineData("PC", "HKEY_CLASSES_ROOT")]
        [InlineData("PC", "HKCC")]
        public void HKRegistryKey_RefusesOtherHives(string remoteComputer, string hiveName)
        {
            Assert.Throws<ArgumentException>(() => new HKRegistryKey(remoteComputer, hiveName, ""));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        public void HKRegistryKey_NeedsAHiveName(string hiveName)
        {
            // An empty hive name raises ArgumentNullException just as null does, not
            // ArgumentException.
            Assert.Throws<ArgumentNullException>(() => new HKRegistryKey("", hiveName, ""));
        }
    }
}
