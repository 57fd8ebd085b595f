/*
 * Two IExecutionStrategy implementations that run the target of a CommandBehaviorBinding. The
 * first calls the binding's ICommand using the binding's own CommandParameter. The second passes
 * the Execute argument to the binding's Action. Behavior has to be assigned before Execute is
 * called.
 */
using System;
using System.Windows;

namespace SetACL_Studio.Attached_Behaviors
{
    /// <summary>
    /// Implementation of the IExecutionStrategy interface - 
    /// used to execute ICommands on a CommandBehaviorBinding.
    /// </summary>
    public class CommandExecutionStrategy : IExecutionStrategy
    {
        public CommandBehaviorBinding Behavior { get; set; }

        /// <summary>
        /// The parameter argument is ignored here; Behavior.CommandParameter is used instead, and
        /// when CanExecute returns false nothing runs and no error is raised.
        /// </summary>
        public void Execute(object parameter)
        {
            if (Behavior == null)
                throw new InvalidOperationException("Behavior property cannot be null when executing a strategy");

            // Execute the command if we can
            if (Behavior.Command.CanExecute(Behavior.CommandParameter))
                Behavior.Command.Execute(Behavior.CommandParameter);
        }
    }

    /// <summary>
    /// Implementation of the IExecutionStrategy interface - 
    /// used to execute Actions on a CommandBehaviorBinding.
    /// </summary>
    public class ActionExecutionStrategy : IExecutionStrategy
    {
        public CommandBehaviorBinding Behavior { get; set; }

        public void Execute(object parameter)
        {
            // Unlike the command strategy, this one forwards the caller's parameter to the Action.
            Behavior.Action(parameter);    // Simply execute the action on the command
        }
    }
}
