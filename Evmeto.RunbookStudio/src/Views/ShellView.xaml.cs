/*
 * Code-behind for the main shell window, which connects a ShellViewModel to the ribbon, side
 * panes, menus and status bar through ReactiveUI bindings. The bindings are created each time the
 * view activates and disposed through the activation callback. DataContext and ViewModel are kept
 * in step in both directions. Window placement is restored when the native window is created and
 * saved on closing, and the document manager decides whether closing may go ahead. After the
 * window closes, Azure is disconnected before the application shuts down, and two handlers adjust
 * the ribbon for graphical runbooks.
 */
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.DockManager;
using Infragistics.Windows.Ribbon.Events;
using Evmeto.RunbookStudio.Controls;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;


namespace Evmeto.RunbookStudio.Views
{
    public partial class ShellView : IViewFor<ShellViewModel>
    {
        /// <summary>
        /// Backing store for ViewModel, so the view model can be set through WPF binding or XAML as
        /// well as from code.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(ShellViewModel), typeof(ShellView));

        public ShellView()
        {
            // Creates the named elements that the activation bindings and event handlers below
            // refer to.
            InitializeComponent();

            // A DataContext assigned from outside becomes the ViewModel. The explicit cast throws
            // if the new context is a non-null object of another type, while null passes through.
            // Together with the binding back to DataContext, this keeps the two equal whichever
            // one is set first.
            DataContextChanged +=
                (s, e) => ViewModel = (ShellViewModel)e.NewValue;

            // Every subscription passed to d is disposed when the view deactivates, so bindings do
            // not outlive the window's activation.
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.RightSidePane, v => v.RightSidePane.ViewModel));
                d(this.OneWayBind(ViewModel, vm => vm.LeftSidePane, v => v.LeftSidePane.ViewModel));
                d(this.OneWayBind(ViewModel, vm => vm.StatusBar, v => v.StatusBar.ViewModel));
                d(this.Bind(ViewModel, vm => vm.ResourcesPanelWidth, v => v.ResourcePane.Width));
                d(this.Bind(ViewModel, vm => vm.PropertiesPanelWidth, v => v.PropertiesPane.Width));
                // The chained path emits whenever the view model, its document manager or the
                // active document changes, including to null. Do runs before BindTo, so the
                // graphical-only tools are shown or hidden before RunbookGroup's bindings switch
                // to the new document.
                d(this.WhenAnyValue(x => x.ViewModel.DocumentManager.ActiveDocument)
                    .Do(OnActiveDocumentChanged)
                    .BindTo(this, x => x.RunbookGroup.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.AutomationAccounts, v => v.AutomationAccount.ItemsSource));
                d(this.OneWayBind(ViewModel, vm => vm.Subscriptions, v => v.Subscription.ItemsSource));
                // This binding and the next one are inverse: when signed in, only Disconnect is
                // visible; when signed out, only Connect is.
                d(this.OneWayBind(ViewModel, vm => vm.AzureService.IsSignedIn, v => v.ConnectAzure.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible));
                d(this.OneWayBind(ViewModel, vm => vm.AzureService.IsSignedIn, v => v.DisconnectAzure.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));

                d(this.OneWayBind(ViewModel, vm => vm.ProductInformation, v => v.ProductInformationMenu.ViewModel));
                d(this.OneWayBind(ViewModel, vm => vm.AccountMenu, v => v.AccountMenu.ViewModel));

                // Two-way: picking a subscription or automation account in the ribbon sets it on
                // the Azure service, and changes made by the service show up in the selectors.
                d(this.Bind(ViewModel, vm => vm.AzureService.ActiveSubscription, v => v.Subscription.Value));
                d(this.Bind(ViewModel, vm => vm.AzureService.ActiveAutomationAccount, v => v.AutomationAccount.Value));
                d(this.BindCommand(ViewModel, vm => vm.SmartConnections, v => v.SmartConnectionsMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.ConnectAzure, v => v.ConnectAzure));
                d(this.BindCommand(ViewModel, vm => vm.DisconnectAzure, v => v.DisconnectAzure));
                d(this.BindCommand(ViewModel, vm => vm.NewVariable, v => v.NewVariableButton));
                d(this.BindCommand(ViewModel, vm => vm.NewCredential, v => v.NewCredentialButton));
                d(this.BindCommand(ViewModel, vm => vm.NewConnection, v => v.NewConnectionButton));
                d(this.BindCommand(ViewModel, vm => vm.NewCertificate, v => v.NewCertificateButton));
                d(this.BindCommand(ViewModel, vm => vm.NewSchedule, v => v.NewScheduleButton));

