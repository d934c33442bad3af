/*
 * Declares a factory contract that turns model objects (runbooks, activities, data sources, Git
 * objects, automation assets, tenants, smart connections) and parent view models into the studio's
 * view model interfaces. Callers pass either a model with the context it needs, or the parent view
 * model that will own the new child, and receive only an interface, so concrete classes stay
 * behind whichever implementation is supplied. The contract holds no state and sets no order of
 * calls; each member is a standalone creation method. Adding or changing a member forces every
 * implementing class to change with it.
 */
using System;
using System.Collections.Generic;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Factories
{
	/// <summary>
	/// Many members share a name and differ only in parameter types; the compiler picks the
	/// overload from the static types of the arguments at the call site, not from the runtime type
	/// of the object, so a caller holding a more general interface reaches the more general
	/// overload.
	/// </summary>
	public interface IViewModelFactory
	{
		IDialogViewModel CreateAboutDialog();

		IAccountMenuViewModel CreateAccountMenuViewModel();

		IGroupViewModel CreateActiveRepositoryViewModel();

		/// <summary>
		/// This method and CreateInvocationActivityOutputPathViewModel yield the same interface;
		/// this one starts from a concrete Activity and a path, the other from only an activity
		/// type and an output path.
		/// </summary>
		IInvocationActivityOutputPathViewModel CreateActivityOutputDataSourcePathViewModel(Activity activity, string path);

		IGroupViewModel CreateActivityPropertiesViewModel(IActivityViewModel parent);

		IActivityViewModel CreateActivityViewModel(IGraphicalRunbookViewModel runbook, Activity activity);

		IAddAnnotatedGitTagHereViewModel CreateAddAnnotatedGitTagViewModel(string sha1);

		IAddGitBranchFromTagViewModel CreateAddGitBranchFromTagViewModel(GitTag tag);

		IAddGitBranchHereViewModel CreateAddGitBranchHereViewModel(GitCommit gitCommit);

		IAddGitBranchViewModel CreateAddGitBranchViewModel(GitBranch branch);

		IAddGitStashViewModel CreateAddGitStashViewModel();

		/// <summary>
		/// The asset argument defaults to null, so a caller may pass only the account; the same
		/// optional-null shape repeats for the connection, credential, variable, job schedule,
		/// runbook parameter, Git profile and tenant methods below.
		/// </summary>
		IDialogViewModel CreateAddOrUpdateCertificateAssetViewModel(AutomationAccount automationAccount,
			CertificateAsset certificateAsset = null);

		IDialogViewModel CreateAddOrUpdateConnectionAssetViewModel(AutomationAccount automationAccount,
			ConnectionAsset connectionAsset = null);

		IDialogViewModel CreateAddOrUpdateCredentialAssetViewModel(AutomationAccount automationAccount,
			CredentialAsset credentialAsset = null);

		IAddOrUpdateGitProfileViewModel CreateAddOrUpdateGitProfileViewModel(GitProfile profile = null);

		IDialogViewModel CreateAddOrUpdateGitRemoteViewModel(GitRemote remote);

		IDialogViewModel CreateAddOrUpdateJobScheduleViewModel(AutomationAccount automationAccount,
			RunbookAsset runbook,
			JobSchedule jobSchedule = null);

		IAddOrUpdateRunbookParameterViewModel CreateAddOrUpdateRunbookParameterViewModel(IGraphicalRunbookViewModel runbook,
			RunbookParameter runbookParameter = null);

		IDialogViewModel CreateAddOrUpdateTenantViewModel(Tenant tenant = null);

		IDialogViewModel CreateAddOrUpdateVariableAssetViewModel(AutomationAccount automationAccount,
			VariableAsset variableAsset = null);

		/// <summary>
		/// This overload and the next differ only in the type of the third argument, which has no
		/// default; a bare null literal there matches both Webhook and Uri and fails to compile, so
		/// a null must be cast to one of them.
		/// </summary>
		IDialogViewModel CreateAddOrUpdateWebhookViewModel(AutomationAccount automationAccount,
			RunbookAsset runbook,
			Webhook webhook);

		IDialogViewModel CreateAddOrUpdateWebhookViewModel(AutomationAccount automationAccount,
			RunbookAsset runbook,
			Uri uri);

		VersionControl.IAddRunbookViewModel CreateAddRunbookViewModel(string path, string author);

		IDialogViewModel CreateAddScheduleAssetViewModel(AutomationAccount automationAccount);

		/// <summary>
		/// The parameterless overload below returns the same dialog type; which one is called
		/// depends only on whether a connection type is supplied.
		/// </summary>
		IDialogViewModel<SmartConnection> CreateAddSmartConnectionViewModel(ConnectionType connectionType);

		IDialogViewModel<SmartConnection> CreateAddSmartConnectionViewModel();

        IAddLightweightTagViewModel CreateAddTagHereViewModel(string sha1);

        IResourceViewModel CreateAutomationAccountViewModel(AutomationAccount automationAccount);

		IResourceViewModel CreateCertificateAssetsViewModel(IAutomationAccountViewModel parent);

		/// <summary>
		/// The seven clone methods from here down all take no arguments and return the same
		/// selector interface, so a caller can treat every clone source alike.
		/// </summary>
		IRepositorySelectorViewModel CreateCloneFromAzureViewModel();

		IRepositorySelectorViewModel CreateCloneFromBitbucketViewModel();

		IRepositorySelectorViewModel CreateCloneFromGitHubEnterpriseViewModel();

		IRepositorySelectorViewModel CreateCloneFromGitHubViewModel();

		IRepositorySelectorViewModel CreateCloneFromGitLabOnPremViewModel();

		IRepositorySelectorViewModel CreateCloneFromGitLabViewModel();

		IRepositorySelectorViewModel CreateCloneFromUriViewModel();

		IDialogViewModel CreateCloneRepositoryViewModel();

		IGroupViewModel CreateCloudViewModel();

		IGroupViewModel CreateCodeActivityScriptViewModel(ICodeActivityViewModel parent);

		IDialogViewModel CreateCodeViewerViewModel(Helpers.ICodeGenerator codeProvider);

		IDialogViewModel CreateCommitChangesViewModel();

		/// <summary>
		/// The helper factory passed in is a separate object from this one; the operand or
		/// condition view model receives it as an argument rather than through this interface.
		/// </summary>
		IDataSourceViewModel CreateComparisonConditionOperandViewModel(IDataSource dataSource,
			Helpers.IDataSourceViewModelFactory viewModelFactory);

		IConditionViewModel CreateConditionViewModel(IGraphicalCondition condition,
			Helpers.IGraphicalConditionViewModelFactory viewModelFactory);

		IResourceViewModel CreateConnectionAssetsViewModel(IAutomationAccountViewModel parent);

		ConnectionFieldViewModelBase CreateConnectionFieldViewModel(Models.ConnectionField connectionField, string value);

		IDialogViewModel<SmartConnection> CreateCopySmartConnectionViewModel(SmartConnection connection);

		IResourceViewModel CreateCredentialAssetsViewModel(IAutomationAccountViewModel parent);

		IGroupViewModel CreateCustomParametersViewModel(IParameterizedActivityViewModel parent);

		/// <summary>
		/// This and the next overload differ only in the second argument; passing a bare null for
		/// it is ambiguous between Parameter and SmartFilter and will not compile.
		/// </summary>
		IDataSourceViewModel CreateDataSourceViewModel(Activity parent, Parameter parameter, IDataSource dataSource);

		IDataSourceViewModel CreateDataSourceViewModel(Activity parent, SmartFilter filter, IDataSource dataSource);

		IDataSourceViewModel CreateDataSourceViewModel(CertificateAssetDataSource dataSource);

		IDataSourceViewModel CreateDataSourceViewModel(ConnectionAssetDataSource dataSource, Activity activity);

		IDataSourceViewModel CreateDataSourceViewModel(CredentialAssetDataSource dataSource);

		IDataSourceViewModel CreateDataSourceViewModel(VariableAssetDataSource dataSource);

		IDataSourceViewModel CreateDataSourceViewModel(ActivityOutputDataSource dataSource,
			Activity activity,
			IEnumerable<Activity> ancestors);

		/// <summary>
		/// A second overload at the end of the interface takes IEnumerable&lt;SmartOption&gt;
		/// instead of IEnumerable&lt;string&gt;; an argument typed as List&lt;string&gt; or
		/// string[] binds here, while a bare null for options matches both and does not compile.
		/// </summary>
		IDataSourceViewModel CreateDataSourceViewModel(ConstantValueDataSource dataSource, IEnumerable<string> options);

		IDataSourceViewModel CreateDataSourceViewModel(RunbookParameterDataSource dataSource, IGraphicalRunbook runbook);

		IDataSourceViewModel CreateDataSourceViewModel(PowerShellExpressionDataSource dataSource, RunbookElement runbookElement);

		Interfaces.IRunbookStudioScreen CreateDefaultTaskViewModel();

		IDialogViewModel CreateDiagnosticsViewModel(string diagnostics);

		IGroupViewModel CreateDiscoveryViewModel(ISmartActivityViewModel parent);

		IDataSourceViewModel CreateEmptyStringConstantDataSourceViewModel();

		IDataSourceViewModel CreateEmptyStringDataSourceViewModel();

		/// <summary>
		/// This method and CreateLinkConditionEditorViewModel both take an existing condition and
		/// return a dialog typed on IGraphicalCondition; the first is tied to an activity view
		/// model, the second to a link view model.
		/// </summary>
		IDialogViewModel<IGraphicalCondition> CreateExitConditionBuilder(IActivityViewModel activity, IGraphicalCondition condition);

		VersionControl.IExplorerViewModel CreateExplorerViewModel();

		IDialogViewModel CreateExportSmartConnectionsViewModel();

		IFavoriteActivityViewModel CreateFavoriteViewModel(FavoriteActivity favorite);

		IFileChangesViewModel CreateFileChangesViewModel();

		IFileChangeViewModel CreateFileStatusViewModel(FileStatusEntry statusEntry);

		/// <summary>
		/// The node type comes from DynamicData, whose tree nodes carry an item, a string key and
		/// child nodes; the working directory view model is passed as the parent of the resulting
		/// entry.
		/// </summary>
		IFileSystemInfoViewModel CreateFileSystemInfoViewModel(DynamicData.Node<VersionControl.GitFileSystemInfo, string> node, VersionControl.IWorkingDirectoryViewModel parent);

		IDialogViewModel CreateForcePushViewModel(GitBranch branch);

		IGitBranchesViewModel CreateGitBranchesViewModel();

		ITreeNodeViewModel CreateGitBranchViewModel(GitBranch branch);

		IGitChangeEntryViewModel CreateGitChangeEntryViewModel(GitCommit commit, VersionControl.GitChangeEntry changeEntry);

		IGitCommitDetailsViewModel CreateGitCommitDetailsViewModel(GitCommit commit);

		IGitCommitSummaryViewModel CreateGitCommitSummaryViewModel(GitCommit commit);

		IDialogViewModel CreateGitHistoryViewModel();

		IGitHostProfilesViewModel CreateGitHostProfilesViewModel();

		IGitAuthenticationViewModel CreateGitHostProfileViewModel(GitProvider hostingProvider);

		IGitProfilesViewModel CreateGitProfilesViewModel();

		IGitProfileViewModel CreateGitProfileViewModel(GitProfile profile);

		ITreeNodeViewModel CreateGitRemotesViewModel();

		IGitRemoteViewModel CreateGitRemoteViewModel(GitRemote remote);

		/// <summary>
		/// A DynamicData group holds the repositories that share one RecentlyUsedStatus value as
		/// their group key, with each repository keyed by a string.
		/// </summary>
		IGitRepositoryGroupViewModel CreateGitRepositoryGroupViewModel(DynamicData.IGroup<GitRepository, string, Helpers.RecentlyUsedStatus> group);

		IGitRepositoryListViewModel CreateGitRepositoryListViewModel();

		IGitRepositoryViewModel CreateGitRepositoryViewModel(GitRepository repository);

        /// <summary>
        /// Stashes and tags come back as IGitObjectViewModel, while single branches and the remote,
        /// stash and tag collections come back as ITreeNodeViewModel.
        /// </summary>
        ITreeNodeViewModel CreateGitStashesViewModel();

		IGitObjectViewModel CreateGitStashViewModel(GitStash stash);

        ITreeNodeViewModel CreateGitTagsViewModel();

		IGitObjectViewModel CreateGitTagViewModel(GitTag tag);

		IDialogViewModel CreateImportSmartConnectionsViewModel();

		IDialogViewModel CreateInitGitRepositoryViewModel();

		/// <summary>
		/// Unlike CreateActivityOutputDataSourcePathViewModel, no Activity instance is needed here,
		/// only its invocation type.
		/// </summary>
		IInvocationActivityOutputPathViewModel CreateInvocationActivityOutputPathViewModel(InvocationActivityType activityType, string outputPath);

		IGroupViewModel CreateJobScheduleListViewModel(IAutomationAccountViewModel parent, RunbookAsset asset);

		IDialogViewModel CreateJobStreamDetailsViewModel(RunbookJobStream jobStream);

		IGroupViewModel CreateJunctionActivityPropertiesViewModel(IActivityViewModel parent);

		IDialogViewModel CreateLicenseInformationViewModel();

		IDialogViewModel<IGraphicalCondition> CreateLinkConditionEditorViewModel(IActivityLinkViewModel parent,
			IGraphicalCondition condition);

		IGroupViewModel CreateLinkConditionViewModel(IActivityLinkViewModel parent);

		IGroupViewModel CreateLinkPropertiesViewModel(IActivityLinkViewModel parent);

		IActivityLinkViewModel CreateLinkViewModel(IGraphicalRunbookViewModel runbook, ActivityLink link);

        IGroupViewModel CreateMergeConflictsViewModel();

		IMergeConflictViewModel CreateMergeConflictViewModel(FileStatusEntry statusEntry);

		IDataSourceViewModel CreateNotConfiguredDataSourceViewModel();

		IDataSourceViewModel CreateNullConstantValueDataSourceViewModel();

		IDialogViewModel<Helpers.OutputPathInfo> CreateOutputPathViewModel(InvocationActivityType activityType);

		IGroupViewModel CreateParameterListViewModel(IParameterizedActivityViewModel parent);

		IGroupViewModel CreateParameterSetsViewModel(ICommandActivityViewModel parent);

		IParameterSetViewModel CreateParameterSetViewModel(string commandName, ParameterSet parameterSet);

		IParameterViewModel CreateParameterViewModel(IParameterizedActivityViewModel parent, Parameter parameter);

		IResourceViewModel CreatePowerShellCommandViewModel(PowerShellModule moduleInfo, string commandName);

		IResourceViewModel CreatePowerShellModuleViewModel(PowerShellModule moduleInfo);

		IProductInformationViewModel CreateProductInformationViewModel();

		IRecentFileListViewModel CreateRecentFileListViewModel();

		IRenameGitBranchViewModel CreateRenameGitBranchViewModel(GitBranch branch);

		IDialogViewModel CreateResolveSmartConnectionsViewModel(ISmartActivityViewModel activity);

		IResourceViewModel CreateResourceViewModel(IAutomationAccountViewModel automationAccount,
			CloudResource asset);

		IGroupViewModel CreateRetryBehaviorViewModel(ILoopableActivityViewModel parent);

		IDataSourceViewModel CreateRetryDataDataSourceViewModel(RetryDataDataSource dataSource);

		IGroupViewModel CreateRunbookAssetPropertiesViewModel(IAutomationAccountViewModel parent, RunbookAsset asset);

		IResourceViewModel CreateRunbookAssetsViewModel(IAutomationAccountViewModel parent);

		IRunbookElementViewModel CreateRunbookElementViewModel(IGraphicalRunbookViewModel runbook,
			RunbookElement runbookElement);

		IGroupViewModel CreateRunbookInputOutputViewModel(IGraphicalRunbookViewModel parent);

		/// <summary>
		/// The job streams arrive as a DynamicData observable cache keyed by string, which
		/// publishes additions, updates and removals over time rather than holding a fixed
		/// snapshot.
		/// </summary>
		IRunbookJobStreamsViewModel CreateRunbookJobStreamsViewModel(
			DynamicData.IObservableCache<RunbookJobStream, string> jobStreams);

		IJobStreamViewModel CreateRunbookJobStreamViewModel(RunbookJobStream jobStream);

		IDialogViewModel CreateRunbookJobViewModel(AutomationAccount automationAccount,
			RunbookAsset runbookResource,
			RunbookJob job);

		IGroupViewModel CreateRunbookLoggingViewModel(IRunbookViewModel parent);

		IRunbookOutputTypeViewModel CreateRunbookOutputTypeViewModel(IGraphicalRunbookViewModel runbook, RunbookOutput output);

		IRunbookParameterViewModel CreateRunbookParameterViewModel(IGraphicalRunbookViewModel runbook,
			RunbookParameter parameter);

		IGroupViewModel CreateRunbookPropertiesViewModel(IRunbookViewModel parent);

		IDialogViewModel CreateRunbookTagsViewModel(RunbookAsset runbookAsset);

		/// <summary>
		/// The dictionary of values is read-only through this signature and defaults to null, so a
		/// caller may omit it entirely.
		/// </summary>
		ITestJobParametersViewModel CreateRunbookTestJobParametersViewModel(RunbookAsset runbook, System.Collections.Generic.IReadOnlyDictionary<string, string> values = null);

		IDialogViewModel CreateRunbookTestJobViewModel(RunbookAsset runbookAsset);

		/// <summary>
		/// The two overloads split by source: a runbook type with a name, or an existing IRunbook
		/// instance.
		/// </summary>
		IRunbookViewModel CreateRunbookViewModel(RunbookType runbookType,
			string name);

		IRunbookViewModel CreateRunbookViewModel(IRunbook runbook);

		IResourceViewModel CreateScheduleAssetsViewModel(IAutomationAccountViewModel parent);

		ISetUpstreamBranchViewModel CreateSetUpstreamBranchViewModel(GitBranch branch);

		IShellViewModel CreateShellViewModel();
        
        IDialogViewModel CreateSmartConnectionsViewModel();

		/// <summary>
		/// The two CreateSmartFilterViewModel overloads return different types: with only the
		/// parent it yields an IGroupViewModel, while adding a FilterValue yields an
		/// ISmartFilterViewModel.
		/// </summary>
		IGroupViewModel CreateSmartFilterViewModel(ISmartActivityViewModel parent);

		ISmartFilterViewModel CreateSmartFilterViewModel(ISmartActivityViewModel parent, FilterValue filterValue);

		IDialogViewModel CreateSmartModuleLicenseViewModel(Models.Licensing.SmartModuleLicense license);

		ISmartPropertyViewModel CreateSmartPropertyViewModel(ISmartActivityViewModel parent, Parameter parameter);

		IDialogViewModel<RunbookJob> CreateStartRunbookJobViewModel(RunbookAsset runbookAsset);

		/// <summary>
		/// The result is typed only as IDisposable, so without a cast the caller can do nothing
		/// with it but dispose it; the caller holds that reference and decides when it ends.
		/// </summary>
		IDisposable CreateStatusBarViewModel();

		ISubscriptionViewModel CreateSubscriptionViewModel(Subscription subscription);

		/// <summary>
		/// Every CreateTaskViewModel overload returns the same screen type and is chosen at compile
		/// time by the parent's static type; an argument whose declared type implements two of
		/// these interfaces, with neither more specific, makes the call ambiguous and needs a cast
		/// to pick one.
		/// </summary>
		Interfaces.IRunbookStudioScreen CreateTaskViewModel(IRunbookElementViewModel parent);

		Interfaces.IRunbookStudioScreen CreateTaskViewModel(IActivityViewModel parent);

        Interfaces.IRunbookStudioScreen CreateTaskViewModel(ICodeActivityViewModel parent);

		Interfaces.IRunbookStudioScreen CreateTaskViewModel(ISmartActivityViewModel parent);

		Interfaces.IRunbookStudioScreen CreateTaskViewModel(ICommandActivityViewModel parent);

		/// <summary>
		/// This overload and the next take concrete view model classes rather than interfaces, so a
		/// caller must hold the object as that class for them to be selected.
		/// </summary>
		Interfaces.IRunbookStudioScreen CreateTaskViewModel(JunctionActivityViewModel parent);

		Interfaces.IRunbookStudioScreen CreateTaskViewModel(RunbookActivityViewModel parent);

		Interfaces.IRunbookStudioScreen CreateTaskViewModel(IActivityLinkViewModel parent);

		Interfaces.IRunbookStudioScreen CreateTaskViewModel(IGraphicalRunbookViewModel parent);

		Interfaces.IRunbookStudioScreen CreateTaskViewModel(IScriptedRunbookViewModel parent);

		Interfaces.IRunbookStudioScreen CreateTaskViewModel(IRunbookAssetViewModel parent);

		ITeamMenuViewModel CreateTeamMenuViewModel();

		IDialogViewModel CreateTenantsViewModel();

		IToolboxViewModel CreateToolboxViewModel();

		IDataSourceViewModel CreateUnassignedDataSourceViewModel();

		IDialogViewModel CreateUpdateScheduleAssetViewModel(AutomationAccount automationAccount,
			ScheduleAsset scheduleAsset);

		IDialogViewModel<SmartConnection> CreateUpdateSmartConnectionViewModel(SmartConnection connection);

		IDialogViewModel CreateUserOptionsViewModel();

		/// <summary>
		/// The validation result is FluentValidation's type, which carries the list of validation
		/// failures, passed alongside the runbook name.
		/// </summary>
		IDialogViewModel CreateValidationResultViewModel(string runbookName, ValidationResult validationResult);

		IResourceViewModel CreateVariableAssetsViewModel(IAutomationAccountViewModel parent);

		IGroupViewModel CreateWebhookListViewModel(IAutomationAccountViewModel parent, RunbookAsset asset);

		VersionControl.IWorkingDirectoryViewModel CreateWorkingDirectoryViewModel();

	    IDialogViewModel CreateImportTenantsViewModel();
	    /// <summary>
	    /// Pairs with the string-options overload of CreateDataSourceViewModel for
	    /// ConstantValueDataSource; the declared element type of the options sequence decides which
	    /// of the two is called.
	    /// </summary>
	    IDataSourceViewModel CreateDataSourceViewModel(ConstantValueDataSource dataSource, IEnumerable<SmartOption> options);
    }
}
