/*
 * Contract for running a command for a CommandBehaviorBinding held in Behavior.
 */
namespace SetACL_Studio.Attached_Behaviors
{
    public interface IExecutionStrategy
    {
        CommandBehaviorBinding Behavior { get; set; }

        void Execute(object parameter);
    }
}
