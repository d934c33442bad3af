/*
 * Activity defined by begin, process and end script sections, with checkpoint, loop and exception
 * settings.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IWorkflowScriptActivity: IActivity, ICheckpointable, ILoopable, IExceptionHandling
    {
        string Begin { get; }
        string Process { get; }
        string End { get; }
    }
}
