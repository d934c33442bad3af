namespace Evmeto.Azure.GraphRunbook.Model.ExecutableView
{
    /// <summary>
    /// Activity that does nothing itself and only joins links together.
    /// </summary>
    public interface IJunctionActivity : IActivity, ICheckpointable
    {
    }
}
