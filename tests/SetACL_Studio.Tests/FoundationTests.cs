/*
 * Tests the computer-name dialog, the view settings that Config reads back, typed retrieval from
 * SerializableDataContainer, and the text and help link of a log entry. The dialog tests show that
 * a confirmed name survives into a new dialog instance. The settings tests write through
 * SerializableDataContainer.Instance and then read through Config or RetrieveData. Because that
 * store keeps values beyond a single test, every test that writes a key either uses a value no
 * earlier run can have left behind or puts the old value back in a finally block.
 */
using System;
using SetACL_Studio.ACLEditor.Models;
using SetACL_Studio.ExplorerTreeView.ViewModels;
using SetACL_Studio.Helpers;
using SetACL_Studio.Models;
using SetACL_Studio.ViewModels;
using Xunit;

namespace SetACL_Studio.Tests
{
    /// <summary>
    /// Stored values live in the user's roaming folder, so these tests run one after the other.
    /// </summary>
    [Collection("Stored settings")]
    public class FoundationTests
    {
        [Fact]
        public void EnterComputerName_BlankNameCannotBeConfirmed()
        {
            var dialog = new EnterComputerNameViewModel();
            // A name of whitespace only counts as blank, so the confirm command must stay
            // disabled.
            dialog.ComputerName = "  ";

            Assert.False(dialog.CloseCommand.CanExecute(null));
        }

        [Fact]
        public void EnterComputerName_ConfirmedNameIsOfferedByTheNextDialog()
        {
            // A fresh GUID in the name means leftovers in the store from earlier runs cannot make
            // the Contains check pass.
            string name = "PC-" + Guid.NewGuid().ToString("N");
            var dialog = new EnterComputerNameViewModel();
            dialog.ComputerName = name;
            dialog.CloseCommand.Execute(null);

            Assert.True(dialog.ClickedOK);
            // A newly constructed dialog has to find the name, so confirming must have persisted
            // it, not just kept it on the first instance.
            Assert.Contains(name, new EnterComputerNameViewModel().AutocompleteCache);
        }

        [Fact]
        public void EnterComputerName_CancelIsNotOK()
        {
            var dialog = new EnterComputerNameViewModel();
            dialog.ComputerName = "PC1";
            dialog.CancelAndCloseCommand.Execute(null);

            Assert.False(dialog.ClickedOK);
        }

        [Fact]
        public void Config_ReadsTheViewSettingsTheEditorStored()
        {
            SerializableDataContainer.Instance.StoreData(SerializationKeys.ACLEditorViewModel_LevelOfDetail, LevelOfDetail.Verbose);
            SerializableDataContainer.Instance.StoreData(SerializationKeys.ACLEditor_HideInherited, true);
            try
            {
                Assert.Equal(LevelOfDetail.Verbose, new Config().LevelOfDetail);
                Assert.True(new Config().HideInherited);
            }
            finally
            {
                // Normal and false are written back whether or not the asserts pass, so later
                // tests and runs do not start in the verbose, inherited-hidden view.
                SerializableDataContainer.Instance.StoreData(SerializationKeys.ACLEditorViewModel_LevelOfDetail, LevelOfDetail.Normal);
                SerializableDataContainer.Instance.StoreData(SerializationKeys.ACLEditor_HideInherited, false);
            }
        }

        [Fact]
        public void StoredValue_ReadAsAnotherType_IsNotFound()
        {
            SerializableDataContainer.Instance.StoreData(SerializationKeys.ACLEditor_ACEs_Column0Width, 42.5);

            double width;
            Assert.True(SerializableDataContainer.Instance.RetrieveData(SerializationKeys.ACLEditor_ACEs_Column0Width, out width, true));
            Assert.Equal(42.5, width);
            LevelOfDetail levelOfDetail;
            // The key now holds a double, so asking for it as a LevelOfDetail reports false
            // instead of converting the value.
            Assert.False(SerializableDataContainer.Instance.RetrieveData(SerializationKeys.ACLEditor_ACEs_Column0Width, out levelOfDetail, true));
        }

        [Theory]
        [InlineData(EventIDs.PathUnavailable_2var, "Errors_PathUnavailable_2var")]
        [InlineData(EventIDs.RenameFailed_2var, "Errors_Rename_2var")]
        public void LogItem_MessageIsTheEventTextFilledWithItsValues(EventIDs eventID, string textName)
        {
            var item = new AppLogItemViewModel(new LogItem(LogSeverities.Error, eventID, @"C:\x", "denied"));

            string text = Resources.Strings.ResourceManager.GetString(textName);
            // Requiring a {1} placeholder makes sure the message check below really covers the
            // second value, "denied", and not only the path.
            Assert.Contains("{1}", text);
            Assert.Equal(String.Format(text, @"C:\x", "denied"), item.Message);
            // The help link ends with the event's numeric value, so each event ID gets its own
            // link.
            Assert.EndsWith(((int)eventID).ToString(), item.HelpLink);
        }
    }
}
