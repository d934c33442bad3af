/*
 * Edits a data source that reads the output of an earlier activity. The user picks one of the
 * ancestor activities, and a path designer is built for that choice. Changing the selected
 * activity rebuilds the designer and replaces DataSource with a fresh one named after that
 * activity. Each value the designer's Result produces replaces DataSource again, keeping the
 * activity name and adding the path and type name. Validation checks whatever DataSource currently
 * holds.
 */
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Factories;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Validators;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using static EnsureThat.Ensure;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class ActivityOutputDataSourceViewModel
        : DataSourceViewModelBase<ActivityOutputDataSource>
    {
        /// <summary>
        /// A single validator instance is shared by every view model of this type.
        /// </summary>
        private static readonly IValidator<ActivityOutputDataSource> Validator
            = new ActivityOutputDataSourceValidator();

        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();

        /// <summary>
        /// ToList takes a copy of the ancestors once, in the constructor, so the selectable list
        /// does not follow later changes to the source sequence.
        /// </summary>
        private readonly List<Activity> _activities;
        private readonly Activity _activity;
        private readonly IViewModelFactory _viewModelFactory;
        private IInvocationActivityOutputPathViewModel _outputPathDesigner;
        private Activity _selectedActivity;

        public ActivityOutputDataSourceViewModel(ActivityOutputDataSource dataSource,
                                                 Activity activity,
                                                 IEnumerable<Activity> ancestors,
                                                 IMessageService messageService,
                                                 IViewModelFactory viewModelFactory)
            : base(dataSource, messageService)
        {
            _activity = Any.IsNotNull(activity, nameof(activity));
            _viewModelFactory = Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));
            _activities = Any.IsNotNull(ancestors).ToList();
           

            // Restores the selection by matching the stored ActivityName against the ancestors'
            // names. If no ancestor has that name, the selection stays null, and so does the
            // designer built next.
            SelectedActivity = _activities.FirstOrDefault(x => x.Name == DataSource.ActivityName);

            // The stored path is passed in so the designer opens on it. Later rebuilds in
            // OnActivityChanged start from an empty path instead.
            OutputPathDesigner = CreateOutputPathDesigner(DataSource?.Path);

            // WhenAnyValue emits the current value on subscription. Skip(1) drops it so the
            // DataSource loaded from the model is not overwritten during construction.
            this.WhenAnyValue(x => x.SelectedActivity)
                .Skip(1)
                .Subscribe(OnActivityChanged);

            // The chain re-subscribes whenever OutputPathDesigner itself is replaced, and it
            // ignores results that carry no value.
            this.WhenAnyValue(x => x.OutputPathDesigner.Result)
                .Where(x => x.HasValue)
                .Select(x => x.Value)
                .Subscribe(OnPathChanged)
                .DisposeWith(_cleanUp);
        }

        public IEnumerable<Activity> Activities => _activities;

        public IInvocationActivityOutputPathViewModel OutputPathDesigner
        {
            get => _outputPathDesigner;
            set => this.RaiseAndSetIfChanged(ref _outputPathDesigner, value);
        }

        public Activity SelectedActivity
        {
            get => _selectedActivity;
            set => this.RaiseAndSetIfChanged(ref _selectedActivity, value);
        }

        protected override void Dispose(bool isDisposing)
        {
            _cleanUp?.Dispose();
            base.Dispose(isDisposing);
        }

        protected override ValidationResult DoValidate() => Validator.Validate(DataSource);

        private IInvocationActivityOutputPathViewModel CreateOutputPathDesigner(string path = null)
        {
            // Until an activity is chosen there is nothing to design a path for, so callers get a
            // null designer.
            if (SelectedActivity == null)
            {
                return null;
            }

            path = path ?? string.Empty;
            // When the current activity is fed by a pipeline from the selected one, the factory
            // builds a designer that knows the source activity. Otherwise the path is free text
            // typed by the user.
            var isPipelineSource = _activity.HasPipelineFrom(SelectedActivity);

            if (!isPipelineSource)
            {
                return new UserDefinedOutputPathViewModel(path);
            }

            return _viewModelFactory.CreateActivityOutputDataSourcePathViewModel(SelectedActivity, path);
        }

        private void OnActivityChanged(Activity activity)
        {
            // The new designer starts from an empty path, because the previous path belonged to
            // the old activity.
            OutputPathDesigner = CreateOutputPathDesigner();

            switch (activity)
            {
                case SmartActivity smart:
                {
                    // Smart activities take their first declared output type, or an empty string
                    // when none are declared.
                    var typeName = smart.Design.OutputTypes.FirstOrDefault() ?? string.Empty;
                    DataSource = new ActivityOutputDataSource(smart.Name) {TypeName = typeName};
                    break;
                }

                case CommandActivity command:
                {
                    // Unlike the smart case, TypeName stays null here when the activity type
                    // declares no output types.
                    var typeName = command.ActivityType.OutputTypes.FirstOrDefault();
                    DataSource = new ActivityOutputDataSource(activity.Name) {TypeName = typeName };
                    break;
                }

                default:
                    // Covers other activity kinds and a cleared selection. A null activity yields
                    // a data source with an empty name.
                    DataSource = new ActivityOutputDataSource(activity?.Name ?? string.Empty);
                    break;
            }
        }

        private void OnPathChanged(OutputPathInfo outputPath)
        {
            // Replaces the whole data source. The activity name comes from the current selection,
            // and the path and type name come from the designer's result.
            DataSource = new ActivityOutputDataSource(SelectedActivity.Name)
            {
                Path = outputPath.Path,
                TypeName = outputPath.TypeName
            };
        }
    }
}
