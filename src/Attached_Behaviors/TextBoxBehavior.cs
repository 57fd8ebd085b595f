/*
 * Attached property that, when set true on a TextBox, focuses it and selects all its text each
 * time it becomes visible; setting it false detaches that handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace SetACL_Studio.Attached_Behaviors
{
  internal class TextBoxBehavior
  {
    #region EditableTreeViewItemProperty
    public static readonly DependencyProperty EditableTreeViewItemProperty = DependencyProperty.RegisterAttached(
        "EditableTreeViewItem", typeof(bool), typeof(TextBoxBehavior), new UIPropertyMetadata(false, OnEditableTreeViewItem));

    public static bool GetEditableTreeViewItem(TextBox textBox)
    {
      return (bool)textBox.GetValue(EditableTreeViewItemProperty);
    }

    public static void SetEditableTreeViewItem(TextBox textBox, bool value)
    {
      textBox.SetValue(EditableTreeViewItemProperty, value);
    }

    /// <summary>
    /// Ignores targets that are not TextBoxes, so attaching the property elsewhere has no effect.
    /// </summary>
    static void OnEditableTreeViewItem(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      TextBox textBox = sender as TextBox;
      if (textBox == null) return;

      // Unsubscribing on false keeps the handler from firing after the behavior is turned off.
      if ((bool)e.NewValue)
        textBox.IsVisibleChanged += OnIsVisibleChanged;
      else
        textBox.IsVisibleChanged -= OnIsVisibleChanged;
    }

    static void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      TextBox textBox = sender as TextBox;
      if (textBox == null) return;

      // Only the change to visible acts; hiding leaves focus and selection alone.
      if (textBox.IsVisible)
      {
        textBox.Focus();
        textBox.SelectAll();
      }
    }
    #endregion
  }
}
