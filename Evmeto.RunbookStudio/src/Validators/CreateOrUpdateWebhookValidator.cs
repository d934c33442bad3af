/*
 * Validates the webhook add-or-update view model with FluentValidation. Each job parameter goes to
 * a nested validator. The name is checked for presence, length, characters and uniqueness, and the
 * expiry for presence, expired state and range. Every failure carries error code "Webhook" and the
 * view model as custom state.
 */
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Resources;
using Evmeto.RunbookStudio.ViewModels.Automation;
using FluentValidation;

using static Evmeto.RunbookStudio.Common.Extensions.StringExtensions;

namespace Evmeto.RunbookStudio.Validators
{
    public class CreateOrUpdateWebhookValidator : AbstractValidator<AddOrUpdateWebhookViewModel>
    {
        public const int MaxDescriptionLength = 512;

        public CreateOrUpdateWebhookValidator()
        {
            RuleForEach(x => x.Parameters)
                .SetValidator(new RunbookJobParameterValidator());

            RuleFor(x => x.WebhookName)
                .NotEmpty().WithState(x => x).WithErrorCode("Webhook").WithMessage(ErrorMessages.WebhookNameRequired);

            // Length 1–128 always applies. The pattern applies only to new webhooks with a name:
            // it rejects the listed symbols, and the lookbehind rejects a trailing whitespace
            // character, so "Deploy " fails.
            RuleFor(x => x.WebhookName)
                .Length(1, 128)
                .Matches("^[^\\<\\>\\*\\%\\&\\:\\\\\\?\\.\\+\\/]+(?<!\\s)$").When(x => x.IsNewWebhook && x.WebhookName.IsNotNullOrEmpty(), ApplyConditionTo.CurrentValidator)
                .WithErrorCode("Webhook").WithState(x => x)
                .WithMessage(ErrorMessages.InvalidAssetName);

            // Uniqueness comes from a flag already set on the view model. WithName makes the
            // failure appear under WebhookName.
            RuleFor(x => x)
                .Must(x => x.IsWebookNameUnique).When(x => x.IsNewWebhook && x.WebhookName.IsNotNullOrEmpty(), ApplyConditionTo.CurrentValidator)
                .WithName("WebhookName").WithState(x => x).WithErrorCode("Webhook")
                .WithMessage(ErrorMessages.UniqueNameRequired);

            RuleFor(x => x)
                .Must(x => !x.IsExpired).WithState(x => x).WithErrorCode("Webhook").WithName("ExpiryTime")
                .WithMessage(x => "The webhook has expired and cannot be updated.");

            RuleFor(x => x.ExpiryTime)
                .NotEmpty()
                .WithState(x => x)
                .WithName("ExpiryTime")
                .WithErrorCode("Webhook")
                .WithMessage("You must provide a valid expiration.");

            RuleFor(x => x)
                .Custom((viewModel, context) =>
                {
                    var minValue = Limits.MinWebhookExpiryTime;
                    var maxValue = Limits.MaxWebhookExpiryTime;

                    // A null expiry also fails here, so a missing expiry gives two failures. An
                    // expired webhook skips this range check and reports only the expired message.
                    if (!viewModel.ExpiryTime.HasValue ||
                        minValue > viewModel.ExpiryTime ||
                        viewModel.ExpiryTime > maxValue)
                    {
                        var errorMessage = $"Expiration date must be between {minValue:G} UTC and {maxValue:G} UTC.";

                        var error = new FluentValidation.Results.ValidationFailure("ExpiryTime", errorMessage) {
                            ErrorCode = "Webhook",
                            CustomState = viewModel
                        };

                        context.AddFailure(error);
                    }
                }).When(x => x?.IsExpired == false);
        }
    }
}
