/*
 * Whether the error bar is shown, and its text.
 */
namespace SetACL_Studio.Models
{
    public class ErrorDisplayInformation
    {
        public ErrorDisplayInformation(bool visible, string text)
        {
            Visible = visible;
            Text = text;
        }

        public bool Visible { get; private set; }

        public string Text { get; private set; }
    }
}
