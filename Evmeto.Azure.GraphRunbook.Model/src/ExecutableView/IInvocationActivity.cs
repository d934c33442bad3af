/*
 * Activity that invokes a command or a runbook, with parameter, checkpoint, loop and exception
 * settings.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IInvocationActivity : IActivity, IParameterizable, ICheckpointable, ILoopable, IExceptionHandling
    {
        IInvocationActivityType InvocationActivityType { get; }
    }
}
