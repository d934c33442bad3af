/*
 * Adds parameter handling on top of the loop support. The custom parameter text and the
 * exceptions-to-errors flag are kept in sync with the ParameterizedActivity model. Each
 * parameter's data source is stored in the model's Parameters dictionary by id, and an absent
 * entry reads back as a NullDataSource. Expansion state for each parameter is kept only in this
 * view model. Renames of runbook parameters and activities first update matching parameter data
 * sources in place, then pass on to the loop base, which updates the exit condition.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive.Linq;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    /// <summary>
    /// Base class for Activity view models
    /// </summary>
    public abstract class ParameterizedActivityViewModelBase : LoopableActivityViewModelBase, IParameterizedActivityViewModel
    {
        /// <summary>
        /// Ids that were never marked count as collapsed in IsExpanded.
        /// </summary>
        private readonly Dictionary<string, bool> _expandedParameters = new Dictionary<string, bool>();
        private string _additionalParameters;

        protected ParameterizedActivityViewModelBase(IGraphicalRunbookViewModel runbook, ParameterizedActivity model, IMessageService messageService)
            : base(runbook, model, messageService)
        {
            // Same pattern as the loop base: copy the values quietly, then skip the first emission
            // so the model is not rewritten.
            using (SuppressChangeNotifications())
            {
                AdditionalParameters = Model.CustomParameters;
                ExceptionsToErrors = Model.ExceptionsToErrors;
            }

            this.WhenAnyValue(x => x.AdditionalParameters)
                .Skip(1)
                .BindTo(model, x => x.CustomParameters);

            this.WhenAnyValue(x => x.ExceptionsToErrors)
                .Skip(1)
                .BindTo(model, x => x.ExceptionsToErrors);
        }

        public string AdditionalParameters
        {
            get => _additionalParameters;
            set => this.RaiseAndSetIfChanged(ref _additionalParameters, value);
        }

        /// <summary>
        /// For an id with no stored entry, a new NullDataSource is returned instead of null.
        /// </summary>
        public IDataSource GetParameterValue(string id)
        {
            TryGetParameterValue(id, out var dataSource);

            return dataSource;
        }

        public bool IsConfigured(string id)
        {
            return Model.Parameters.ContainsKey(id);
        }

        public bool IsExpanded(Parameter parameter)
        {
            Ensure.Any.IsNotNull(parameter, nameof(parameter));

            return _expandedParameters.TryGetValue(parameter.Id, out var isExpanded) && isExpanded;
        }

        public void MarkExpanded(Parameter parameter, bool isExpanded)
        {
            Ensure.Any.IsNotNull(parameter, nameof(parameter));
            _expandedParameters[parameter.Id] = isExpanded;
        }

        public new ParameterizedActivity Model => base.Model as ParameterizedActivity;

        /// <summary>
        /// Derived classes must assign this before either rename method runs, because both
        /// enumerate its Items.
        /// </summary>
        public IObservableCache<Parameter, string> Parameters { get; protected set; }

        /// <summary>
        /// Storing null or a NullDataSource removes the entry, so "absent" and "null source" mean
        /// the same thing. The activity is marked changed even when there was nothing to remove.
        /// </summary>
        public void SetParameterValue(string id, IDataSource dataSource)
        {
            if (dataSource == null || dataSource is NullDataSource)
            {
                Model.Parameters.Remove(id);
            }
            else
            {
                Model.Parameters[id] = dataSource;
            }

            MarkChanged(true);
        }

        /// <summary>
        /// On a miss, value is set to a NullDataSource, never to null.
        /// </summary>
        public bool TryGetParameterValue(string id, out IDataSource value)
        {
            if (Model.Parameters.TryGetValue(id, out value))
            {
                return true;
            }

            value = new NullDataSource();

            return false;
        }

        /// <summary>
        /// Only ids present in Parameters are examined. A RunbookParameterDataSource is renamed in
        /// place, with no replacement object, when its name equals oldName exactly, case included.
        /// A null ParameterName is treated as empty and never matches a non-empty oldName.
        /// </summary>
        public override void RunbookParameterNameChanged(string oldName, string newName)
        {
            Ensure.Any.IsNotNull(oldName, nameof(oldName));
            Ensure.Any.IsNotNull(newName, nameof(newName));

            foreach (var parameter in Parameters.Items)
            {
                if (TryGetParameterValue(parameter.Id, out var dataSource) &&
                    dataSource is RunbookParameterDataSource runbookParameterDataSource)
                {
                    var parameterName = runbookParameterDataSource.ParameterName ?? string.Empty;

                    if (parameterName.Equals(oldName, StringComparison.CurrentCulture))
                    {
                        runbookParameterDataSource.ParameterName = newName;
                    }
                }
            }

            base.RunbookParameterNameChanged(oldName, newName);
        }

        public override void ActivityNameChanged(string oldName, string newName)
        {
            // A null oldName becomes empty, so it matches data sources whose ActivityName is null
            // or empty. Those data sources then receive newName as given, while the base receives
            // newName with null replaced by empty.
            oldName = oldName ?? string.Empty;

            foreach (var parameter in Parameters.Items)
            {
                if (TryGetParameterValue(parameter.Id, out var dataSource) &&
                    dataSource is ActivityOutputDataSource activityOutputDataSource)
                {
                    var activityName = activityOutputDataSource.ActivityName ?? string.Empty;

                    if (activityName.Equals(oldName, StringComparison.CurrentCulture))
                    {
                        activityOutputDataSource.ActivityName = newName;
                    }
                }
            }

            base.ActivityNameChanged(oldName, newName ?? string.Empty);
        }
    }
}
