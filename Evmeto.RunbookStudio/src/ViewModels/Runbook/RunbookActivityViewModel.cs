/*
 * Wraps an activity that invokes another runbook, exposing the invoked command's parameters and
 * choosing a default link type from its declared output types. The parameters are cached as an
 * observable cache keyed by parameter Id, and this class disposes that cache.
 */
using System.Linq;
using System.Reactive.Disposables;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public sealed class RunbookActivityViewModel : ParameterizedActivityViewModelBase, IRunbookActivityViewModel
    {
        readonly IViewModelFactory _viewModelFactory;

        public RunbookActivityViewModel(IGraphicalRunbookViewModel runbook, InvokeRunbookActivity model, IMessageService messageService, IViewModelFactory viewModelFactory)
            : base(runbook, model, messageService)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            Icon = runbook.GetIconUrl(this);
            // The tooltip uses the RunbookName of the runbook passed in, while Name comes from the
            // invoked command.
            IconToolTip = runbook.RunbookName;

            // Keyed by Id, so a parameter is identified by its Id in the cache, whatever its
            // position in the source list.
            Parameters = Model.ActivityType.Parameters.AsObservableChangeSet(x => x.Id).AsObservableCache(true);
        }

        /// <summary>
        /// Read from the model each time, so it follows any change to the activity type's command
        /// name.
        /// </summary>
        public override string Name => Model.ActivityType.CommandName;

        public InvokeRunbookActivity Model => base.Model as InvokeRunbookActivity;

        public override IRunbookStudioScreen CreateTaskScreen()
        {
            return _viewModelFactory.CreateTaskViewModel(this);
        }

        /// <summary>
        /// A called runbook with no output types gets a sequence link by default; one or more output
        /// types give a pipeline link.
        /// </summary>
        public override LinkType GetDefaultLinkType()
        {
            return Model.ActivityType.OutputTypes.Any() ? LinkType.Pipeline : LinkType.Sequence;
        }

        protected override void Dispose(bool isDisposing)
        {
            // The parameter cache is disposed only when disposing is true.
            if (isDisposing)
                Parameters.Dispose();

            base.Dispose(isDisposing);
        }
    }
}
