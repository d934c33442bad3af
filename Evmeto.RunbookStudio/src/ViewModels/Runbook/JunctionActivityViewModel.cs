using System.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class JunctionActivityViewModel : ActivityViewModelBase
    {
        private readonly IViewModelFactory _viewModelFactory;

        public JunctionActivityViewModel(IGraphicalRunbookViewModel runbook, JunctionActivity model, IMessageService messageService, IViewModelFactory viewModelFactory)
            : base(runbook, model, messageService)
        {
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
        }

        public override string Name => "Junction";

        /// <summary>
        /// Yields null if the underlying model is not a JunctionActivity.
        /// </summary>
        public new JunctionActivity Model => base.Model as JunctionActivity;

        public override IRunbookStudioScreen CreateTaskScreen()
        {
            return _viewModelFactory.CreateTaskViewModel(this);
        }

        public override LinkType GetDefaultLinkType()
        {
            // A junction defaults to pipeline links as soon as any incoming link is a pipeline;
            // otherwise, including when it has no incoming links, it uses a sequence
            // link.
            var hasPipelineLink = GetIncomingLinks().Any(link => link.LinkType == LinkType.Pipeline);

            return hasPipelineLink ? LinkType.Pipeline : LinkType.Sequence;
        }
    }
}
