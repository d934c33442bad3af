using System.Reactive;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// Represents a parameter for a runbook
    /// </summary>
    public interface IRunbookParameterViewModel
    {
        /// <summary>
        /// The unique ID of the parameter
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the name of the parameter
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the description of the parameter
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the .Net type of the property
        /// </summary>
        string TypeName { get; }

        /// <summary>
        /// Gets a value indicating whether the parameter is mandatory when the runbook is executed
        /// </summary>
        bool IsRequired { get; }

        /// <summary>
        /// Gets the position of the parameter in the list of parameters
        /// </summary>
        int Position { get; }

        /// <summary>
        /// Gets the command to delete the parameter
        /// </summary>
        ReactiveCommand<Unit, Unit> Delete { get; }

        /// <summary>
        /// Gets the command to display the edit dialog for the parameter
        /// </summary>
        ReactiveCommand<Unit, Unit> Update { get; }
    }
}
