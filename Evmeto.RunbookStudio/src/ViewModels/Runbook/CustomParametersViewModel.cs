/*
 * Edits a parameterized activity's extra parameter text, seeding it from the parent and writing
 * every later change back to the parent.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class CustomParametersViewModel : GroupViewModel
    {
        private string _additionalParameters;

        public CustomParametersViewModel(IParameterizedActivityViewModel parent, IMessageService messageService)
            : base(messageService, "Additional Parameters")
        {
            Ensure.Any.IsNotNull(parent, nameof(parent));

            Icon = Glyphs.CodeLarge;
            // Seeded before the binding, so the first value BindTo pushes back is the parent's own
            // value.
            AdditionalParameters = parent.AdditionalParameters;

            this
            .WhenAnyValue(x => x.AdditionalParameters)
            .BindTo(parent, x => x.AdditionalParameters);            
        }

        public string AdditionalParameters
        {
            get => _additionalParameters;
            set => this.RaiseAndSetIfChanged(ref _additionalParameters, value);
        }
    }
}
