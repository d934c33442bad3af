/*
 * Activity that runs a script block, with parameters, checkpoint and loop settings.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface IInlineScriptActivity: IActivity, IParameterizable, ICheckpointable, ILoopable
    {
        string ScriptBlock { get; }
    }
}
