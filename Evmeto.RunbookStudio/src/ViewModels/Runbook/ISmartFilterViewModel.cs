using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// One filter row in a smart activity; dispose it when the row is removed.
    /// </summary>
    public interface ISmartFilterViewModel : IDisposable
    {
        /// <summary>
        /// Delete filter command
        /// </summary>
        ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Delete { get; }

        string Description { get; }
        string Name { get; }

        /// <summary>
        /// List of data sources that this filter can apply to
        /// </summary>
        ReadOnlyObservableCollection<DataSourceType> DataSources { get; }

        /// <summary>
        /// List of filters that can be applied 
        /// </summary>
        ReadOnlyObservableCollection<SmartFilter> Filters { get; }

        /// <summary>
        /// List of operations that can be applied. These are localized names for items in the Relations enum.
        /// Key is the Relation name, Value is the localized text
        /// </summary>
        ReadOnlyObservableCollection<KeyValuePair<Relations, string>> Operations { get; }
        /// <summary>
        /// Designer for the data source of this filter, which depends on the selected
        /// DataSourceType.
        /// </summary>
        IDataSourceViewModel DataSourceDesigner { get; }

        /// <summary>
        /// Selected DataSourceType of the filter. 
        /// </summary>
        DataSourceType? DataSourceType { get; set; }
        /// <summary>
        /// Chosen relation; its key must be one of the items in Operations.
        /// </summary>
        Relations SelectedOperation { get; set; }

        /// <summary>
        /// Selected filter for the filter entry
        /// </summary>
        SmartFilter SelectedFilter { get; set; }

        /// <summary>
        /// Whether to show the filter entry in full detail, or just a summary
        /// Has no effect on saved data
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// Gets the actual value being filtered on
        /// </summary>
        FilterValue Value { get; }
    }
}