                d(this.OneWayBind(ViewModel, vm => vm.NewRunbookMenu, v => v.NewRunbookMenu.ViewModel));
                d(this.OneWayBind(ViewModel, vm => vm.OpenMenu, v => v.OpenMenu.ViewModel));
                d(this.OneWayBind(ViewModel, vm => vm.TeamMenu, v => v.TeamMenu.ViewModel));

                d(this.BindCommand(ViewModel, vm => vm.CloseAll, v => v.CloseAllMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.Options, v => v.OptionsMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.SaveAll, v => v.SaveAllMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.Open, v => v.OpenRunbookButton));
                d(this.BindCommand(ViewModel, vm => vm.SaveAs, v => v.SaveAsMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.Close, v => v.CloseMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.Save, v => v.SaveMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.Save, v => v.SaveRunbookButton));
                d(this.BindCommand(ViewModel, vm => vm.Exit, v => v.ExitMenuItem));

                // No conversion hint is passed; the converter maps true to Visible and false to a
                // hidden state.
                d(this.OneWayBind(ViewModel, vm => vm.IsVersionControlEnabled, v => v.VersionControlTab.Visibility, null, new BooleanToVisibilityTypeConverter()));
                d(this.OneWayBind(ViewModel, vm => vm.TeamRepositories, v => v.TeamRepositorySelector.ItemsSource));
                d(this.OneWayBind(ViewModel, vm => vm.Branches, v => v.BranchSelector.ItemsSource));
                d(this.OneWayBind(ViewModel, vm => vm.Profiles, v => v.GitProfiles.ItemsSource));
                d(this.Bind(ViewModel, vm => vm.ActiveRepository, v => v.TeamRepositorySelector.Value));
                d(this.Bind(ViewModel, vm => vm.ActiveProfile, v => v.GitProfiles.SelectedItem));
                d(this.Bind(ViewModel, vm => vm.ActiveBranch, v => v.BranchSelector.Value));
                d(this.BindCommand(ViewModel, vm => vm.AddGitProfile, v => v.AddProfileButton));
                d(this.BindCommand(ViewModel, vm => vm.OpenRepository, v => v.OpenRepositoryButton));
                d(this.BindCommand(ViewModel, vm => vm.CloseRepository, v => v.CloseRepositoryButton));
                d(this.BindCommand(ViewModel, vm => vm.CloneRepository, v => v.CloneRepositoryButton));
                d(this.BindCommand(ViewModel, vm => vm.InitRepository, v => v.InitRepositoryButton));
                d(this.BindCommand(ViewModel, vm => vm.ShowGitHistory, v => v.GitHistoryButton));
                d(this.BindCommand(ViewModel, vm => vm.AddGitProfile, v => v.AddProfileButton));
                d(this.BindCommand(ViewModel, vm => vm.Branch, v => v.BranchButton));
                d(this.BindCommand(ViewModel, vm => vm.Pop, v => v.PopStashButton));
                d(this.BindCommand(ViewModel, vm => vm.Stash, v => v.StashButton));
                d(this.BindCommand(ViewModel, vm => vm.Pull, v => v.PullButton));
                d(this.BindCommand(ViewModel, vm => vm.Push, v => v.PushButton));

                // The tooltip names the remote when the active branch has one. For example,
                // RemoteName "origin" gives "Push origin", and null gives plain "Push".
                d(this.OneWayBind(ViewModel, vm => vm.ActiveBranch.RemoteName, v => v.PushButton.ToolTip, x => x == null ? "Push" : "Push " + x));
                d(this.OneWayBind(ViewModel, vm => vm.ActiveBranch.RemoteName, v => v.PullButton.ToolTip, x => x == null ? "Pull" : "Pull " + x));

