namespace Evmeto.RunbookStudio.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using Common.Exceptions;
    using DynamicData.Kernel;
    using EnsureThat;
    using FluentValidation.Results;
    using Helpers;
    using Interfaces;
    using Interfaces.Services;
    using IntegrationModule.Common.Extensions;
    using Microsoft.Win32;
    using Models;
    using Models.Licensing;
    using Models.Team;
    using ViewModels;
    using ViewModels.Runbook;
    using ViewModels.VersionControl;
    using Factories;
    using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
    using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

    /// <summary>
    /// Central entry point for every modal dialog, modeless window, file or folder picker and
    /// message box. Dialog view models are built by the factory and shown through the window
    /// manager, so the service holds no UI state of its own beyond the team sub-service.
    /// </summary>
    public sealed class DialogService : IDialogService
    {
        /// <summary>
        /// Each display text and its pattern alternate, separated by '|'. The pairs must stay
        /// balanced or the dialog rejects the filter.
        /// </summary>
        private const string OpenRunbookFileFilter = "Runbook Files (*.runbook;*.GraphRunbook;*.ps1)|*.runbook;*.GraphRunbook;*.ps1" +
                                                            "|Evmeto Runbook Files (*.runbook)|*.runbook" +
                                                            "|Azure Runbook Files (*.GraphRunbook)|*.GraphRunbook" +
                                                            "|PowerShell Files (*.ps1)|*.ps1" +
                                                            "|Python Files (*.py)|*.py" +
                                                            "|All Files (*.*)|*.*";

        private readonly IViewModelFactory _viewModelFactory;
        private readonly IWindowManager _windowManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogService"/> class.
        /// </summary>
        /// <param name="windowManager">The window manager.</param>
        /// <param name="viewModelFactory">The view model factory.</param>
        /// <exception cref="System.ArgumentNullException">windowManager
        /// or viewModelFactory.</exception>
        public DialogService(IWindowManager windowManager, IViewModelFactory viewModelFactory)
        {
            // Ensure throws ArgumentNullException here, and the checked value is stored in the
            // field.
            _windowManager = Ensure.Any.IsNotNull(windowManager, nameof(windowManager));
            _viewModelFactory = Ensure.Any.IsNotNull(viewModelFactory, nameof(viewModelFactory));

            // The team sub-service is handed this instance so that its dialogs go through the same
            // ShowDialog paths. It is created after both fields are assigned, so it never sees a
            // half-built service.
            Team = new TeamDialogService(this, viewModelFactory);
        }

        /// <summary>
        /// Shows the about dialog.
        /// </summary>
        public void ShowAboutDialog()
        {
            // The using block disposes the view model only after the modal dialog has closed. That
            // is safe because ShowDialog blocks until the user finishes.
            using (var viewModel = _viewModelFactory.CreateAboutDialog())
            {
                ShowDialog(viewModel);
            }
        }

        public Optional<GitTag> ShowAddAnnotatedTagDialog(string sha1)
        {
            using (var viewModel = _viewModelFactory.CreateAddAnnotatedGitTagViewModel(sha1))
            {
                // Only an explicit true counts as accepted; false and null (closed without a
                // choice) both give None, and the Tag is read before disposal.
                return ShowDialog(viewModel) == true ? viewModel.Tag : Optional<GitTag>.None;
            }
        }

        public Optional<GitBranch> ShowAddBranchDialog(GitBranch branch)
        {
            using (var viewModel = _viewModelFactory.CreateAddGitBranchViewModel(branch))
            {
                return ShowDialog(viewModel) == true ? viewModel.NewBranch : Optional<GitBranch>.None;
            }
        }

        public Optional<GitBranch> ShowAddBranchFromTagDialog(GitTag tag)
        {
            using (var viewModel = _viewModelFactory.CreateAddGitBranchFromTagViewModel(tag))
            {
                return ShowDialog(viewModel) == true ? viewModel.Branch : Optional<GitBranch>.None;
            }
        }

        public Optional<GitBranch> ShowAddBranchHereDialog(GitCommit commit)
        {
            using (var viewModel = _viewModelFactory.CreateAddGitBranchHereViewModel(commit))
            {
                return ShowDialog(viewModel) == true ? viewModel.Branch : Optional<GitBranch>.None;
            }
        }

        /// <summary>
        /// Shows the add certificate asset dialog.
        /// </summary>
        /// <param name="automationAccount">The automation account.</param>
        /// <param name="certificateAsset">Either null to create a new asset or the certificate asset to update.</param>
        /// <returns>A nullable value which indicates whether the user successfully added the
        /// asset.</returns>
        public bool? ShowAddOrUpdateCertificateAssetDialog(AutomationAccount automationAccount,
            CertificateAsset certificateAsset = null)
        {
            using (var viewModel = _viewModelFactory.CreateAddOrUpdateCertificateAssetViewModel(
                automationAccount, certificateAsset))
            {
                return ShowDialog(viewModel);
            }
        }

        /// <summary>
        /// Shows the add connection asset dialog.
        /// </summary>
        /// <param name="automationAccount">The automation account.</param>
        /// <param name="connectionAsset">Either null to create a new asset or the connection asset to update.</param>
        /// <returns>A nullable value which indicates whether the user successfully added the
        /// asset.</returns>
        public bool? ShowAddOrUpdateConnectionAssetDialog(AutomationAccount automationAccount,
            ConnectionAsset connectionAsset = null)
        {
            using (var viewModel = _viewModelFactory.CreateAddOrUpdateConnectionAssetViewModel
                (automationAccount, connectionAsset))
            {
                return ShowDialog(viewModel);
            }
        }

        /// <summary>
        /// Shows the add credential asset dialog.
        /// </summary>
        /// <param name="automationAccount">The automation account.</param>
        /// <param name="credentialAsset">Either null to create a new asset or the credential asset to update.</param>
        /// <returns>A nullable value which indicates whether the user successfully added the
        /// asset.</returns>
        public bool? ShowAddOrUpdateCredentialAssetDialog(AutomationAccount automationAccount,
            CredentialAsset credentialAsset = null)
        {
            using (var viewModel = _viewModelFactory.CreateAddOrUpdateCredentialAssetViewModel(
                automationAccount, credentialAsset))
            {
                return ShowDialog(viewModel);
            }
        }

        /// <summary>
        /// Shows the add or update git profile dialog.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>The added or updated git profile, or <see cref="Optional{T}.None" />
        /// if the user cancelled the dialog.</returns>
        public Optional<GitProfile> ShowAddOrUpdateGitProfileDialog(GitProfile profile = null)
        {
            using (var viewModel = _viewModelFactory.CreateAddOrUpdateGitProfileViewModel(profile))
            {
                // Profile is read inside the using block, before the view model is disposed.
                return ShowDialog(viewModel) == true ? viewModel.Profile : Optional<GitProfile>.None;
            }
        }

        /// <summary>
        /// Shows the add or update job schedule dialog.
        /// </summary>
        /// <param name="automationAccount">The automation account.</param>
        /// <param name="runbook">The runbook.</param>
        /// <param name="jobSchedule">The job schedule.</param>
        /// <returns>A nullable value which indicates whether the user successfully added the
        /// job schedule.</returns>
        public bool? ShowAddOrUpdateJobScheduleDialog(AutomationAccount automationAccount, RunbookAsset runbook,
            JobSchedule jobSchedule = null)
        {
            using (var viewModel = _viewModelFactory.CreateAddOrUpdateJobScheduleViewModel(
                automationAccount, runbook, jobSchedule))
            {
                return ShowDialog(viewModel);
            }
        }

        public bool? ShowAddOrUpdateRemoteDialog(GitRemote remote = null)
        {
            using (var viewModel = _viewModelFactory.CreateAddOrUpdateGitRemoteViewModel(remote))
            {
                return ShowDialog(viewModel);
            }
        }

        public Optional<RunbookParameter> ShowAddOrUpdateRunbookParameterDialog(IGraphicalRunbookViewModel runbook, RunbookParameter parameter = null)
        {
            using (var viewModel = _viewModelFactory.CreateAddOrUpdateRunbookParameterViewModel(runbook, parameter))
            {
                return ShowDialog(viewModel) == true ? viewModel.RunbookParameter : Optional<RunbookParameter>.None;
            }
        }

        public bool? ShowAddScheduleAssetDialog(AutomationAccount automationAccount)
        {
            using (var viewModel = _viewModelFactory.CreateAddScheduleAssetViewModel(automationAccount))
            {
                return ShowDialog(viewModel);
            }
        }

        /// <summary>
        /// Shows the update asset dialog.
        /// </summary>
        /// <param name="automationAccount">The automation account.</param>
        /// <param name="asset">The asset.</param>
        /// <returns>A nullable value which indicates whether the user successfully updated the
        /// asset.</returns>
        public bool? ShowUpdateAssetDialog(AutomationAccount automationAccount, ScheduleAsset asset)
        {
            using (var viewModel = _viewModelFactory.CreateUpdateScheduleAssetViewModel(
                automationAccount, asset))
            {
                return ShowDialog(viewModel);
            }
        }

        public bool? ShowAddOrUpdateTenantDialog(Tenant tenant = null)
        {
            using (var viewModel = _viewModelFactory.CreateAddOrUpdateTenantViewModel(tenant))
            {
                return ShowDialog(viewModel);
            }
        }

        public bool? ShowAddOrUpdateVariableAssetDialog(AutomationAccount automationAccount,
            VariableAsset variableAsset = null)
        {
            using (var viewModel = _viewModelFactory.CreateAddOrUpdateVariableAssetViewModel(
                    automationAccount, variableAsset))
            {
                return ShowDialog(viewModel);
            }
        }

        public Optional<string> ShowAddRunbookDialog(string location, string author)
        {
            using (var viewModel = _viewModelFactory.CreateAddRunbookViewModel(location, author))
            {
                // This returns the file path chosen in the dialog, or None unless the dialog ends
                // with true.
                return ShowDialog(viewModel) == true ? viewModel.FilePath : Optional<string>.None;
            }
        }

        /// <summary>
        /// Shows the add smart connection dialog.
        /// </summary>
        /// <returns>A <see cref="Optional{SmartConnection}"/> which indicates whether the user successfully added the
        /// smart connection and the new smart connection.</returns>
        public Optional<SmartConnection> ShowAddSmartConnectionDialog(ConnectionType connectionType)
        {
            using (var viewModel = _viewModelFactory.CreateAddSmartConnectionViewModel(connectionType))
            {
                // The bool? from the dialog is ignored and Result is returned directly. This
                // relies on the view model setting Result only when the user confirms, unlike the
                // Git dialogs that gate on == true.
                ShowDialog(viewModel);
                return viewModel.Result;
            }
        }

        /// <summary>
        /// Shows the add smart connection dialog.
        /// </summary>
        /// <returns>A <see cref="Optional{SmartConnection}"/> which indicates whether the user successfully added the
        /// smart connection and the new smart connection.</returns>
        public Optional<SmartConnection> ShowAddSmartConnectionDialog()
        {
            using (var viewModel = _viewModelFactory.CreateAddSmartConnectionViewModel())
            {
                ShowDialog(viewModel);
                return viewModel.Result;
            }
        }

        public Optional<GitStash> ShowAddStashDialog()
        {
            using (var viewModel = _viewModelFactory.CreateAddGitStashViewModel())
            {
                return ShowDialog(viewModel) == true ? viewModel.Stash : Optional<GitStash>.None;
            }
        }

        public Optional<GitTag> ShowAddTagDialog(string sha1)
        {
            using (var viewModel = _viewModelFactory.CreateAddTagHereViewModel(sha1))
            {
                // Unlike ShowAddAnnotatedTagDialog, the dialog outcome is not checked, so
                // viewModel.Tag is returned even after a cancel. Whatever Tag holds at close is
                // what the caller sees.
                ShowDialog(viewModel);
                return viewModel.Tag;
            }
        }

        /// <summary>
        /// Shows the add webhook dialog.
        /// </summary>
        /// <param name="automationAccount">The automation account.</param>
        /// <param name="runbook">The runbook.</param>
        /// <param name="uri">The uri.</param>
        /// <returns>A value indicating whether the user successfully added
        /// the webook, or <see langword="null"/> if the user cancelled the dialog.</returns>
        public bool? ShowAddWebhookDialog(AutomationAccount automationAccount, RunbookAsset runbook, Uri uri)
        {
            using (var viewModel = _viewModelFactory.CreateAddOrUpdateWebhookViewModel(automationAccount, runbook, uri))
            {
                return ShowDialog(viewModel);
            }
        }

        public void ShowCloneRepositoryDialog()
        {
            using (var viewModel = _viewModelFactory.CreateCloneRepositoryViewModel())
            {
                ShowDialog(viewModel);
            }
        }

        public bool? ShowCommitChangesDialog()
        {
            using (var viewModel = _viewModelFactory.CreateCommitChangesViewModel())
            {
                return ShowDialog(viewModel);
            }
        }

        public Optional<SmartConnection> ShowCopySmartConnectionDialog(SmartConnection connection)
        {
            using (var viewModel = _viewModelFactory.CreateCopySmartConnectionViewModel(connection))
            {
                ShowDialog(viewModel);
                return viewModel.Result;
            }
        }

        /// <summary>
        ///  Shows the diagnostics dialog.
        /// </summary>
        /// <param name="diagnostics">The diagnostics.</param>
        public void ShowDiagnosticsDialog(string diagnostics)
        {
            using (var viewModel = _viewModelFactory.CreateDiagnosticsViewModel(diagnostics))
            {
                ShowDialog(viewModel);
            }
        }

        /// <summary>
        /// Shows a dialog using the specified view model.
        /// </summary>
        /// <param name="viewModel">The dialog view model.</param>
        /// <returns>A nullable value which indicates whether the user accepted
        /// or dismissed the dialog.</returns>
        public bool? ShowDialog(IDialogViewModel viewModel)
        {
            // A null view model fails here with ArgumentNullException instead of inside the window
            // manager.
            EnsureArg.IsNotNull(viewModel, nameof(viewModel));
            return _windowManager.ShowDialog(viewModel);
        }

        /// <summary>
        /// Shows the error dialog.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void ShowError(Exception exception)
        {
            Ensure.Any.IsNotNull(exception, nameof(exception));

            // Studio exceptions are routed through HandleError so they share one display path.
            // HandleError currently also shows only the message, so both branches produce the same
            // box.
            if (exception is RunbookStudioException runbookStudioException)
            {
                HandleError(runbookStudioException);
            }
            else
            {
                // Only the message is shown; the stack trace and inner exceptions are not
                // displayed.
                ShowError(exception.Message);
            }
        }

        public void ShowError(string message, string caption = null)
        {
            // Null picks the default "Error" caption; an empty string is kept as given.
            ShowMessageBox(message, caption ?? "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public bool? ShowExportSmartConnectionsDialog()
        {
            using (var viewModel = _viewModelFactory.CreateExportSmartConnectionsViewModel())
            {
                return ShowDialog(viewModel);
            }
        }

        public bool? ShowForcePushDialog(GitBranch branch)
        {
            using (var viewModel = _viewModelFactory.CreateForcePushViewModel(branch))
            {
                return ShowDialog(viewModel);
            }
        }

        public bool? ShowImportSmartConnectionsDialog()
        {
            using (var viewModel = _viewModelFactory.CreateImportSmartConnectionsViewModel())
            {
                return ShowDialog(viewModel);
            }
        }

        /// <summary>
        /// Unlike ShowError and ShowWarning, an explicit null caption is passed through as null
        /// rather than replaced with "Info".
        /// </summary>
        public void ShowInfo(string message, string caption = "Info")
        {
            ShowMessageBox(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void ShowInitGitRepositoryDialog()
        {
            using (var viewModel = _viewModelFactory.CreateInitGitRepositoryViewModel())
            {
                ShowDialog(viewModel);
            }
        }

        /// <summary>
        ///  Shows license information dialog.
        /// </summary>
        public void ShowLicenseInformationDialog(SmartModuleLicense license)
        {
            using (var viewModel = _viewModelFactory.CreateSmartModuleLicenseViewModel(license))
            {
                ShowDialog(viewModel);
            }
        }

        /// <summary>
        ///  Shows license information dialog.
        /// </summary>
        public void ShowLicenseInformationDialog()
        {
            using (var viewModel = _viewModelFactory.CreateLicenseInformationViewModel())
            {
                ShowDialog(viewModel);
            }
        }

        public void ShowJobStreamDetails(RunbookJobStream jobStream)
        {
            using (var viewModel = _viewModelFactory.CreateJobStreamDetailsViewModel(jobStream))
            {
                ShowDialog(viewModel);
            }
        }

        public string[] ShowOpenFileDialog(string initialDirectory = null,
            bool multiSelect = false,
            string filter = null, string fileName = null)
        {

            // Null arguments become empty strings or a catch-all filter, because the dialog
            // properties are given non-null values here.
            var dlg = new OpenFileDialog
            {
                InitialDirectory = initialDirectory ?? "",
                Multiselect = multiSelect,
                Filter = filter ?? "All Files (*.*)|*.*",
                FileName = fileName ?? ""
            };
            if (dlg.ShowDialog() == true)
            {
                // FileNames is used even for single selection and then holds one entry.
                return dlg.FileNames;
            }

            // Cancel yields an empty array, never null, so callers can iterate the result without
            // a null check.
            return Array.Empty<string>();
        }

        /// <summary>
        /// Shows the open folder dialog box.
        /// </summary>
        /// <param name="selectedPath">The selected path.</param>
        /// <returns>The path that the user selected or <see langword="null"/>
        /// if the user did not select a folder.</returns>
        public string ShowOpenFolderDialog(string selectedPath = null)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = selectedPath,
                ShowNewFolderButton = false
            };
            // Any result other than OK returns null, so callers must null-check. The dialog is
            // created but not disposed here.
            return dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dlg.SelectedPath : null;
        }

        public string[] ShowOpenRunbookFileDialog()
        {
            // This always allows multiple selection and uses the runbook filter. Its first entry
            // combines the .runbook, .GraphRunbook and .ps1 extensions; .py is reachable only
            // through its own entry or All Files.
            return ShowOpenFileDialog(multiSelect: true, filter: OpenRunbookFileFilter);
        }

        public Optional<OutputPathInfo> ShowOutputPathDialog(InvocationActivityType activityType)
        {
            using (var viewModel = _viewModelFactory.CreateOutputPathViewModel(activityType))
            {
                ShowDialog(viewModel);
                return viewModel.Result;
            }
        }

        public void ShowPowerShellCodeDialog(ICodeGenerator codeProvider)
        {
            using (var viewModel = _viewModelFactory.CreateCodeViewerViewModel(codeProvider))
            {
                ShowDialog(viewModel);
            }
        }

        public Optional<GitBranch> ShowRenameBranchDialog(GitBranch branch)
        {
            using (var viewModel = _viewModelFactory.CreateRenameGitBranchViewModel(branch))
            {
                return ShowDialog(viewModel) == true ? viewModel.Branch : Optional<GitBranch>.None;
            }
        }

        /// <summary>
        /// Shows the resolve smart connection dialog.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <returns>A nullable value which indicates whether the user successfully resolved the
        /// smart connection.</returns>
        public bool? ShowResolveSmartConnectionDialog(ISmartActivityViewModel activity)
        {
            using (var viewModel = _viewModelFactory.CreateResolveSmartConnectionsViewModel(activity))
            {
                return ShowDialog(viewModel);
            }
        }

        /// <summary>
        /// Shows the runbook job dialog.
        /// </summary>
        /// <param name="automationAccount">The automation account.</param>
        /// <param name="runbookResource">The runbook resource.</param>
        /// <param name="runbookJob">The runbook job.</param>
        public void ShowRunbookJobDialog(AutomationAccount automationAccount,
            RunbookAsset runbookResource, RunbookJob runbookJob)
        {
            // The runbook job view model is not wrapped in using because ShowWindow is modeless
            // and returns at once. Disposing it here would tear down a window that is still open,
            // so its lifetime is left to the window.
            var viewModel = _viewModelFactory.CreateRunbookJobViewModel(
                automationAccount, runbookResource, runbookJob);

            ShowWindow(viewModel);
        }

        public bool? ShowRunbookTagsDialog(RunbookAsset runbookAsset)
        {
            using (var viewModel = _viewModelFactory.CreateRunbookTagsViewModel(runbookAsset))
            {
                return ShowDialog(viewModel);
            }
        }

        /// <summary>
        /// Shows the runbook test job dialog.
        /// </summary>
        /// <param name="runbook">The runbook.</param>
        public void ShowRunbookTestJobDialog(RunbookAsset runbook)
        {
            // This is modeless for the same reason, and the view model is not disposed by this
            // method.
            var viewModel = _viewModelFactory.CreateRunbookTestJobViewModel(runbook);
            ShowWindow(viewModel);
        }

        /// <summary>
        /// Shows the runbook test job parameters dialog.
        /// </summary>
        /// <param name="runbook">The runbook.</param>
        /// <param name="values">The values to pre-populate the dialog with.</param>
        /// <returns>An optional dictionary containing the user-specified parameter names and values,
        /// or <see cref="Optional{T}.None" /> if the user cancelled the dialog.</returns>
        public Optional<IDictionary<string, string>> ShowRunbookTestJobParametersDialog(RunbookAsset runbook,
            IReadOnlyDictionary<string, string> values = null)
        {
            using (var viewModel = _viewModelFactory.CreateRunbookTestJobParametersViewModel(runbook, values))
            {
                // ParameterValues is wrapped as it is, so the caller receives the view model's
                // dictionary instance after the dialog closes.
                return ShowDialog(viewModel) == true
                    ? Optional<IDictionary<string, string>>.Create(viewModel.ParameterValues)
                    : Optional<IDictionary<string, string>>.None;
            }
        }

        /// <summary>
        /// Shows the save file dialog box.
        /// </summary>
        /// <param name="fileName">The target file name</param>
        /// <param name="filter">The filter string</param>
        /// <param name="defaultExt">The default extensions</param>
        /// <returns>The chosen file name or <see langword="null" /> if the user cancelled the dialog</returns>
        public string ShowSaveFileDialog(string fileName = null, string filter = null, string defaultExt = null)
        {
            var dlg = new SaveFileDialog
            {
                FileName = fileName == null ? string.Empty : Path.GetFileName(fileName),
                Filter = filter ?? "All Files (*.*)|*.*"
            };

            // Workaround for setting defaultext to a zero-length string
            if (defaultExt.IsNotNullOrEmpty())
            {
                dlg.DefaultExt = defaultExt;
            }

            // Both false and null are treated as cancel, and null is returned to the caller.
            if (dlg.ShowDialog() != true)
            {
                return null;
            }

            return dlg.FileName;
        }

        public Optional<GitBranch> ShowSetUpstreamBranchDialog(GitBranch branch)
        {
            using (var viewModel = _viewModelFactory.CreateSetUpstreamBranchViewModel(branch))
            {
                return ShowDialog(viewModel) == true ? viewModel.Branch : Optional<GitBranch>.None;
            }
        }

        /// <summary>
        ///   Shows the manage smart connections dialog.
        /// </summary>
        public void ShowSmartConnectionsDialog()
        {
            using (var viewModel = _viewModelFactory.CreateSmartConnectionsViewModel())
            {
                ShowDialog(viewModel);
            }
        }

        /// <summary>
        /// Shows the start runbook job dialog.
        /// </summary>
        /// <param name="runbookAsset">The runbook.</param>
        /// <returns>A new runbook job, or <see cref="Optional{T}.None" /> if the user cancelled the dialog</returns>
        public Optional<RunbookJob> ShowStartRunbookJobDialog(RunbookAsset runbookAsset)
        {
            using (var viewModel = _viewModelFactory.CreateStartRunbookJobViewModel(
                runbookAsset))
            {
                // This resolves to the generic ShowDialog overload because the view model
                // implements IDialogViewModel<RunbookJob>, so the view model's Result is returned
                // whether the user accepted or cancelled; the dialog result itself is ignored
                // here.
                return ShowDialog(viewModel);
            }
        }

        /// <summary>
        /// Shows the tenants dialog.
        /// </summary>
        public void ShowTenantsDialog()
        {
            using (var viewModel = _viewModelFactory.CreateTenantsViewModel())
            {
                ShowDialog(viewModel);
            }
        }

        public Optional<SmartConnection> ShowUpdateSmartConnectionDialog(SmartConnection connection)
        {
            using (var viewModel = _viewModelFactory.CreateUpdateSmartConnectionViewModel(connection))
            {
                ShowDialog(viewModel);
                return viewModel.Result;
            }
        }

        /// <summary>
        /// Shows the update webhook dialog.
        /// </summary>
        /// <param name="automationAccount">The automation account.</param>
        /// <param name="runbook">The runbook.</param>
        /// <param name="webhook">The webhook to update.</param>
        /// <returns>A value indicating whether the user successfully added
        /// the webook, or <see langword="null"/> if the user cancelled the dialog.</returns>
        public bool? ShowUpdateWebhookDialog(AutomationAccount automationAccount, RunbookAsset runbook, Webhook webhook)
        {
            using (var viewModel = _viewModelFactory.CreateAddOrUpdateWebhookViewModel(
                automationAccount, runbook, webhook))
            {
                return ShowDialog(viewModel);
            }
        }

        public Optional<IGraphicalCondition> ShowActivityLinkConditionBuilder(IActivityLinkViewModel parent, IGraphicalCondition condition)
        {
            using (var viewModel = _viewModelFactory.CreateLinkConditionEditorViewModel(parent, condition))
            {
                ShowDialog(viewModel);
                return viewModel.Result;
            }
        }

        public Optional<IGraphicalCondition> ShowExitConditionBuilder(IActivityViewModel activity, IGraphicalCondition condition)
        {
            using (var viewModel = _viewModelFactory.CreateExitConditionBuilder(activity, condition))
            {
                ShowDialog(viewModel);
                return viewModel.Result;
            }
        }

        public void ShowUserOptionsDialog()
        {
            using (var viewModel = _viewModelFactory.CreateUserOptionsViewModel())
            {
                ShowDialog(viewModel);
            }
        }

        /// <summary>
        /// Shows the validation result dialog.
        /// </summary>
        /// <param name="runbookName">Name of the runbook.</param>
        /// <param name="validationResult">The validation result.</param>
        public bool? ShowValidationResultDialog(string runbookName, ValidationResult validationResult)
        {
            using (var viewModel = _viewModelFactory.CreateValidationResultViewModel(
                runbookName, validationResult))
            {
                return ShowDialog(viewModel);
            }
        }

        public void ShowWarning(string message, string caption = null)
        {
            // Null falls back to "Warning"; the icon and the single OK button are fixed.
            ShowMessageBox(message, caption ?? "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Shows a new window using the specified view model.
        /// </summary>
        /// <param name="viewModel">The window view model.</param>
        public void ShowWindow(IDialogViewModel viewModel)
        {
            // This is modeless, so it returns immediately and there is no dialog result to report.
            EnsureArg.IsNotNull(viewModel, nameof(viewModel));
            _windowManager.ShowWindow(viewModel);
        }

        public MessageBoxResult ShowYesNoCancel(string message, string caption = null)
        {
            var result = ShowMessageBox(message, caption ?? "Confirm", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

            // In case user closes the dialog with the X button
            if (result == MessageBoxResult.None)
            {
                return MessageBoxResult.Cancel;
            }

            return result;
        }

        public MessageBoxResult ShowYesOrNo(string message, string caption = null)
        {
            var result = ShowMessageBox(message, caption ?? "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question);

            // In case user closes the dialog with the X button
            if (result == MessageBoxResult.None)
            {
                return MessageBoxResult.No;
            }

            return result;
        }

        public bool? ShowImportTenantsDialog()
        {
            using (var viewModel = _viewModelFactory.CreateImportTenantsViewModel())
            {
                return ShowDialog(viewModel);
            }
        }

        public ITeamDialogService Team { get; }

        /// <summary>
        /// Shows the message of a runbook studio exception as an error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void HandleError(RunbookStudioException exception)
        {
            // The error text comes only from the exception message.
            Ensure.Any.IsNotNull(exception, nameof(exception));
            ShowError(exception.Message);
        }

        /// <summary>
        /// Shows a dialog using the specified view model and returns its result.
        /// </summary>
        /// <typeparam name="TResult">The type of the dialog result.</typeparam>
        /// <param name="viewModel">The dialog view model.</param>
        /// <returns>The result of the dialog.</returns>
        public Optional<TResult> ShowDialog<TResult>(IDialogViewModel<TResult> viewModel)
        {
            // The window manager's return value is discarded. Callers get only viewModel.Result,
            // so a view model must leave Result as None on cancel, or a cancelled dialog looks
            // like a success.
            EnsureArg.IsNotNull(viewModel, nameof(viewModel));
            _windowManager.ShowDialog(viewModel);
            return viewModel.Result;
        }

        private MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            var viewModel = new MessageBoxViewModel(message, caption, buttons, image);
            // Both false and null map to None, so closing the box with the X button and any
            // non-accepting close look the same. ShowYesNoCancel and ShowYesOrNo translate None
            // into Cancel or No.
            if (ShowDialog(viewModel) != true)
            {
                return MessageBoxResult.None;
            }

            // Reached only when the dialog was accepted, so Result reflects the button actually
            // pressed.
            return viewModel.Result;
        }
    }
}
