/*
 * Requires an activity output data source to name its activity, failing when ActivityName is null,
 * empty or whitespace.
 */
using FluentValidation;
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Validators
{
    public class ActivityOutputDataSourceValidator : AbstractValidator<ActivityOutputDataSource>
    {
        public ActivityOutputDataSourceValidator()
        {
            RuleFor(x => x.ActivityName)
                .NotEmpty()
                .WithMessage("You must select an activity.");
        }
    }
}
