namespace Evmeto.RunbookStudio.Interfaces
{
    /// <summary>
    /// A screen of the program, such as a document, a pane or a task screen: it has a display
    /// name, is activated and deactivated, and can refuse to close.
    /// </summary>
    public interface IRunbookStudioScreen : IHaveDisplayName, IActivate, IDeactivate, IGuardClose
    {
    }
}
