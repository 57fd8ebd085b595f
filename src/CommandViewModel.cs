/*
 * Pairs a display name with a required command, so that a view can show the name and invoke the
 * command; the command is fixed once the object is built.
 */
namespace SetACL_Studio
{
    using System;
    using System.Windows.Input;

    public class CommandViewModel : ViewModelBase
    {
        public CommandViewModel(string displayName, ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            base.DisplayName = displayName;
            this.Command = command;
        }

        public ICommand Command { get; private set; }
    }
}
