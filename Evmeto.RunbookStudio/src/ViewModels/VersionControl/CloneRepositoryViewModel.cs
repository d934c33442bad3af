/*
 * Hosts the clone dialog as a fixed list of clone sources, each backed by a lazily built selector
 * view model, with the current one held in Repsository. The current selector's ValidationResult is
 * mirrored into this object, and its IsValid gates SaveAndClose. That command awaits the
 * selector's Clone and stores the outcome as DialogResult. Disposing the dialog disposes every
 * option, and each option disposes only the selector it actually built.
 */
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Factories;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    public sealed class CloneRepositoryViewModel : ReactiveObject,
                                                             IDialogViewModel
    {
        private ValidationResult _validationResult;
        private bool? _dialogResult;
        private IRepositorySelectorViewModel _repository;
        private readonly IDisposable _cleanUp;

        public CloneRepositoryViewModel(IViewModelFactory viewModelFactory)
        {
            Ensure.Any.IsNotNull(viewModelFactory);

            // WhenAnyValue follows the chain through Repsository, so when a different selector is
            // assigned, its validation result is picked up and rebound without resubscribing.
            this.WhenAnyValue(x => x.Repsository.ValidationResult)
                    .BindTo(this, x => x.ValidationResult);

            // The clone command can run only while the mirrored result reports valid.
            var canRun = this.WhenAnyValue(x => x.ValidationResult.IsValid);

            SaveAndClose = ReactiveCommand.CreateFromTask(OnClone, canRun);

            // Each option receives a factory method group rather than a view model, so a selector
            // is created only when its option's ViewModel is first read.
            CloneOptions = new List<CloneRepositoryOption>
            {
                new CloneRepositoryOption(viewModelFactory.CreateCloneFromUriViewModel)
                {
                    Name = "Clone with URL",
                    ImageUri = new Uri("/RunbookStudio;component/Images/Global_32x32.png", UriKind.Relative),
                },
                new CloneRepositoryOption(viewModelFactory.CreateCloneFromAzureViewModel)
                {
                    Name = "Azure DevOps",
                    ImageUri = new Uri("/RunbookStudio;component/Images/Light/Devops_Light_32x32.png", UriKind.Relative),
                },
                new CloneRepositoryOption(viewModelFactory.CreateCloneFromGitHubViewModel)
                {
                    Name = "GitHub",
                    ImageUri = new Uri("/RunbookStudio;component/Images/Light/Github_Light_32x32.png", UriKind.Relative),
                },
                new CloneRepositoryOption(viewModelFactory.CreateCloneFromGitHubEnterpriseViewModel)
                {
                    Name = "GitHub Enterprise",
                    ImageUri = new Uri("/RunbookStudio;component/Images/Light/Github_Light_32x32.png", UriKind.Relative),
                },
                new CloneRepositoryOption(viewModelFactory.CreateCloneFromGitLabViewModel)
                {
                    Name = "GitLab",
                    ImageUri = new Uri("/RunbookStudio;component/Images/GitLab_32x32.png", UriKind.Relative),
                },
                new CloneRepositoryOption(viewModelFactory.CreateCloneFromGitLabOnPremViewModel)
                {
                    Name = "GitLab (Self-Managed)",
                    ImageUri = new Uri("/RunbookStudio;component/Images/GitLab_32x32.png", UriKind.Relative),
                },
                new CloneRepositoryOption(viewModelFactory.CreateCloneFromBitbucketViewModel)
                {
                    Name = "Bitbucket",
                    ImageUri = new Uri("/RunbookStudio;component/Images/Bitbucket_32x32.png", UriKind.Relative),
                },
            };

            // Reading the first option's ViewModel builds the URL selector now, so Repsository is
            // set as soon as construction ends; Reset is then called on it.
            Repsository = CloneOptions.First().ViewModel;
            Repsository.Reset();

            // Wrapping the options rather than Repsository means disposal covers every selector
            // that was created, including ones that are no longer current.
            _cleanUp = new CompositeDisposable(CloneOptions);
        }

        private async Task OnClone()
        {
            // Clone reports its own outcome as a nullable bool, which is passed straight through
            // as DialogResult.
            DialogResult = await Repsository.Clone();
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveAndClose { get; }

        public ValidationResult ValidationResult
        {
            get => _validationResult;
            private set => this.RaiseAndSetIfChanged(ref _validationResult, value);
        }

        public IEnumerable<CloneRepositoryOption> CloneOptions { get; }

        public bool? DialogResult
        {
            get => _dialogResult;
            set => this.RaiseAndSetIfChanged(ref _dialogResult, value);
        }

        /// <summary>
        /// The setter is public so a view can switch the selected source; the bindings set up in
        /// the constructor react to the change.
        /// </summary>
        public IRepositorySelectorViewModel Repsository
        {
            get => _repository;
            set => this.RaiseAndSetIfChanged(ref _repository, value);
        }

        public void Dispose()
        {
            _cleanUp.Dispose();
        }
    }
}
