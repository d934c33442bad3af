/*
 * Checks a junction's links with four independent rules, each registered on the whole activity and
 * reporting through the context's AddWarning or AddError with the activity attached. Missing
 * incoming or outgoing links, and an outgoing pipeline link without an incoming one, are reported
 * as warnings; more than one incoming pipeline link is reported as an error. The rules run in
 * registration order, but none reads another's result.
 */
using System.Linq;
using FluentValidation;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators
{
    public class JunctionActivityValidator : AbstractActivityValidator<JunctionActivity>
    {
        public JunctionActivityValidator()
        {
            RuleFor(x => x).Custom(MustHaveOneOrMoreIncomingLinks);
            RuleFor(x => x).Custom(MustHaveOneOrMoreOutgoingLinks);
            RuleFor(x => x).Custom(MustHaveZeroOrOneIncomingPipelineLinks);
            RuleFor(x => x).Custom(MustNotHaveOutgoingPipelineLinkWithoutIncomingPipelineLink);
        }

        private static void MustHaveOneOrMoreIncomingLinks(JunctionActivity activity, ValidationContext<JunctionActivity> validationContext)
        {
            if (!activity.IncomingLinks.Any())
            {
                validationContext.AddWarning("Junction should have incoming link(s).", activity);
            }
        }

        private static void MustHaveOneOrMoreOutgoingLinks(JunctionActivity activity, ValidationContext<JunctionActivity> validationContext)
        {
            if (!activity.OutgoingLinks.Any())
            {
                validationContext.AddWarning("Junction should have outgoing link(s).", activity);
            }
        }

        private static void MustHaveZeroOrOneIncomingPipelineLinks(JunctionActivity activity, ValidationContext<JunctionActivity> validationContext)
        {
            var incomingPipelineLinkCount = activity.IncomingLinks.Count(x => x.LinkType == LinkType.Pipeline);

            // Only pipeline links are counted: two incoming pipeline links plus three other links
            // give a count of 2, which fails, while one pipeline link and any number of others
            // pass.
            if (incomingPipelineLinkCount <= 1)
            {
                return;
            }

            validationContext.AddError("Junction should have zero or one incoming pipeline link(s).", activity);
        }

        private static void MustNotHaveOutgoingPipelineLinkWithoutIncomingPipelineLink(JunctionActivity activity, ValidationContext<JunctionActivity> validationContext)
        {
            var incomingPipelineLinks = activity.IncomingLinks.Where(x => x.LinkType == LinkType.Pipeline).ToList();
            var outgoingPipelineLinks = activity.OutgoingLinks.Where(x => x.LinkType == LinkType.Pipeline).ToList();

            // Any incoming pipeline link settles the rule, so the outgoing list matters only at
            // zero incoming; zero incoming with one outgoing pipeline link warns.
            if (incomingPipelineLinks.Any())
            {
                return;
            }

            if (outgoingPipelineLinks.Any())
            {
                validationContext.AddWarning("Junction without incoming pipeline link should not have outgoing pipeline link.", activity);
            }
        }
    }
}
