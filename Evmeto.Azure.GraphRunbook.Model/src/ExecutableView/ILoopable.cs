/*
 * Loop exit condition text, plus a loop delay given as a value descriptor.
 */
namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    public interface ILoopable
    {
        string EffectiveLoopExitCondition { get; }
        IValueDescriptor LoopDelay { get; }
    }
}
