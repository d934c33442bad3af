namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// Represents a property that will be displayed in the parameters panel of a runbook designer for
    /// every activity, like the search parameters in a smart activity.
    /// </summary>
    public interface ISmartPropertyViewModel
    {
        /// <summary>
        /// Gets the Unique Id of the property
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the description of the property to display
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets a value indicating whether the user must provide a value for this parameter
        /// </summary>
        bool IsMandatory { get; }

        /// <summary>
        /// Gets the label for the parameter.
        /// </summary>
        string Label { get; }

        /// <summary>
        /// Gets or sets the value of the parameter 
        /// </summary>
        object Value { get; set; }
    }
}
