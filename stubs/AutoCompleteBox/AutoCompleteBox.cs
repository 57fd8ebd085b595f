/*
 * STAND-IN for the WPF Toolkit's AutoCompleteBox (System.Windows.Controls.AutoCompleteBox), which
 * cannot be had here. Written from its callers in this program: a text box (template part named
 * "Text") with a Text property and an ItemsSource whose entries starting with the typed text are
 * offered in a drop-down list. Only what the callers use is there.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows.Controls
{
    /// <summary>
    /// A text box that suggests the items of ItemsSource starting with the typed text.
    /// </summary>
    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox), new PropertyMetadata(null));

        private static readonly ControlTemplate _defaultTemplate = CreateDefaultTemplate();

        private TextBox _textBox;
        private Popup _popup;
        private ListBox _listBox;

        /// <summary>
        /// Set while the text is taken over from the list, so that this does not open the list again.
        /// </summary>
        private bool _settingTextFromList;

        public AutoCompleteBox()
        {
            Template = _defaultTemplate;
            Focusable = false;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// A TextBox named "Text" bound both ways to Text, and below it a popup with a list box.
        /// </summary>
        private static ControlTemplate CreateDefaultTemplate()
        {
            var textBox = new FrameworkElementFactory(typeof(TextBox), "Text");
            textBox.SetBinding(TextBox.TextProperty, new Binding("Text")
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            var listBox = new FrameworkElementFactory(typeof(ListBox), "Selector");
            listBox.SetValue(FrameworkElement.MaxHeightProperty, 200.0);

            var popup = new FrameworkElementFactory(typeof(Popup), "Popup");
            popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            popup.SetValue(Popup.StaysOpenProperty, false);
            popup.SetBinding(FrameworkElement.MinWidthProperty, new Binding("ActualWidth") { RelativeSource = RelativeSource.TemplatedParent });
            popup.AppendChild(listBox);

            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(textBox);
            grid.AppendChild(popup);

            return new ControlTemplate(typeof(AutoCompleteBox)) { VisualTree = grid };
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _textBox = GetTemplateChild("Text") as TextBox;
            _popup = GetTemplateChild("Popup") as Popup;
            _listBox = GetTemplateChild("Selector") as ListBox;

            if (_textBox == null || _popup == null || _listBox == null) return;

            _popup.PlacementTarget = _textBox;
            _textBox.TextChanged += TextBox_TextChanged;
            _textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            _listBox.PreviewMouseLeftButtonUp += (sender, e) => TakeSelectedItem();
            _listBox.PreviewKeyDown += ListBox_PreviewKeyDown;
        }

        /// <summary>
        /// Offers the items starting with the typed text (ignoring case), while the user types.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_settingTextFromList || !_textBox.IsKeyboardFocusWithin)
            {
                _popup.IsOpen = false;
                return;
            }

            string typed = _textBox.Text;
            var matches = new List<string>();
            if (!String.IsNullOrEmpty(typed) && ItemsSource != null)
            {
                foreach (object item in ItemsSource)
                {
                    if (item == null) continue;
                    string text = item.ToString();
                    if (text.StartsWith(typed, StringComparison.CurrentCultureIgnoreCase) && text != typed)
                    {
                        matches.Add(text);
                    }
                }
            }

            _listBox.ItemsSource = matches;
            _popup.IsOpen = matches.Count > 0;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!_popup.IsOpen) return;

            if (e.Key == Key.Down)
            {
                _listBox.SelectedIndex = 0;
                var item = _listBox.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                if (item != null) item.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                _popup.IsOpen = false;
                e.Handled = true;
            }
        }

        private void ListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                TakeSelectedItem();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                _popup.IsOpen = false;
                _textBox.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Puts the chosen suggestion into the text box and closes the list.
        /// </summary>
        private void TakeSelectedItem()
        {
            var selected = _listBox.SelectedItem as string;
            _popup.IsOpen = false;
            if (selected == null) return;

            _settingTextFromList = true;
            try
            {
                _textBox.Text = selected;
            }
            finally
            {
                _settingTextFromList = false;
            }
            _textBox.Focus();
            _textBox.CaretIndex = _textBox.Text.Length;
        }
    }
}
