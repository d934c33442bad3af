using DynamicData;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// Activity view model for a smart activity, holding its connection, filters, outputs and smart
    /// values.
    /// </summary>
    public interface ISmartActivityViewModel : IParameterizedActivityViewModel, ILoopableActivityViewModel
    {
        string ConnectionName { get; set; }
        ConnectionType ConnectionType { get; }
        string ConnectionTypeName { get; }
        /// <summary>
        /// Filters are keyed by a string, so each key appears at most once in the cache;
        /// FilterValues is an ordered list of the conditions the user entered.
        /// </summary>
        IObservableCache<SmartFilter, string> Filters { get; }
        IObservableList<FilterValue> FilterValues { get; }
   
        SmartActivity Model { get; }
        /// <summary>
        /// Outputs are keyed by a string in the same way as Filters.
        /// </summary>
        IObservableCache<SmartOutput, string> Outputs { get; }

        /// <summary>
        /// Reset command resets to default values
        /// </summary>
        ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Reset { get; } 

        /// <summary>
        /// Add a new filter condition
        /// </summary>
        void AddFilterCondition();

        /// <summary>
        /// Force a smart value id to the specified value
        /// </summary>
        void AssignSmartValue(string id, string value);

        /// <summary>
        /// Delete the specified filter
        /// </summary>
        bool DeleteFilter(FilterValue filterValue);

        /// <summary>
        /// Attempt to get the backing value of a smart value id
        /// </summary>
        bool TryGetSmartValue(string id, out string value);

        /// <summary>
        /// Delete all filter entries
        /// </summary>
        void DeleteAllFilters();

        /// <summary>
        /// Checks whether a filter condition is expanded in the UI
        /// </summary>
        bool IsExpanded(FilterValue filterValue);

        /// <summary>
        /// Mark a filter condition as expanded in the UI
        /// </summary>
        void MarkExpanded(FilterValue filterValue, bool isExpanded);
    }
}
