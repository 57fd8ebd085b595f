/*
 * Code-behind that loads the SDEditorControl layout and passes focus from the owner lookup box to
 * its templated text field.
 */
using System.Windows;
using System.Windows.Controls;

namespace SetACL_Studio.ACLEditor.Views
{
    /// <summary>
    /// Interaction logic for SDEditorControl.xaml.
    /// </summary>
    public partial class SDEditorControl : UserControl
    {
        #region Constructor

        public SDEditorControl() {InitializeComponent();}

        #endregion

        private void Owner_GotFocus(object sender, RoutedEventArgs e)
        { //move focus from AutoCompleteBox to inner TextBox
            var autoCompleteBox = sender as AutoCompleteBox;
            if (autoCompleteBox == null) return;

            // The part is looked up by the name Text, and if the sender or part is missing, focus
            // stays put.
            var textBox = autoCompleteBox.Template.FindName("Text", autoCompleteBox) as TextBox;
            if (textBox != null) textBox.Focus();
        }
    }
}
