/*
 * An activity with parameters held in a DynamicData cache keyed by string id. Values are
 * IDataSource objects read, tried and set by id. Expanded state is tracked per Parameter model.
 */
using DynamicData;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public interface IParameterizedActivityViewModel : ILoopableActivityViewModel
    {
        /// <summary>
        /// Hides the inherited Activity Model. Through this interface it yields
        /// ParameterizedActivity, while through IActivityViewModel the inherited member applies.
        /// </summary>
        ParameterizedActivity Model { get; }
        string AdditionalParameters { get; set; }
        IObservableCache<Parameter, string> Parameters { get; }

        IDataSource GetParameterValue(string id);

        /// <summary>
        /// Returns false when no value is found, giving the result through the out argument instead
        /// of the return value.
        /// </summary>
        bool TryGetParameterValue(string id, out IDataSource value);

        void SetParameterValue(string id, IDataSource dataSource);

        bool IsConfigured(string id);

        void MarkExpanded(Parameter parameter, bool isExpanded);

        bool IsExpanded(Parameter parameter);
    }
}
