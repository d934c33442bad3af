/*
 * Checks that a credential asset has a name and a user name, and that its name clashes with no
 * entry in the Credentials list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Resources;

namespace Evmeto.RunbookStudio.Validators
{
    using FluentValidation;

    public class CredentialValidator: AbstractValidator<CredentialAsset>
    {
        /// <summary>
        /// Starts empty, so the uniqueness rule accepts every name until entries are added here.
        /// </summary>
        public List<CredentialAsset> Credentials { get; }

        public CredentialValidator()
        {
            Credentials = new List<CredentialAsset>();
                        
            RuleFor(x => x.Name)
                .NotEmpty()
                .WithMessage(ErrorMessages.CredentialNameRequired);

            RuleFor(x => x.UserName)
                .NotEmpty()
                .WithMessage(ErrorMessages.UserNameRequired);

            // The comparison ignores case: a new "Prod" clashes with an existing "prod".
            RuleFor(x => x.Name)
                .Must(x => Credentials.All(y => !y.Name.Equals(x, StringComparison.OrdinalIgnoreCase)))
                .WithMessage(ErrorMessages.UniqueCredentialNameRequired);
        }
    }
}
