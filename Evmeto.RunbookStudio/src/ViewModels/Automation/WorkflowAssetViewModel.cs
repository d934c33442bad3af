/*
 * Toolbox entry that turns a supplied factory delegate into runbook activities, either directly
 * through CreateActivity or through the AddToRunbook command, which passes the result to the
 * toolbox parent.
 */
using System.Reactive;
using System.Windows;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class WorkflowAssetViewModel : ResourceViewModel, IRunbookActivityFactory
    {
        private readonly System.Func<Activity> _activityFactory;

        public WorkflowAssetViewModel(string name, IToolboxViewModel parent, System.Func<Activity> activityFactory, IMessageService messageService)
            : base(name, messageService)
        {
            _activityFactory = activityFactory;
            // Marks this entry to be left out of search.
            ExcludeFromSearch = true;

            AddToRunbook = ReactiveCommand.Create<Point?>(position =>
             {
                 Activity activity = CreateActivity(position);

                 parent.AddActivityToRunbook(activity, null);
             });
        }

        public ReactiveCommand<Point?, Unit> AddToRunbook { get; }

        public Activity CreateActivity(Point? position = null)
        {
            // The factory is invoked on every call, and the returned activity receives the
            // position, which may be null.
            Activity activity = _activityFactory.Invoke();
            activity.Position = position;

            return activity;
        }
    }
}
