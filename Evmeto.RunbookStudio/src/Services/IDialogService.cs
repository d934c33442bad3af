/*
 * Central contract for the modal dialogs, windows, message boxes and file or folder pickers the
 * app shows, covering Git operations, automation account assets, smart connections, licensing,
 * condition building and runbook jobs. Results come back in three forms: bool? for
 * accept-or-cancel dialogs, a DynamicData Optional that may be empty for dialogs that yield a
 * value, and MessageBoxResult for the yes/no prompts. Many add-or-update methods take an existing
 * item that defaults to null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces.Services;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.VersionControl;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using FluentValidation.Results;

namespace Evmeto.RunbookStudio.Services
{
    public interface IDialogService
    {
        /// <summary>
        /// Groups the team dialogs; several of them, including force push, rename branch, set
        /// upstream and profile editing, also have counterparts declared directly on this
        /// interface.
        /// </summary>
        ITeamDialogService Team { get; }

        void ShowAboutDialog();

        /// <summary>
        /// Identifies the target commit by its SHA-1 string, whereas the Team variant takes a
        /// branch.
        /// </summary>
        DynamicData.Kernel.Optional<GitTag> ShowAddAnnotatedTagDialog(string sha1);

        /// <summary>
        /// The branch can be set from an existing branch, from a tag or from a commit through the
        /// three overloads that follow.
        /// </summary>
        DynamicData.Kernel.Optional<GitBranch> ShowAddBranchDialog(GitBranch branch);

        DynamicData.Kernel.Optional<GitBranch> ShowAddBranchFromTagDialog(GitTag tag);

        DynamicData.Kernel.Optional<GitBranch> ShowAddBranchHereDialog(GitCommit commit);

        bool? ShowAddOrUpdateCertificateAssetDialog(AutomationAccount automationAccount, CertificateAsset certificateAsset = null);

        bool? ShowAddOrUpdateConnectionAssetDialog(AutomationAccount automationAccount, ConnectionAsset connectionAsset = null);

        bool? ShowAddOrUpdateCredentialAssetDialog(AutomationAccount automationAccount, CredentialAsset credentialAsset = null);

        DynamicData.Kernel.Optional<GitProfile> ShowAddOrUpdateGitProfileDialog(GitProfile profile = null);

        bool? ShowAddOrUpdateJobScheduleDialog(AutomationAccount automationAccount,
            RunbookAsset runbook, 
            JobSchedule jobSchedule=null);
        bool? ShowAddOrUpdateRemoteDialog(GitRemote remote = null);

        DynamicData.Kernel.Optional<RunbookParameter> ShowAddOrUpdateRunbookParameterDialog(IGraphicalRunbookViewModel runbook, RunbookParameter parameter = null);

        bool? ShowAddScheduleAssetDialog(AutomationAccount automationAccount);

        bool? ShowAddOrUpdateTenantDialog(Tenant tenant = null);

        bool? ShowAddOrUpdateVariableAssetDialog(AutomationAccount automationAccount, VariableAsset variableAsset = null);

        DynamicData.Kernel.Optional<string> ShowAddRunbookDialog(string location, string author);

        /// <summary>
        /// Overload pair: this one fixes the connection type up front, while the parameterless one
        /// leaves it unset.
        /// </summary>
        DynamicData.Kernel.Optional<SmartConnection> ShowAddSmartConnectionDialog(ConnectionType connectionType);

        DynamicData.Kernel.Optional<SmartConnection> ShowAddSmartConnectionDialog();

        DynamicData.Kernel.Optional<GitStash> ShowAddStashDialog();

        DynamicData.Kernel.Optional<GitTag> ShowAddTagDialog(string sha1);

        bool? ShowAddWebhookDialog(AutomationAccount automationAccount,
            RunbookAsset runbook,
            Uri uri);

        void ShowCloneRepositoryDialog();

        bool? ShowCommitChangesDialog();

        DynamicData.Kernel.Optional<SmartConnection> ShowCopySmartConnectionDialog(SmartConnection connection);

        void ShowDiagnosticsDialog(string diagnostics);

        /// <summary>
        /// Generic entry point for any dialog view model; the bool? it returns has the same type as
        /// IDialogViewModel.DialogResult.
        /// </summary>
        bool? ShowDialog(IDialogViewModel viewModel);

        /// <summary>
        /// Two error overloads: a message with an optional caption, or an exception object.
        /// </summary>
        void ShowError(string message, string caption = null);

        void ShowError(Exception exception);

        bool? ShowExportSmartConnectionsDialog();

        bool? ShowForcePushDialog(GitBranch branch);

        bool? ShowImportSmartConnectionsDialog();

        /// <summary>
        /// ShowInfo is the only message method whose caption has a non-null default, "Info";
        /// ShowError, ShowWarning, ShowYesNoCancel and ShowYesOrNo default it to null.
        /// </summary>
        void ShowInfo(string message, string caption = "Info");

        void ShowInitGitRepositoryDialog();

        /// <summary>
        /// Two overloads: one is handed a license to show, and the other takes no argument.
        /// </summary>
        void ShowLicenseInformationDialog(SmartModuleLicense license);

        void ShowLicenseInformationDialog();

        /// <summary>
        /// Returns an array because multiSelect can allow several files; every parameter is
        /// optional.
        /// </summary>
        string[] ShowOpenFileDialog(string initialDirectory = null,
            bool multiSelect = false,
            string filter = null,
            string fileName = null);

        /// <summary>
        /// Returns a single path string, with an optional starting selection.
        /// </summary>
        string ShowOpenFolderDialog(string selectedPath = null);

        string[] ShowOpenRunbookFileDialog();

        DynamicData.Kernel.Optional<OutputPathInfo> ShowOutputPathDialog(InvocationActivityType activityType);

        /// <summary>
        /// Accepts any ICodeGenerator, so the dialog can call GenerateCode or GenerateCodeAsync
        /// with or without splatting.
        /// </summary>
        void ShowPowerShellCodeDialog(ICodeGenerator codeProvider);

        DynamicData.Kernel.Optional<GitBranch> ShowRenameBranchDialog(GitBranch branch);

        bool? ShowResolveSmartConnectionDialog(ISmartActivityViewModel activity);

        void ShowRunbookJobDialog(AutomationAccount automationAccount, RunbookAsset runbookResource, RunbookJob runbookJob);

        bool? ShowRunbookTagsDialog(RunbookAsset runbookAsset);

        void ShowRunbookTestJobDialog(RunbookAsset runbook);

        /// <summary>
        /// The values argument seeds the dialog with existing entries; the result, when present, is
        /// a mutable string-to-string dictionary.
        /// </summary>
        DynamicData.Kernel.Optional<IDictionary<string, string>> ShowRunbookTestJobParametersDialog(
            RunbookAsset runbook, 
            IReadOnlyDictionary<string, string> values=null);

        /// <summary>
        /// File name, filter and default extension are all optional and default to null.
        /// </summary>
        string ShowSaveFileDialog(string fileName = null, string filter = null, string defaultExt=null);

        DynamicData.Kernel.Optional<GitBranch> ShowSetUpstreamBranchDialog(GitBranch branch);

        void ShowSmartConnectionsDialog();

        DynamicData.Kernel.Optional<RunbookJob> ShowStartRunbookJobDialog(RunbookAsset runbookAsset);

        void ShowTenantsDialog();

        DynamicData.Kernel.Optional<SmartConnection> ShowUpdateSmartConnectionDialog(SmartConnection connection);

        bool? ShowUpdateWebhookDialog(AutomationAccount automationAccount,
            RunbookAsset runbook,
            Webhook webhook);

        void ShowUserOptionsDialog();

        bool? ShowValidationResultDialog(string runbookName, ValidationResult validationResult);

        void ShowWarning(string message, string caption = null);

        /// <summary>
        /// Unlike ShowDialog, this returns nothing, so the caller gets no result back from the view
        /// model.
        /// </summary>
        void ShowWindow(IDialogViewModel viewModel);

        /// <summary>
        /// Callers compare the returned MessageBoxResult against Yes, No or Cancel; ShowYesOrNo
        /// uses the same return type for two choices.
        /// </summary>
        MessageBoxResult ShowYesNoCancel(string message, string caption = null);

        MessageBoxResult ShowYesOrNo(string message, string caption = null);

        /// <summary>
        /// Both condition builders take the existing condition to edit plus its owner, a link or an
        /// activity, and return the built condition as an Optional.
        /// </summary>
        DynamicData.Kernel.Optional<IGraphicalCondition> ShowActivityLinkConditionBuilder(
            IActivityLinkViewModel parent,
            IGraphicalCondition condition);

        DynamicData.Kernel.Optional<IGraphicalCondition> ShowExitConditionBuilder(
            IActivityViewModel activity,
            IGraphicalCondition condition);

        void ShowJobStreamDetails(RunbookJobStream jobStream);

        bool? ShowUpdateAssetDialog(AutomationAccount automationAccount, ScheduleAsset asset);

        bool? ShowImportTenantsDialog();
    }
}