                // The window title follows the view model's display name.
                d(this.OneWayBind(ViewModel, vm => vm.DisplayName, v => v.Title));
            });
        }

        /// <summary>
        /// Untyped access used by ReactiveUI; the setter throws for a non-null value that is not a
        /// ShellViewModel.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (ShellViewModel)value; }
        }

        public ShellViewModel ViewModel
        {
            get { return (ShellViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Placement and options are saved before the close check, so they are written even when
        /// the close is then cancelled.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ViewModel.UserOptions.ShellPlacement = WindowPlacement.GetPlacement(this);
            ViewModel.UserOptions.Save();

            // The callback's answer decides the close: WPF reads e.Cancel when this handler
            // returns, and a false answer keeps the window open.
            ViewModel.DocumentManager.CanClose(canClose =>
            {
                e.Cancel = !canClose;
            });
        }

        /// <summary>
        /// SourceInitialized is raised once the window has its native handle and before it is
        /// shown, so the saved placement applies from the first frame.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowPlacement.SetPlacement(this, ViewModel.UserOptions.ShellPlacement);
        }

        private void ShellView_OnClosed(object sender, EventArgs e)
        {
            // Shutdown is requested from the subscription, so it happens after the disconnect
            // command produces its result rather than alongside it.
            ViewModel.DisconnectAzure.Execute(Unit.Default)
                .Subscribe(_ => Application.Current.Shutdown());
        }

        /// <summary>
        /// Applies the clicked gallery colour to every selected element of the active graphical
        /// runbook. Nothing happens when the item's Tag is not a Color, when the active document is
        /// not graphical, or when there is no selection.
        /// </summary>
        private void StrokeColor_OnItemClicked(object sender, GalleryItemEventArgs e)
        {
            System.Windows.Media.Color color;
            // Tag holds the colour as a boxed struct, so it is type-tested before unboxing.
            if (e.Item.Tag is System.Windows.Media.Color)
            {
                color = (System.Windows.Media.Color) e.Item.Tag;
            }
            else
            {
                return;
            }

            var runbook = ViewModel.DocumentManager.ActiveDocument as IGraphicalRunbookViewModel;
            if (runbook == null)
            {
                return;
            }

            if (runbook.SelectedElements == null)
            {
                return;
            }

            // Each selected item is cast to IRunbookElementViewModel as the loop enumerates the
            // selection.
            foreach (IRunbookElementViewModel element in runbook.SelectedElements)
            {
                element.StrokeColor = color;
            }
        }

        private void DockManager_OnExecutingCommand(object sender, ExecutingCommandEventArgs e)
        {
            // Exact, case-sensitive match. Only the pane navigator command is cancelled, so it
            // never opens, and every other dock manager command runs normally.
            if (e.Command.Name.Equals("ShowPaneNavigator", StringComparison.Ordinal))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The Arrange, Scale To Fit, Stroke Color, View Code and Add to Favorites tools only act on
        /// graphical runbooks, so they are collapsed for every other document type.
        /// </summary>
        private void OnActiveDocumentChanged(IDocumentViewModel document)
        {
            // A null document also fails this cast, so the tools are hidden when no document is
            // open.
            var graphicalDocument = document as IGraphicalRunbookViewModel;
            if (graphicalDocument != null)
            {
                ArrangeButton.Visibility = Visibility.Visible;
                ScaleToFitButton.Visibility = Visibility.Visible;
                StrokeColorMenuItem.Visibility = Visibility.Visible;
                ViewCodeButton.Visibility = Visibility.Visible;
                AddFavoriteButton.Visibility = Visibility.Visible;
            }
            else
            {
                ArrangeButton.Visibility = Visibility.Collapsed;
                ScaleToFitButton.Visibility = Visibility.Collapsed;
                StrokeColorMenuItem.Visibility = Visibility.Collapsed;
                ViewCodeButton.Visibility = Visibility.Collapsed;
                AddFavoriteButton.Visibility = Visibility.Collapsed;
            }
        }
    }
}
