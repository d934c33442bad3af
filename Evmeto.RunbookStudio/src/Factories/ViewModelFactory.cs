/*
 * Builds the studio's view models and hands each the services it needs, plus this factory when it
 * must create children of its own. Services come from the Splat locator lazily on first use and
 * then stay cached. Many methods switch on a model's runtime type and forward to a typed overload
 * or constructor, throwing or returning a placeholder view model when nothing matches. Validators
 * are registered once by assembly scan and looked up by exact type, then by assignable type, then
 * as a fresh default. Task screens are group collections whose panel order fixes what the restored
 * SelectedGroupIndex points at.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Common;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.Serialization;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Services.Core;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Automation;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Evmeto.RunbookStudio.ViewModels.BackstageView.AccountSettings;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.ViewModels.SharedResources;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using Evmeto.RunbookStudio.Validators;
using Evmeto.RunbookStudio.VersionControl;
using Splat;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Factories
{
    /// <summary>
    /// Serves as both the view model factory and the validator source. Many view models receive
    /// this same instance, so the cached services, the validator map and the serializer held here
    /// are shared by the whole tree of view models it builds.
    /// </summary>
    public sealed class ViewModelFactory : IViewModelFactory, IValidatorFactory
    {
        /// <summary>
        /// Each service field below wraps a Lazy&lt;T&gt; that resolves through Locator.Current on
        /// its first Value read. After that the same instance is returned for the factory's
        /// lifetime, so registering a different service in the locator later has no effect on this
        /// factory.
        /// </summary>
        private readonly Lazy<IAzureService> _azureService;
        private readonly Lazy<IAutomationClientFactory> _clientFactory;
        private readonly Lazy<IDialogService> _dialogService;
        private readonly Lazy<IDocumentManager> _documentManager;
        private readonly Lazy<IDiscoveryService> _discoveryService;
        private readonly Lazy<IFileService> _fileService;
        private readonly Lazy<ILicenseService> _licenseService;
        private readonly Lazy<IMessageService> _messageService;
        /// <summary>
        /// Maps a view model type to one shared validator instance. Only
        /// RegisterValidatorsForViewModels fills it, during construction, and after that it is only
        /// read. So every GetValidator call for a registered type returns the same object.
        /// </summary>
        private readonly IDictionary<Type, IValidator> _validators = new Dictionary<Type, IValidator>();
        private readonly Lazy<ITeamService> _teamService;
        private readonly Lazy<ITenantService> _tenantService;
        /// <summary>
        /// The only dependency passed in rather than located. It is read directly by the serializer
        /// and by several view models, and the shell's panel widths are seeded from it.
        /// </summary>
        private readonly IUserOptions _userOptions;
        private readonly Lazy<IRunbookSerializer> _runbookSerializer;

        public ViewModelFactory(IUserOptions userOptions)
        {
            // Building the Lazy wrappers does not touch the locator. Resolution waits until a
            // property below is first read, so the factory can be constructed before these
            // services are registered.
            _azureService = new Lazy<IAzureService>(() => Locator.Current.GetService<IAzureService>());
            _clientFactory = new Lazy<IAutomationClientFactory>(() => Locator.Current.GetService<IAutomationClientFactory>());
            _dialogService = new Lazy<IDialogService>(() => Locator.Current.GetService<IDialogService>());
            _documentManager = new Lazy<IDocumentManager>(() => Locator.Current.GetService<IDocumentManager>());
            _discoveryService = new Lazy<IDiscoveryService>(() => Locator.Current.GetService<IDiscoveryService>());
            _fileService = new Lazy<IFileService>(() => Locator.Current.GetService<IFileService>());
            _licenseService = new Lazy<ILicenseService>(() => Locator.Current.GetService<ILicenseService>());
            _messageService = new Lazy<IMessageService>(() => Locator.Current.GetService<IMessageService>());
            _teamService = new Lazy<ITeamService>(() => Locator.Current.GetService<ITeamService>());
            _tenantService = new Lazy<ITenantService>(() => Locator.Current.GetService<ITenantService>());
            // The serializer's initializer is CreateRunbookSerializer, which reads
            // DiscoveryService, FileService and _userOptions. Assigning _userOptions on the next
            // line is still early enough, because the initializer runs only on the first
            // RunbookSerializer read, after the constructor has finished.
            _runbookSerializer = new Lazy<IRunbookSerializer>(CreateRunbookSerializer);
            // Ensure.Any.IsNotNull throws on null and otherwise returns the argument. A missing
            // options object therefore fails construction here, instead of surfacing later inside
            // some view model.
            _userOptions = Ensure.Any.IsNotNull(userOptions);

            // Runs last, so the validator map is complete before any caller can reach
            // GetValidator. Every registered validator is instantiated here, eagerly, once.
            RegisterValidatorsForViewModels();
        }

        /// <summary>
        /// Public so callers can reach the automation client factory. Like the private properties
        /// below, the first read forces the locator lookup and later reads return the cached
        /// instance.
        /// </summary>
        public IAutomationClientFactory AzureClients => _clientFactory.Value;

        private IAzureService AzureService => _azureService.Value;

        private IDialogService DialogService => _dialogService.Value;

        private IDiscoveryService DiscoveryService => _discoveryService.Value;

        private IDocumentManager DocumentManager => _documentManager.Value;

        private IFileService FileService => _fileService.Value;

        private ILicenseService LicenseService => _licenseService.Value;

        private IMessageService MessageService => _messageService.Value;

        /// <summary>
        /// Always returns the one cached serializer. Calling CreateRunbookSerializer directly
        /// instead builds a new serializer each time.
        /// </summary>
        public IRunbookSerializer RunbookSerializer => _runbookSerializer.Value;

        public ITeamService TeamService => _teamService.Value;

        public ITenantService TenantService => _tenantService.Value;

        /// <summary>
        /// Delegates to the Type overload and casts the result. When the validator found was
        /// registered for a base class or interface of T, the cast relies on FluentValidation's
        /// IValidator&lt;in T&gt; being contravariant. If the returned object does not implement
        /// IValidator&lt;T&gt; for T, the cast throws InvalidCastException.
        /// </summary>
        public IValidator<T> GetValidator<T>()
        {
            return (IValidator<T>) GetValidator(typeof(T));
        }

        /// <summary>
        /// Lookup order: first an exact registration for targetType, then the first registered key
        /// that targetType derives from or implements, then a new DefaultValidator closed over
        /// targetType. Only the first two return cached instances; the fallback builds a fresh
        /// validator on every call.
        /// </summary>
        public IValidator GetValidator(Type targetType)
        {
            if (_validators.TryGetValue(targetType, out var validator))
                return validator;

            // If no key matches, FirstOrDefault yields a default KeyValuePair whose Value is null,
            // and the null test sends control on to the fallback. If several keys match, for
            // example a base class and an interface that are both registered, the winner is
            // whichever entry the dictionary enumerates first, not the closest type.
            if (_validators.FirstOrDefault(x => x.Key.IsAssignableFrom(targetType)) .Value is var baseValidator && baseValidator != null)
                return baseValidator;

            // MakeGenericType closes the open generic over the requested type, so an argument Foo
            // gives DefaultValidator<Foo>. The instance is not stored in _validators.
            return (IValidator) typeof(DefaultValidator<>).MakeGenericType(targetType).CreateInstance();
        }

        public IDialogViewModel CreateAboutDialog()
        {
            // The busy cursor covers only the constructor call. The using block disposes it as the
            // method returns, so it is not shown while the dialog is displayed afterwards.
            using (MessageService.ShowBusyCursor())
            {
                return new AboutViewModel(FileService, MessageService);
            }
        }

        public IAccountMenuViewModel CreateAccountMenuViewModel()
        {
            return new AccountMenuViewModel(DialogService, AzureService);
        }

        public IGroupViewModel CreateActiveRepositoryViewModel()
        {
            // Receives the factory itself, so the repository panel builds its children through the
            // same cached services.
            return new ActiveRepositoryViewModel(LicenseService, MessageService, TeamService, this);
        }

        /// <summary>
        /// Dispatches on the runtime type of activity to the private typed overloads at the end of
        /// the class. Each case variable has a concrete type, so overload resolution binds to those
        /// overloads rather than back to this method. Any other activity type, and a null activity,
        /// gets a UserDefinedOutputPathViewModel that holds the raw path.
        /// </summary>
        public IInvocationActivityOutputPathViewModel CreateActivityOutputDataSourcePathViewModel(Activity activity,
            string path)
        {
            switch (activity)
            {
                case CommandActivity commandActivity:
                    return CreateActivityOutputDataSourcePathViewModel(commandActivity, path);
                case InvokeRunbookActivity invokeRunbookActivity:
                    return CreateActivityOutputDataSourcePathViewModel(invokeRunbookActivity, path);
                case SmartActivity smartActivity:
                    return CreateActivityOutputDataSourcePathViewModel(smartActivity, path);
            }

            return new UserDefinedOutputPathViewModel(path);
        }

        public IGroupViewModel CreateActivityPropertiesViewModel(IActivityViewModel parent)
        {
            return new ActivityPropertiesViewModel(parent, MessageService);
        }

        public IActivityViewModel CreateActivityViewModel(IGraphicalRunbookViewModel runbook,
            Models.Activity activity)
        {
            // Both arguments are checked first. A null activity therefore throws here, rather than
            // reaching the InvalidOperationException below, whose message reads activity.Name.
            Ensure.Any.IsNotNull(runbook, nameof(runbook));
            Ensure.Any.IsNotNull(activity, nameof(activity));

            // Cases are tested from top to bottom. If one of these activity classes ever derives
            // from another, the derived case must come first to be reached.
            switch (activity)
            {
                case CommandActivity commandActivity:
                    return CreateActivityViewModel(runbook, commandActivity);
                case InvokeRunbookActivity invokeRunbookActivity:
                    return CreateActivityViewModel(runbook, invokeRunbookActivity);
                case SmartActivity smartActivity:
                    return CreateActivityViewModel(runbook, smartActivity);
                case JunctionActivity junctionActivity:
                    return CreateActivityViewModel(runbook, junctionActivity);
                case WorkflowScriptActivity workflowScriptActivity:
                    return CreateActivityViewModel(runbook, workflowScriptActivity);
            }

            // Reached for any activity type that has no case above.
            throw new InvalidOperationException(
                $"Failed to create view model for activity {activity.Name}.");
        }

        /// <summary>
        /// Annotated tags here and lightweight tags in CreateAddTagHereViewModel both take a commit
        /// sha1 and the TeamService.Tags collection; only the view model class differs.
        /// </summary>
        public IAddAnnotatedGitTagHereViewModel CreateAddAnnotatedGitTagViewModel(string sha1)
        {
            return new AddAnnotatedGitTagViewModel(sha1,
                MessageService,
                TeamService.Tags);
        }

        public IAddGitBranchFromTagViewModel CreateAddGitBranchFromTagViewModel(GitTag tag)
        {
            // Branching from a tag needs both the branch collection and the tag collection, with
            // the tag passed as the last argument.
            return new AddGitBranchFromTagViewModel(MessageService, TeamService.Branches,
                TeamService.Tags, tag);
        }

        public IAddGitBranchHereViewModel CreateAddGitBranchHereViewModel(GitCommit gitCommit)
        {
            // The null check comes before the gitCommit.Id read below, so a null commit raises an
            // argument exception instead of a NullReferenceException.
            Ensure.That(gitCommit, nameof(gitCommit)).IsNotNull();

            return new AddGitBranchHereViewModel(gitCommit.Id, MessageService, TeamService.Branches);
        }

        public IAddGitBranchViewModel CreateAddGitBranchViewModel(GitBranch branch)
        {
            return new AddGitBranchViewModel(branch,
                MessageService, TeamService.Branches);
        }

        public IAddGitStashViewModel CreateAddGitStashViewModel()
        {
            return new AddGitStashViewModel(DocumentManager, MessageService, TeamService);
        }

        public IDialogViewModel CreateAddOrUpdateCertificateAssetViewModel(AutomationAccount automationAccount,
            CertificateAsset certificateAsset = null)
        {
            // A non-null asset selects the update dialog, which takes neither the automation
            // account nor DialogService. A null asset selects the add dialog, which takes the
            // account and DialogService but not FileService.
            if (certificateAsset != null)
            {
                return new UpdateCertificateAssetViewModel(certificateAsset, AzureService, FileService, MessageService);
            }

            return new AddCertificateAssetViewModel(automationAccount, AzureService, DialogService,
                MessageService);
        }

        public IDialogViewModel CreateAddOrUpdateConnectionAssetViewModel(AutomationAccount automationAccount,
            ConnectionAsset connectionAsset = null)
        {
            // Unlike certificates, connections use one view model class for both cases, given
            // either the asset or null. It also receives DiscoveryService, LicenseService and this
            // factory.
            return new AddOrUpdateConnectionAssetViewModel(automationAccount, AzureService, DiscoveryService,
                LicenseService, MessageService,
                this, connectionAsset);
        }

        public IDialogViewModel CreateAddOrUpdateCredentialAssetViewModel(AutomationAccount automationAccount,
            CredentialAsset credentialAsset = null)
        {
            return new AddOrUpdateCredentialAssetViewModel(automationAccount, AzureService, DialogService,
                MessageService, credentialAsset);
        }

        public IAddOrUpdateGitProfileViewModel CreateAddOrUpdateGitProfileViewModel(GitProfile profile = null)
        {
            // The profile argument is passed through unchanged, null included, so one class
            // receives both the add case and the edit case.
            return new AddOrUpdateGitProfileViewModel(MessageService, TeamService.Profiles, profile);
        }

        public IDialogViewModel CreateAddOrUpdateGitRemoteViewModel(GitRemote remote)
        {
            return new AddOrUpdateGitRemoteViewModel(TeamService, MessageService, remote);
        }

        public IDialogViewModel CreateAddOrUpdateJobScheduleViewModel(AutomationAccount automationAccount,
            RunbookAsset runbook, JobSchedule jobSchedule = null)
        {
            return new AddOrUpdateJobScheduleViewModel(automationAccount, runbook, AzureService, MessageService,
                jobSchedule);
        }

        public IAddOrUpdateRunbookParameterViewModel CreateAddOrUpdateRunbookParameterViewModel(
            IGraphicalRunbookViewModel runbook, RunbookParameter runbookParameter = null)
        {
            return new AddOrUpdateRunbookParameterViewModel(runbook, MessageService, runbookParameter);
        }

        public IDialogViewModel CreateAddScheduleAssetViewModel(AutomationAccount automationAccount)
        {
            // The add dialog is given an explicit null schedule. Updates go through
            // CreateUpdateScheduleAssetViewModel below, which passes the existing asset to a
            // different class.
            return new AddScheduleAssetViewModel(automationAccount, AzureService, DialogService, MessageService,
                null);
        }

        public IDialogViewModel CreateUpdateScheduleAssetViewModel(AutomationAccount automationAccount,
            ScheduleAsset scheduleAsset)
        {
            return new UpdateScheduleAssetViewModel(automationAccount, AzureService, DialogService, MessageService,
                scheduleAsset);
        }

        public IDialogViewModel CreateAddOrUpdateTenantViewModel(Tenant tenant = null)
        {
            // Unlike the asset dialogs, the tenant dialog receives the user options as well as
            // TenantService.
            return new AddOrUpdateTenantViewModel(_userOptions, MessageService, TenantService, tenant);
        }

        public IDialogViewModel CreateAddOrUpdateVariableAssetViewModel(AutomationAccount automationAccount,
            VariableAsset variableAsset = null)
        {
            return new AddOrUpdateVariableAssetViewModel(automationAccount, AzureService, MessageService, variableAsset);
        }

        public IDialogViewModel CreateAddOrUpdateWebhookViewModel(AutomationAccount automationAccount,
            RunbookAsset runbook, Webhook webhook)
        {
            return new AddOrUpdateWebhookViewModel(automationAccount, runbook, AzureService, MessageService, webhook);
        }

        public IDialogViewModel CreateAddOrUpdateWebhookViewModel(AutomationAccount automationAccount,
            RunbookAsset runbook,
            Uri uri)
        {
            // Overload that takes a Uri in place of a Webhook. Both overloads construct the same
            // view model class, using different constructor arguments.
            return new AddOrUpdateWebhookViewModel(automationAccount, runbook, AzureService, MessageService, uri);
        }

        public IAddRunbookViewModel CreateAddRunbookViewModel(string location, string author)
        {
            // location must be non-null and non-empty, while author need only be non-null, so an
            // empty author string passes.
            Ensure.String.IsNotNullOrEmpty(location);
            Ensure.String.IsNotNull(author);

            return new AddRunbookViewModel(location, author, RunbookSerializer, DocumentManager, MessageService,
                _userOptions);
        }

        public IDialogViewModel<SmartConnection> CreateAddSmartConnectionViewModel(ConnectionType connectionType)
        {
            // This overload passes the connection type to the constructor, and the parameterless
            // overload below does not. Both share the connection store from
            // DiscoveryService.Connections.
            return new AddSmartConnectionViewModel(connectionType, DiscoveryService.Connections, MessageService,
                TenantService, this);
        }

        public IDialogViewModel<SmartConnection> CreateAddSmartConnectionViewModel()
        {
            return new AddSmartConnectionViewModel(DiscoveryService.Connections, MessageService, TenantService,
                this);
        }

        public IAddLightweightTagViewModel CreateAddTagHereViewModel(string sha1)
        {
            return new AddGitTagViewModel(sha1, MessageService, TeamService.Tags);
        }

        public IResourceViewModel CreateAutomationAccountViewModel(AutomationAccount automationAccount)
        {
            // The automation account view model receives the widest set of services here,
            // including the shared serializer, and this factory for building its asset lists.
            return new AutomationAccountViewModel(automationAccount, AzureService, DialogService, DocumentManager,
                FileService, LicenseService,
                MessageService,
                RunbookSerializer,
                this);
        }

        public IResourceViewModel CreateCertificateAssetsViewModel(IAutomationAccountViewModel parent)
        {
            return new CertificateAssetsViewModel(parent, MessageService, this);
        }

        public IRepositorySelectorViewModel CreateCloneFromAzureViewModel()
        {
            // The seven clone-source methods from here down all pass the same four services; only
            // the concrete class differs.
            return new CloneFromAzureViewModel(DialogService, FileService, MessageService, TeamService);
        }

        public IRepositorySelectorViewModel CreateCloneFromBitbucketViewModel()
        {
            return new CloneFromBitbucketViewModel(DialogService, FileService, MessageService, TeamService);
        }

        public IRepositorySelectorViewModel CreateCloneFromGitHubEnterpriseViewModel()
        {
            return new CloneFromGitHubEnterpriseViewModel(DialogService, FileService, MessageService, TeamService);
        }

        public IRepositorySelectorViewModel CreateCloneFromGitHubViewModel()
        {
            return new CloneFromGitHubViewModel(DialogService, FileService, MessageService, TeamService);
        }

        public IRepositorySelectorViewModel CreateCloneFromGitLabOnPremViewModel()
        {
            return new CloneFromGitLabOnPremViewModel(DialogService, FileService, MessageService, TeamService);
        }

        public IRepositorySelectorViewModel CreateCloneFromGitLabViewModel()
        {
            return new CloneFromGitLabViewModel(DialogService, FileService, MessageService, TeamService);
        }

        public IRepositorySelectorViewModel CreateCloneFromUriViewModel()
        {
            return new CloneFromUriViewModel(DialogService, FileService, MessageService, TeamService);
        }

        public IDialogViewModel CreateCloneRepositoryViewModel()
        {
            // This factory is the clone dialog's only dependency.
            return new CloneRepositoryViewModel(this);
        }

        public IGroupViewModel CreateCloudViewModel()
        {
            return new CloudViewModel(AzureService, DialogService, MessageService, this);
        }

        public IGroupViewModel CreateCodeActivityScriptViewModel(ICodeActivityViewModel parent)
        {
            return new CodeActivityCodeViewModel(parent, FileService, MessageService);
        }

        public IDialogViewModel CreateCodeViewerViewModel(ICodeGenerator codeProvider)
        {
            return new CodeViewerViewModel(codeProvider, FileService, MessageService);
        }

        public IDialogViewModel CreateCommitChangesViewModel()
        {
            return new CommitChangesViewModel(DialogService, MessageService, TeamService);
        }

        public IDataSourceViewModel CreateComparisonConditionOperandViewModel(IDataSource dataSource,
            IDataSourceViewModelFactory viewModelFactory)
        {
            // DataType is set by the object initializer after the constructor has run. Because of
            // dataSource?.TypeName, a null data source hands a null type name to TypeHelper
            // instead of throwing here.
            return new ComparisonConditionOperandViewModel(dataSource, viewModelFactory)
            {
                DataType = TypeHelper.GetUnderlyingTypeFromName(dataSource?.TypeName)
            };
        }

        public IConditionViewModel CreateConditionViewModel(IGraphicalCondition condition,
            IGraphicalConditionViewModelFactory viewModelFactory)
        {
            // A new GraphicalConditionValidator is built on each call rather than taken from
            // _validators.
            var validator = new GraphicalConditionValidator();

            switch (condition)
            {
                case GraphicalConditionGroup conditionGroup:
                    return new ConditionGroupViewModel(conditionGroup, validator, viewModelFactory);
                case GraphicalComparisonCondition comparisonCondition:
                    // A lone comparison is wrapped in a new group whose only member is that same
                    // comparison object. The view model therefore always works on a group, and the
                    // comparison is shared with the wrapper, not copied.
                    return new ConditionGroupViewModel(
                        new GraphicalConditionGroup {Conditions = {comparisonCondition}}, validator, viewModelFactory);
                default:
                    // Also reached when condition is null, because a null value matches no type
                    // pattern.
                    throw new ArgumentException("The condition is not a valid graphical condition object.");
            }
        }

        public IResourceViewModel CreateConnectionAssetsViewModel(IAutomationAccountViewModel parent)
        {
            return new ConnectionAssetsViewModel(parent, MessageService, this);
        }

        public ConnectionFieldViewModelBase CreateConnectionFieldViewModel(ConnectionField connectionField,
            string value)
        {
            Ensure.That(connectionField, nameof(connectionField)).IsNotNull();

            // Encrypted fields get the secure variant, which is built without DialogService.
            if (connectionField.IsEncrypted)
            {
                return new SecureConnectionFieldViewModel(connectionField, value);
            }

            return new ConnectionFieldViewModel(connectionField, value, DialogService);
        }

        public IDialogViewModel<SmartConnection> CreateCopySmartConnectionViewModel(SmartConnection connection)
        {
            Ensure.That(connection, nameof(connection)).IsNotNull();

            return new CopySmartConnectionViewModel(connection, DiscoveryService.Connections, MessageService,
                TenantService, this);
        }

        public IResourceViewModel CreateCredentialAssetsViewModel(IAutomationAccountViewModel parent)
        {
            return new CredentialAssetsViewModel(parent, MessageService, this);
        }

        public IGroupViewModel CreateCustomParametersViewModel(IParameterizedActivityViewModel parent)
        {
            return new CustomParametersViewModel(parent, MessageService);
        }

        public IDataSourceViewModel CreateDataSourceViewModel(Activity parent, Parameter parameter,
            IDataSource dataSource)
        {
            // Only parent and parameter are checked. A null dataSource matches no case and yields
            // a NullDataSourceViewModel.
            Ensure.That(parent, nameof(parent)).IsNotNull();
            Ensure.That(parameter, nameof(parameter)).IsNotNull();

            switch (dataSource)
            {
                case ActivityOutputDataSource activityDataSource:
                    // The parent's ancestors are computed again on every call and passed to the
                    // output view model together with the parent.
                    var ancestors = parent.FindAncestors();
                    return CreateDataSourceViewModel(activityDataSource, parent, ancestors);
                case CertificateAssetDataSource certificateDataSource:
                    return CreateDataSourceViewModel(certificateDataSource);
                case CredentialAssetDataSource credentialDataSource:
                    return CreateDataSourceViewModel(credentialDataSource);
                case ConnectionAssetDataSource connectionDataSource:
                    return CreateDataSourceViewModel(connectionDataSource, parent);
                case VariableAssetDataSource variableAssetDataSource:
                    return CreateDataSourceViewModel(variableAssetDataSource);
                case ConstantValueDataSource constantValueDataSource:
                    // This case changes the model itself. TypeName is always overwritten with the
                    // parameter's type. Value is filled from parameter.DefaultValue only when it
                    // is null, so a null Value with a default of 10 becomes 10, while an existing
                    // Value of 5 stays 5.
                    constantValueDataSource.TypeName = parameter.TypeName;
                    constantValueDataSource.Value ??= parameter.DefaultValue;
                    return CreateDataSourceViewModel(constantValueDataSource, parameter.Values);
                case PowerShellExpressionDataSource powerShellExpressionDataSource:
                    return CreateDataSourceViewModel(powerShellExpressionDataSource, parent);
                case RunbookParameterDataSource runbookParameterDataSource:
                    // The parameter view model is given the parent activity's Runbook, not the
                    // activity itself.
                    return CreateDataSourceViewModel(runbookParameterDataSource, parent.Runbook);
                case EmptyStringConstantValueDataSource _:
                    return new EmptyStringConstantValueDataSourceViewModel(MessageService);
                case NullConstantValueDataSource _:
                    return new NullConstantValueDataSourceViewModel(MessageService);
                // Unrecognised data source types fall back to NullDataSourceViewModel rather than
                // throwing.
                default:
                    return new NullDataSourceViewModel(MessageService);
            }
        }

        public IDataSourceViewModel CreateDataSourceViewModel(Activity parent, SmartFilter filter,
            IDataSource dataSource)
        {
            Ensure.That(parent, nameof(parent)).IsNotNull();

            // A null filter or a null data source short-circuits to NullDataSourceViewModel, so
            // here a null filter is not an argument error.
            if (filter == null || dataSource == null)
                return new NullDataSourceViewModel(MessageService);

            switch (dataSource)
            {
                case ActivityOutputDataSource activityDataSource:
                    var ancestors = parent.FindAncestors();
                    return CreateDataSourceViewModel(activityDataSource, parent, ancestors);
                case CertificateAssetDataSource certificateDataSource:
                    return CreateDataSourceViewModel(certificateDataSource);
                case CredentialAssetDataSource credentialDataSource:
                    return CreateDataSourceViewModel(credentialDataSource);
                case ConnectionAssetDataSource connectionDataSource:
                    return CreateDataSourceViewModel(connectionDataSource, parent);
                case VariableAssetDataSource variableAssetDataSource:
                    return CreateDataSourceViewModel(variableAssetDataSource);
                case ConstantValueDataSource constantValueDataSource:
                    // Only TypeName is copied from the filter. Unlike the parameter overload, no
                    // default is written into a null Value.
                    constantValueDataSource.TypeName = filter.TypeName;
                    return CreateDataSourceViewModel(constantValueDataSource, filter.Values);
                case PowerShellExpressionDataSource powerShellExpressionDataSource:
                    return CreateDataSourceViewModel(powerShellExpressionDataSource, parent);
                case RunbookParameterDataSource runbookParameterDataSource:
                    return CreateDataSourceViewModel(runbookParameterDataSource, parent.Runbook);
                case EmptyStringConstantValueDataSource _:
                    return new EmptyStringConstantValueDataSourceViewModel(MessageService);
                case NullConstantValueDataSource _:
                    return new NullConstantValueDataSourceViewModel(MessageService);
                default:
                    return new NullDataSourceViewModel(MessageService);
            }
        }

        public IDataSourceViewModel CreateDataSourceViewModel(CertificateAssetDataSource dataSource)
        {
            return new CertificateAssetDataSourceViewModel(dataSource, AzureService, MessageService);
        }

        public IDataSourceViewModel CreateDataSourceViewModel(ConnectionAssetDataSource dataSource, Activity activity)
        {
            // Only smart activities supply a module name, taken from their activity type. Any
            // other activity, and a null one, gives an empty string.
            var moduleName = activity is SmartActivity smartActivity
                ? smartActivity.ActivityType.ModuleName
                : string.Empty;

            return new ConnectionAssetDataSourceViewModel(dataSource, moduleName, AzureService, MessageService);
        }

        public IDataSourceViewModel CreateDataSourceViewModel(CredentialAssetDataSource dataSource)
        {
            return new CredentialAssetDataSourceViewModel(dataSource, AzureService, MessageService);
        }

        public IDataSourceViewModel CreateDataSourceViewModel(VariableAssetDataSource dataSource)
        {
            return new VariableAssetDataSourceViewModel(dataSource, AzureService, MessageService);
        }


        public IDataSourceViewModel CreateDataSourceViewModel(ActivityOutputDataSource dataSource, Activity activity,
            IEnumerable<Activity> ancestors)
        {
            return new ActivityOutputDataSourceViewModel(dataSource, activity, ancestors, MessageService, this);
        }

        public IDataSourceViewModel CreateDataSourceViewModel(ConstantValueDataSource dataSource,
            IEnumerable<string> options)
        {
            // Each option string is wrapped in a SmartOption. Select is deferred, so the wrapping
            // happens whenever the view model enumerates the sequence. A null options argument
            // makes Select throw ArgumentNullException immediately.
            return new ConstantValueDataSourceViewModel(dataSource, options.Select(x => new SmartOption(x)),
                MessageService);
        }

        public IDataSourceViewModel CreateDataSourceViewModel(ConstantValueDataSource dataSource,
            IEnumerable<SmartOption> options)
        {
            return new ConstantValueDataSourceViewModel(dataSource, options, MessageService);
        }

        public IDataSourceViewModel CreateDataSourceViewModel(RunbookParameterDataSource dataSource,
            IGraphicalRunbook runbook)
        {
            return new RunbookParameterDataSourceViewModel(dataSource, runbook, MessageService);
        }

        public IDataSourceViewModel CreateDataSourceViewModel(PowerShellExpressionDataSource dataSource,
            RunbookElement runbookElement)
        {
            return new PowerShellExpressionDataSourceViewModel(dataSource, runbookElement, FileService, MessageService);
        }


        public IRunbookStudioScreen CreateDefaultTaskViewModel()
        {
            return new DefaultDesignerViewModel(MessageService);
        }

        public IDialogViewModel CreateDiagnosticsViewModel(string diagnostics)
        {
            return new DiagnosticsViewModel(MessageService, FileService, diagnostics);
        }

        public IGroupViewModel CreateDiscoveryViewModel(ISmartActivityViewModel parent)
        {
            return new DiscoveryViewModel(parent, DiscoveryService.Connections, DialogService, MessageService, this);
        }

        public IDataSourceViewModel CreateEmptyStringConstantDataSourceViewModel()
        {
            return new EmptyStringConstantValueDataSourceViewModel(MessageService);
        }

        /// <summary>
        /// Builds the same class as CreateEmptyStringConstantDataSourceViewModel above.
        /// </summary>
        public IDataSourceViewModel CreateEmptyStringDataSourceViewModel()
        {
            return new EmptyStringConstantValueDataSourceViewModel(MessageService);
        }

        public IDialogViewModel<IGraphicalCondition> CreateExitConditionBuilder(IActivityViewModel activity,
            IGraphicalCondition condition)
        {
            return new ExitConditionBuilderViewModel(activity, condition, MessageService, this);
        }

        public IExplorerViewModel CreateExplorerViewModel()
        {
            return new ExplorerViewModel(MessageService, this);
        }

        public IDialogViewModel CreateExportSmartConnectionsViewModel()
        {
            return new ExportSmartConnectionsViewModel(DiscoveryService.Connections, DialogService, MessageService,
                TenantService);
        }

        public IFavoriteActivityViewModel CreateFavoriteViewModel(FavoriteActivity favorite)
        {
            return new FavoriteActivityViewModel(favorite, DocumentManager, DiscoveryService, MessageService);
        }

        public IFileChangesViewModel CreateFileChangesViewModel()
        {
            return new FileChangesViewModel(DialogService, DocumentManager, LicenseService, MessageService,
                TeamService,
                this);
        }

        public IFileChangeViewModel CreateFileStatusViewModel(FileStatusEntry statusEntry)
        {
            return new FileChangeViewModel(statusEntry, DialogService, DocumentManager, FileService, MessageService,
                TeamService);
        }

        public IFileSystemInfoViewModel CreateFileSystemInfoViewModel(Node<GitFileSystemInfo, string> node,
            IWorkingDirectoryViewModel parent)
        {
            Ensure.That(node, nameof(node)).IsNotNull();

            // Files and directories get different view model classes. Only the directory one
            // receives this factory and the whole TeamService; the file one gets only
            // TeamService.Changes.
            if (!node.Item.IsDirectory)
            {
                return new FileInfoViewModel(node, parent, DocumentManager, FileService, TeamService.Changes,
                    MessageService);
            }

            return new DirectoryInfoViewModel(node, parent, DialogService, FileService, MessageService, TeamService, this);
        }

        public IDialogViewModel CreateForcePushViewModel(GitBranch branch)
        {
            return new ForcePushViewModel(MessageService, TeamService, branch);
        }

        public IGitBranchesViewModel CreateGitBranchesViewModel()
        {
            return new GitBranchesViewModel(DialogService, MessageService, TeamService, this);
        }

        public ITreeNodeViewModel CreateGitBranchViewModel(GitBranch branch)
        {
            Ensure.That(branch, nameof(branch)).IsNotNull();

            // Local branches get GitBranchViewModel, which also needs DocumentManager. Remote
            // branches get GitRemoteBranchViewModel, which does not.
            if (!branch.IsRemote)
            {
                return new GitBranchViewModel(branch,
                    DialogService, DocumentManager,
                    MessageService,
                    TeamService);
            }

            return new GitRemoteBranchViewModel(branch, DialogService, MessageService, TeamService);
        }

        public IGitChangeEntryViewModel CreateGitChangeEntryViewModel(GitCommit commit,
            GitChangeEntry changeEntry)
        {
            // Change entries are given the serializer and DiscoveryService along with the file and
            // team services.
            return new GitChangeEntryViewModel(commit, changeEntry, DialogService,
                DiscoveryService, DocumentManager,
                FileService,
                TeamService,
                RunbookSerializer,
                this);
        }

        public IGitCommitDetailsViewModel CreateGitCommitDetailsViewModel(GitCommit commit)
        {
            return new GitCommitDetailsViewModel(commit, TeamService, this);
        }

        public IGitCommitSummaryViewModel CreateGitCommitSummaryViewModel(GitCommit commit)
        {
            return new GitCommitSummaryViewModel(commit, DialogService,
                DocumentManager, FileService, MessageService, TeamService);
        }

        public IDialogViewModel CreateGitHistoryViewModel()
        {
            return new GitHistoryViewModel(MessageService, TeamService, this);
        }

        public IGitHostProfilesViewModel CreateGitHostProfilesViewModel()
        {
            return new GitAuthenticationMenuViewModel(this, MessageService);
        }

        /// <summary>
        /// AzureDevOps, GitHub, GitLab, GitLab self-managed and GitHub Enterprise share the advanced
        /// authentication view model, which holds the host domain. Bitbucket has its own, and it is
        /// not given the provider.
        /// </summary>
        public IGitAuthenticationViewModel CreateGitHostProfileViewModel(GitProvider provider)
        {
            switch (provider)
            {
                case GitProvider.AzureDevOps:
                case GitProvider.GitHub:
                case GitProvider.GitLab:
                case GitProvider.GitLabSelfManaged:
                case GitProvider.GitHubEnterprise:
                    return new AdvancedGitAuthenticationViewModel(provider, DialogService, MessageService,
                        TeamService);
                case GitProvider.Bitbucket:
                    return new BitbucketAuthenticationViewModel(DialogService, MessageService, TeamService);
                default:
                    // Any provider value not listed above ends here, including an integer cast to
                    // GitProvider that is outside the enum.
                    throw new ArgumentException($"The git hosting provider '{provider} is not supported.'");
            }
        }

        public IGitProfilesViewModel CreateGitProfilesViewModel()
        {
            return new GitProfilesViewModel(DialogService, MessageService, TeamService, this);
        }

        public IGitProfileViewModel CreateGitProfileViewModel(GitProfile profile)
        {
            return new GitProfileViewModel(profile, DialogService, TeamService);
        }

        public ITreeNodeViewModel CreateGitRemotesViewModel()
        {
            return new GitRemotesViewModel(DialogService, MessageService, TeamService, this);
        }

        public IGitRemoteViewModel CreateGitRemoteViewModel(GitRemote remote)
        {
            return new GitRemoteViewModel(remote, DialogService, MessageService, TeamService, this);
        }

        public IGitRepositoryGroupViewModel CreateGitRepositoryGroupViewModel(IGroup<GitRepository, string, RecentlyUsedStatus> group)
        {
            // The group comes from a DynamicData grouping that keys repositories by string and
            // groups them by RecentlyUsedStatus.
            return new GitRepositoryGroupViewModel(group, this);
        }

        public IGitRepositoryListViewModel CreateGitRepositoryListViewModel()
        {
            return new GitRepositoryListViewModel(DialogService, TeamService, this);
        }

        public IGitRepositoryViewModel CreateGitRepositoryViewModel(GitRepository repository)
        {
            return new GitRepositoryViewModel(repository, DialogService, FileService, TeamService);
        }

        public ITreeNodeViewModel CreateGitStashesViewModel()
        {
            return new GitStashesViewModel(DialogService, DocumentManager, MessageService, TeamService, this);
        }

        public IGitObjectViewModel CreateGitStashViewModel(GitStash stash)
        {
            return new GitStashViewModel(stash, DocumentManager, MessageService, TeamService);
        }

        public ITreeNodeViewModel CreateGitTagsViewModel()
        {
            return new GitTagsViewModel(MessageService, TeamService, this);
        }

        public IGitObjectViewModel CreateGitTagViewModel(GitTag tag)
        {
            return new GitTagViewModel(tag,
                DialogService, MessageService,
                TeamService);
        }

        public IDialogViewModel CreateImportSmartConnectionsViewModel()
        {
            return new ImportSmartConnectionsViewModel(DiscoveryService.Connections, DialogService,
                MessageService);
        }

        public IDialogViewModel CreateInitGitRepositoryViewModel()
        {
            return new InitGitRepositoryViewModel(DialogService, FileService, MessageService, TeamService);
        }

        public IInvocationActivityOutputPathViewModel CreateInvocationActivityOutputPathViewModel(
            InvocationActivityType activityType, string outputPath)
        {
            return new InvocationActivityOutputViewModel(activityType, outputPath, DialogService);
        }

        public IGroupViewModel CreateJobScheduleListViewModel(IAutomationAccountViewModel parent,
            RunbookAsset asset)
        {
            return new JobScheduleListViewModel(parent, asset, MessageService);
        }

        public IDialogViewModel CreateJobStreamDetailsViewModel(RunbookJobStream jobStream)
        {
            return new JobStreamDetailsViewModel(jobStream, FileService, MessageService);
        }

        public IGroupViewModel CreateJunctionActivityPropertiesViewModel(IActivityViewModel parent)
        {
            return new JunctionActivityDesignerViewModel(parent, MessageService);
        }

        public IDialogViewModel CreateLicenseInformationViewModel()
        {
            // As in CreateAboutDialog, the busy cursor lasts only while the constructor runs.
            using (MessageService.ShowBusyCursor())
            {
                return new LicenseInformationViewModel(DialogService, FileService, LicenseService, MessageService);
            }
        }

        /// <summary>
        /// Link conditions and exit conditions (CreateExitConditionBuilder) both use dialogs that
        /// return an IGraphicalCondition, and both are given this factory.
        /// </summary>
        public IDialogViewModel<IGraphicalCondition> CreateLinkConditionEditorViewModel(IActivityLinkViewModel parent,
            IGraphicalCondition condition)
        {
            return new ActivityLinkConditionEditorViewModel(parent, condition, MessageService, this);
        }

        public IGroupViewModel CreateLinkConditionViewModel(IActivityLinkViewModel parent)
        {
            return new ActivityLinkConditionViewModel(parent, DialogService, FileService, MessageService);
        }

        public IGroupViewModel CreateLinkPropertiesViewModel(IActivityLinkViewModel parent)
        {
            return new ActivityLinkDesignerViewModel(parent, MessageService);
        }

        public IActivityLinkViewModel CreateLinkViewModel(IGraphicalRunbookViewModel runbook, ActivityLink link)
        {
            return new ActivityLinkViewModel(runbook, link, MessageService, this);
        }

        public IGroupViewModel CreateMergeConflictsViewModel()
        {
            return new MergeConflictsViewModel(LicenseService, MessageService, TeamService, this);
        }

        public IMergeConflictViewModel CreateMergeConflictViewModel(FileStatusEntry statusEntry)
        {
            Ensure.That(statusEntry, nameof(statusEntry)).IsNotNull();

            // The conflict is looked up once by the entry's path, at creation time, and passed to
            // the view model along with the entry.
            var conflict = TeamService.GetConflict(statusEntry.Path);

            return new MergeConflictViewModel(statusEntry, conflict, DocumentManager, FileService, MessageService,
                TeamService,
                RunbookSerializer,
                this);
        }

        public IDataSourceViewModel CreateNotConfiguredDataSourceViewModel()
        {
            // The unassigned and not-configured helpers, and the fallback cases of both data
            // source dispatchers, all return this same class.
            return new NullDataSourceViewModel(MessageService);
        }

        public IDataSourceViewModel CreateNullConstantValueDataSourceViewModel()
        {
            return new NullConstantValueDataSourceViewModel(MessageService);
        }

        public IDialogViewModel<OutputPathInfo> CreateOutputPathViewModel(InvocationActivityType activityType)
        {
            return new OutputTypeBrowserViewModel(activityType, MessageService);
        }

        public IGroupViewModel CreateParameterListViewModel(IParameterizedActivityViewModel parent)
        {
            return new ParameterListViewModel(parent, MessageService, this);
        }

        public IGroupViewModel CreateParameterSetsViewModel(ICommandActivityViewModel parent)
        {
            return new ParameterSetsViewModel(parent, MessageService, this);
        }

        public IParameterSetViewModel CreateParameterSetViewModel(string commandName, ParameterSet parameterSet)
        {
            return new ParameterSetViewModel(commandName, parameterSet);
        }

        public IParameterViewModel CreateParameterViewModel(IParameterizedActivityViewModel parent,
            Parameter parameter)
        {
            return new ParameterViewModel(parent, parameter, this);
        }

        public IResourceViewModel CreatePowerShellCommandViewModel(PowerShellModule moduleInfo, string commandName)
        {
            return new PowerShellCommandViewModel(moduleInfo, commandName, DocumentManager, DiscoveryService,
                MessageService);
        }

        public IResourceViewModel CreatePowerShellModuleViewModel(PowerShellModule moduleInfo)
        {
            return new PowerShellModuleViewModel(moduleInfo, MessageService, this);
        }

        public IProductInformationViewModel CreateProductInformationViewModel()
        {
            return new ProductInformationViewModel(DialogService, DiscoveryService, LicenseService);
        }

        public IRecentFileListViewModel CreateRecentFileListViewModel()
        {
            return new RecentFileListViewModel(DocumentManager, MessageService);
        }

        public IRenameGitBranchViewModel CreateRenameGitBranchViewModel(GitBranch branch)
        {
            return new RenameGitBranchViewModel(branch,
                MessageService,
                TeamService.Branches);
        }

        public IDialogViewModel CreateResolveSmartConnectionsViewModel(ISmartActivityViewModel activity)
        {
            return new ResolveSmartConnectionViewModel(activity, DiscoveryService.Connections, DialogService,
                MessageService);
        }

        public IResourceViewModel CreateResourceViewModel(IAutomationAccountViewModel automationAccount,
            CloudResource asset)
        {
            // Only the runbook case receives DialogService, DocumentManager and this factory. Any
            // other asset type, or null, throws RunbookStudioException.
            switch (asset)
            {
                case CertificateAsset certificateAsset:
                    return new CertificateAssetViewModel(automationAccount, certificateAsset, MessageService);
                case ConnectionAsset connectionAsset:
                    return new ConnectionAssetViewModel(automationAccount, connectionAsset, MessageService);
                case CredentialAsset credentialAsset:
                    return new CredentialAssetViewModel(automationAccount, credentialAsset, MessageService);
                case RunbookAsset runbookAsset:
                {
                    return new RunbookAssetViewModel(automationAccount, runbookAsset, DialogService, DocumentManager,
                        MessageService, this);
                }
                case ScheduleAsset scheduleAsset:
                    return new ScheduleAssetViewModel(automationAccount, scheduleAsset, MessageService);
                case VariableAsset variableAsset:
                    return new VariableAssetViewModel(automationAccount, variableAsset, MessageService);
                default:
                    throw new RunbookStudioException("Unknown asset type");
            }
        }

        public IGroupViewModel CreateRetryBehaviorViewModel(ILoopableActivityViewModel parent)
        {
            return new RetryBehaviorViewModel(parent, DialogService, FileService, MessageService);
        }

        public IDataSourceViewModel CreateRetryDataDataSourceViewModel(RetryDataDataSource dataSource)
        {
            return new RetryDataDataSourceViewModel(dataSource, MessageService);
        }

        public IGroupViewModel CreateRunbookAssetPropertiesViewModel(IAutomationAccountViewModel parent,
            RunbookAsset asset)
        {
            return new RunbookAssetOverviewViewModel(parent, asset, MessageService);
        }

        public IResourceViewModel CreateRunbookAssetsViewModel(IAutomationAccountViewModel parent)
        {
            return new RunbookAssetsViewModel(parent, MessageService, this);
        }

        public IRunbookElementViewModel CreateRunbookElementViewModel(IGraphicalRunbookViewModel runbook,
            RunbookElement runbookElement)
        {
            // Activities go back through the public CreateActivityViewModel dispatcher, while
            // links go straight to CreateLinkViewModel. A null element or any other type throws.
            switch (runbookElement)
            {
                case Activity activity:
                    return CreateActivityViewModel(runbook, activity);
                case ActivityLink activityLink:
                    return CreateLinkViewModel(runbook, activityLink);
                default:
                    throw new ArgumentException("The argument runbookElement is not a recognized runbook elememnt type.");
            }
        }

        public IGroupViewModel CreateRunbookInputOutputViewModel(IGraphicalRunbookViewModel parent)
        {
            return new RunbookInputOutputViewModel(parent, DialogService, MessageService, this);
        }

        public IRunbookJobStreamsViewModel CreateRunbookJobStreamsViewModel(
            IObservableCache<RunbookJobStream, string> jobStreams)
        {
            // The streams arrive as a DynamicData observable cache keyed by string.
            // CreateRunbookJobStreamViewModel below builds the view model for one stream.
            return new RunbookJobStreamsViewModel(jobStreams, this);
        }

        public IJobStreamViewModel CreateRunbookJobStreamViewModel(RunbookJobStream jobStream)
        {
            return new JobStreamViewModel(jobStream, DialogService);
        }

        public IDialogViewModel CreateRunbookJobViewModel(AutomationAccount automationAccount,
            RunbookAsset runbookResource, RunbookJob job)
        {
            // Reading AzureClients forces the client factory's lazy lookup. The job's resource
            // client is then bundled with the runbook asset and the job into a RunbookJobService,
            // which is what the view model is handed.
            var jobResource = AzureClients.GetAutomationJobResourceClient(job);

            var service = new RunbookJobService(runbookResource, job, jobResource);

            return new RunbookJobViewModel(MessageService, DialogService, service, this);
        }

        public IGroupViewModel CreateRunbookLoggingViewModel(IRunbookViewModel parent)
        {
            return new RunbookLoggingViewModel(parent, MessageService);
        }

        public IRunbookOutputTypeViewModel CreateRunbookOutputTypeViewModel(IGraphicalRunbookViewModel runbook,
            RunbookOutput output)
        {
            return new RunbookOutputTypeViewModel(runbook, output, MessageService);
        }

        public IRunbookParameterViewModel CreateRunbookParameterViewModel(IGraphicalRunbookViewModel runbook,
            RunbookParameter parameter)
        {
            return new RunbookParameterViewModel(runbook, parameter, DialogService);
        }

        public IGroupViewModel CreateRunbookPropertiesViewModel(IRunbookViewModel parent)
        {
            return new RunbookDesignerViewModel(parent, MessageService);
        }

        public IDialogViewModel CreateRunbookTagsViewModel(RunbookAsset runbookAsset)
        {
            return new RunbookTagsViewModel(runbookAsset, AzureService, MessageService);
        }

        public ITestJobParametersViewModel CreateRunbookTestJobParametersViewModel(RunbookAsset runbook,
            IReadOnlyDictionary<string, string> values = null)
        {
            return new TestJobParametersViewModel(runbook, MessageService, values);
        }

        public IDialogViewModel CreateRunbookTestJobViewModel(RunbookAsset runbookAsset)
        {
            Ensure.That(runbookAsset, nameof(runbookAsset)).IsNotNull();

            // AzureService.StartRunbookTestJob is called while the dialog is being built, before
            // the view model exists, so creating this dialog already has that side effect. The
            // service it returns is passed to the view model.
            var testJobService = AzureService.StartRunbookTestJob(runbookAsset);

            return new RunbookTestJobViewModel(testJobService, DialogService, MessageService, this);
        }

        public IRunbookViewModel CreateRunbookViewModel(IRunbook runbook)
        {
            Ensure.That(runbook, nameof(runbook)).IsNotNull();

            // IGraphicalRunbook is tested first, so an object that implements both runbook
            // interfaces is treated as graphical.
            switch (runbook)
            {
                case IGraphicalRunbook graphicalRunbook:
                    return CreateRunbookViewModel(graphicalRunbook);
                case IScriptedRunbook scriptedRunbook:
                    return CreateRunbookViewModel(scriptedRunbook);
                default:
                    throw new InvalidRunbookException(
                        $"Failed to create runbook view model. Reason: uknown runbook type");
            }
        }

        public IRunbookViewModel CreateRunbookViewModel(RunbookType runbookType, string name)
        {
            // Builds a fresh model of the matching kind with the given name and type, then routes
            // it to the typed overloads at the end of the class.
            switch (runbookType)
            {
                case RunbookType.GraphPowerShell:
                case RunbookType.GraphPowerShellWorkflow:
                {
                    var graphicalRunbook = new GraphicalRunbook
                    {
                        Name = name,
                        RunbookType = runbookType
                    };

                    return CreateRunbookViewModel(graphicalRunbook);
                }
                case RunbookType.Script:
                case RunbookType.PowerShell:
                case RunbookType.Python2:
                case RunbookType.Python3:
                {
                    var scriptedRunbook = new ScriptedRunbook
                    {
                        Name = name,
                        RunbookType = runbookType
                    };

                    return CreateRunbookViewModel(scriptedRunbook);
                }
                case RunbookType.PowerShellWorkflow:
                {
                    // Workflow runbooks start with a three-line script: a workflow header, an
                    // opening brace and a closing brace, joined with Environment.NewLine. The
                    // header line is the fixed text shown here and is not built from name.
                    var sampleWorkflow = String.Join(Environment.NewLine,
                        "workflow <Runbook Name>",
                        "{",
                        "}");

                    var scriptedRunbook = new ScriptedRunbook
                    {
                        Name = name,
                        RunbookType = runbookType,
                        Script = sampleWorkflow
                    };

                    return CreateRunbookViewModel(scriptedRunbook);
                }
                // Unknown is named only to make the throw explicit; it shares the default branch.
                case RunbookType.Unknown:
                default:
                    throw new ArgumentException($"The argument '{runbookType}' is not a valid runbook type.");
            }
        }

        public IResourceViewModel CreateScheduleAssetsViewModel(IAutomationAccountViewModel parent)
        {
            return new ScheduleAssetsViewModel(parent, MessageService, this);
        }

        public ISetUpstreamBranchViewModel CreateSetUpstreamBranchViewModel(GitBranch branch)
        {
            return new SetUpstreamBranchViewModel(branch,
                MessageService,
                TeamService.Branches, TeamService.Remotes);
        }

        public IShellViewModel CreateShellViewModel()
        {
            // The panel widths are copied from the options once, by the object initializer after
            // construction. This method does not carry later changes to the options into the
            // shell.
            return new ShellViewModel(_userOptions, AzureService, DialogService, FileService, LicenseService,
                MessageService,
                TeamService, DocumentManager, this)
            {
                PropertiesPanelWidth = _userOptions.PropertiesPanelWidth,
                ResourcesPanelWidth = _userOptions.ResourcesPanelWidth
            };
        }

        public IDialogViewModel CreateSmartConnectionsViewModel()
        {
            return new SmartConnectionsViewModel(DiscoveryService.Connections, DialogService, MessageService,
                TenantService);
        }

        public IGroupViewModel CreateSmartFilterViewModel(ISmartActivityViewModel parent)
        {
            return new SmartFilterListViewModel(parent, MessageService, this);
        }

        public ISmartFilterViewModel CreateSmartFilterViewModel(ISmartActivityViewModel parent, FilterValue filterValue)
        {
            return new SmartFilterViewModel(filterValue, parent, this);
        }

        public IDialogViewModel CreateSmartModuleLicenseViewModel(SmartModuleLicense license)
        {
            return new SmartModuleLicenseViewModel(license, AzureService, MessageService);
        }

        public ISmartPropertyViewModel CreateSmartPropertyViewModel(ISmartActivityViewModel parent,
            Parameter parameter)
        {
            Ensure.That(parent, nameof(parent)).IsNotNull();
            Ensure.That(parameter, nameof(parameter)).IsNotNull();

            // Any browser type other than None selects the browser variant, the only one of the
            // two that needs DialogService.
            if (parameter.BrowserType != BrowserType.None)
            {
                return new BrowserSmartPropertyViewModel(parent, parameter, DialogService);
            }

            return new SmartPropertyViewModel(parent, parameter);
        }

        public IDialogViewModel<RunbookJob> CreateStartRunbookJobViewModel(RunbookAsset runbookAsset)
        {
            return new StartRunbookJobViewModel(runbookAsset, AzureService, MessageService);
        }

        public IDisposable CreateStatusBarViewModel()
        {
            // The status bar is returned only as IDisposable, so the caller owns its lifetime and
            // is responsible for disposing it.
            return new StatusBarViewModel(AzureService, DocumentManager, LicenseService, MessageService,
                TenantService, TeamService);
        }

        public ISubscriptionViewModel CreateSubscriptionViewModel(Subscription subscription)
        {
            return new SubscriptionViewModel(subscription, AzureService, DialogService, LicenseService, MessageService, this);
        }

        public IRunbookStudioScreen CreateTaskViewModel(IRunbookElementViewModel parent)
        {
            // Returns null for anything that is neither an activity view model nor a link view
            // model, including null, so callers must handle a null screen.
            switch (parent)
            {
                case IActivityViewModel activity:
                    return CreateTaskViewModel(activity);
                case IActivityLinkViewModel activityLink:
                    return CreateTaskViewModel(activityLink);
            }

            return null;
        }

        public IRunbookStudioScreen CreateTaskViewModel(IActivityViewModel parent)
        {
            // The code and command cases test interfaces, and the remaining cases test concrete
            // classes; the first match wins. An activity view model that matches none of them gets
            // the default designer screen, whereas the element overload above returns null.
            switch (parent)
            {
                case ICodeActivityViewModel codeActivity:
                    return CreateTaskViewModel(codeActivity);
                case ICommandActivityViewModel commandActivity:
                    return CreateTaskViewModel(commandActivity);
                case RunbookActivityViewModel runbookActivity:
                    return CreateTaskViewModel(runbookActivity);
                case SmartActivityViewModel smartActivity:
                    return CreateTaskViewModel(smartActivity);
                case JunctionActivityViewModel junctionActivity:
                    return CreateTaskViewModel(junctionActivity);
            }

            return CreateDefaultTaskViewModel();
        }

        public IRunbookStudioScreen CreateTaskViewModel(ICodeActivityViewModel parent)
        {
            Ensure.That(parent, nameof(parent)).IsNotNull();

            // Panels are added in display order. SelectedGroupIndex is copied from the parent only
            // after all panels are in place, so the index refers to the finished list.
            var group = CreateGroupDesignerViewModel("Activity Properties", parent);

            // This properties panel is constructed directly rather than through a factory method.
            // Code activities get no parameter panels, only the script and retry panels after it.
            group.Add(new CodeActivityPropertiesViewModel(parent, MessageService));

            group.Add(CreateCodeActivityScriptViewModel(parent));
            group.Add(CreateRetryBehaviorViewModel(parent));

            group.SelectedGroupIndex = parent.SelectedGroupIndex;

            return group;
        }

        public IRunbookStudioScreen CreateTaskViewModel(ISmartActivityViewModel parent)
        {
            Ensure.That(parent, nameof(parent)).IsNotNull();

            var group = CreateGroupDesignerViewModel("Activity Properties", parent);

            group.Add(CreateActivityPropertiesViewModel(parent));
            // The discovery panel is conditional, which shifts every later index. With a
            // connection type the order is properties 0, discovery 1, parameters 2, filter 3,
            // custom 4, retry 5. Without one, parameters moves to 1 and retry to 4, so a stored
            // index of 2 then points at the filter panel.
            if (parent.ConnectionType != null)
            {
                group.Add(CreateDiscoveryViewModel(parent));
            }

            group.Add(CreateParameterListViewModel(parent));
            group.Add(CreateSmartFilterViewModel(parent));
            group.Add(CreateCustomParametersViewModel(parent));
            group.Add(CreateRetryBehaviorViewModel(parent));

            group.SelectedGroupIndex = parent.SelectedGroupIndex;

            return group;
        }

        public IRunbookStudioScreen CreateTaskViewModel(ICommandActivityViewModel parent)
        {
            Ensure.That(parent, nameof(parent)).IsNotNull();

            var group = CreateGroupDesignerViewModel("Activity Properties", parent);

            group.Add(CreateActivityPropertiesViewModel(parent));

            // Command activities put a parameter-set panel ahead of the parameter list, so their
            // panel indices differ from those of smart and runbook activities.
            group.Add(CreateParameterSetsViewModel(parent));
            group.Add(CreateParameterListViewModel(parent));
            group.Add(CreateCustomParametersViewModel(parent));
            group.Add(CreateRetryBehaviorViewModel(parent));

            group.SelectedGroupIndex = parent.SelectedGroupIndex;

            return group;
        }

        public IRunbookStudioScreen CreateTaskViewModel(JunctionActivityViewModel parent)
        {
            Ensure.That(parent, nameof(parent)).IsNotNull();

            var group = CreateGroupDesignerViewModel("Activity Properties", parent);

            // A single panel, so 0 is the only index that refers to a panel here.
            group.Add(CreateJunctionActivityPropertiesViewModel(parent));

            group.SelectedGroupIndex = parent.SelectedGroupIndex;

            return group;
        }

        public IRunbookStudioScreen CreateTaskViewModel(RunbookActivityViewModel parent)
        {
            Ensure.That(parent, nameof(parent)).IsNotNull();

            var group = CreateGroupDesignerViewModel("Activity Properties", parent);

            // Runbook activities have three panels: properties 0, parameters 1, retry 2.
            group.Add(CreateActivityPropertiesViewModel(parent));
            group.Add(CreateParameterListViewModel(parent));
            group.Add(CreateRetryBehaviorViewModel(parent));

            group.SelectedGroupIndex = parent.SelectedGroupIndex;

            return group;
        }

        public IRunbookStudioScreen CreateTaskViewModel(IActivityLinkViewModel parent)
        {
            Ensure.That(parent, nameof(parent)).IsNotNull();

            // Links have their own display name and two panels: general properties at 0 and the
            // condition at 1.
            var group = CreateGroupDesignerViewModel("Link Properties", parent);

            group.Add(CreateLinkPropertiesViewModel(parent));
            group.Add(CreateLinkConditionViewModel(parent));

            group.SelectedGroupIndex = parent.SelectedGroupIndex;

            return group;
        }

        public IRunbookStudioScreen CreateTaskViewModel(IGraphicalRunbookViewModel parent)
        {
            Ensure.That(parent, nameof(parent)).IsNotNull();

            var group = CreateGroupDesignerViewModel("Runbook Properties", parent);

            // Graphical runbooks have properties 0, input/output 1 and logging 2.
            group.Add(CreateRunbookPropertiesViewModel(parent));
            group.Add(CreateRunbookInputOutputViewModel(parent));
            group.Add(CreateRunbookLoggingViewModel(parent));

            group.SelectedGroupIndex = parent.SelectedGroupIndex;

            return group;
        }

        public IRunbookStudioScreen CreateTaskViewModel(IScriptedRunbookViewModel parent)
        {
            Ensure.That(parent, nameof(parent)).IsNotNull();

            var group = CreateGroupDesignerViewModel("Runbook Properties", parent);

            // Scripted runbooks have no input/output panel, so logging sits at index 1 here rather
            // than 2 as in the graphical screen.
            group.Add(CreateRunbookPropertiesViewModel(parent));
            group.Add(CreateRunbookLoggingViewModel(parent));

            group.SelectedGroupIndex = parent.SelectedGroupIndex;

            return group;
        }

        public IRunbookStudioScreen CreateTaskViewModel(IRunbookAssetViewModel parent)
        {
            Ensure.That(parent, nameof(parent)).IsNotNull();

            var group = CreateGroupDesignerViewModel("Runbook", parent);

            // All three panels are built from the parent's automation account and runbook asset,
            // read when the screen is created.
            group.Add(CreateRunbookAssetPropertiesViewModel(parent.AutomationAccount, parent.Runbook));
            group.Add(CreateJobScheduleListViewModel(parent.AutomationAccount, parent.Runbook));
            group.Add(CreateWebhookListViewModel(parent.AutomationAccount, parent.Runbook));

            group.SelectedGroupIndex = parent.SelectedGroupIndex;

            return group;
        }


        public IDialogViewModel CreateImportTenantsViewModel()
        {
            return new ImportTenantsViewModel(DialogService, MessageService, TenantService);
        }

        public ITeamMenuViewModel CreateTeamMenuViewModel()
        {
            return new VersionControlMenuViewModel(DialogService, TeamService, this);
        }

        public IDialogViewModel CreateTenantsViewModel()
        {
            // The tenant list is read from AzureService and passed in alongside AzureService
            // itself.
            return new TenantsViewModel(AzureService, DialogService, MessageService, AzureService.Tenants);
        }

        public IToolboxViewModel CreateToolboxViewModel()
        {
            return new ToolboxViewModel(DocumentManager, DiscoveryService, MessageService, this);
        }


        public IDataSourceViewModel CreateUnassignedDataSourceViewModel()
        {
            return new NullDataSourceViewModel(MessageService);
        }

        public IDialogViewModel<SmartConnection> CreateUpdateSmartConnectionViewModel(SmartConnection connection)
        {
            // Unlike the add and copy dialogs, the update dialog is not given TenantService.
            return new UpdateSmartConnectionViewModel(connection, DiscoveryService.Connections, MessageService, this);
        }


        public IDialogViewModel CreateUserOptionsViewModel()
        {
            // Receives the same IUserOptions instance that the factory passes to the shell,
            // serializer and runbook view models.
            return new UserOptionsViewModel(_userOptions, MessageService);
        }

        public IDialogViewModel CreateValidationResultViewModel(string runbookName, ValidationResult validationResult)
        {
            // ValidationResult here is FluentValidation's result type, shown under the runbook's
            // name.
            return new ValidationErrorsViewModel(runbookName, validationResult, MessageService);
        }

        public IResourceViewModel CreateVariableAssetsViewModel(IAutomationAccountViewModel parent)
        {
            return new VariableAssetsViewModel(parent, MessageService, this);
        }

        public IGroupViewModel CreateWebhookListViewModel(IAutomationAccountViewModel parent, RunbookAsset asset)
        {
            return new WebhookListViewModel(parent, asset, MessageService);
        }

        public IWorkingDirectoryViewModel CreateWorkingDirectoryViewModel()
        {
            return new WorkingDirectoryViewModel(DialogService, FileService, MessageService, TeamService, this);
        }

        public IGroupCollectionViewModel CreateGroupDesignerViewModel(string displayName, IHasTaskScreen parent)
        {
            // Every group-based task screen above is built through this method, so changing the
            // group class here changes them all.
            return new GroupCollectionViewModel(displayName, parent, MessageService);
        }

        public IRunbookSerializer CreateRunbookSerializer()
        {
            // Public, and also the Lazy initializer behind RunbookSerializer: the property caches
            // one instance, while direct calls build a new one each time. Reading DiscoveryService
            // and FileService here forces their lazy lookups.
            return new RunbookSerializer(DiscoveryService, FileService, _userOptions);
        }

        public IGraphicalRunbookViewModel CreateRunbookViewModel(IGraphicalRunbook runbook)
        {
            Ensure.That(runbook, nameof(runbook)).IsNotNull();

            // Graphical runbook view models are given _userOptions; the scripted overload below is
            // not.
            return new GraphicalRunbookViewModel(runbook, _userOptions, AzureService, DialogService, DiscoveryService,
                FileService,
                MessageService, RunbookSerializer,
                this);
        }

        public IScriptedRunbookViewModel CreateRunbookViewModel(IScriptedRunbook runbook)
        {
            Ensure.That(runbook, nameof(runbook)).IsNotNull();


            return new ScriptedRunbookViewModel(runbook, AzureService, DialogService, DiscoveryService, FileService,
                MessageService, RunbookSerializer,
                this);
        }

        private IInvocationActivityOutputPathViewModel CreateActivityOutputDataSourcePathViewModel(
            InvokeRunbookActivity activity, string path)
        {
            // Typed output paths are offered only when the activity type declares at least one
            // output type. A null or empty OutputTypes falls back to a free-form user path.
            var activityType = activity.ActivityType;
            if (activityType.OutputTypes?.Any() == true)
            {
                return CreateInvocationActivityOutputPathViewModel(activityType, path);
            }

            return new UserDefinedOutputPathViewModel(path);
        }

        private IInvocationActivityOutputPathViewModel CreateActivityOutputDataSourcePathViewModel(
            CommandActivity activity, string path)
        {
            // Same rule as the InvokeRunbookActivity overload above.
            var activityType = activity.ActivityType;
            if (activityType.OutputTypes?.Any() == true)
            {
                return CreateInvocationActivityOutputPathViewModel(activityType, path);
            }

            return new UserDefinedOutputPathViewModel(path);
        }

        private IInvocationActivityOutputPathViewModel CreateActivityOutputDataSourcePathViewModel(
            SmartActivity activity, string path)
        {
            // Outputs from the activity's design take precedence. Only when they are null or empty
            // are the activity type's output types tried, and after those the free-form path.
            var activityOutputs = activity.Design.Outputs;
            if (activityOutputs?.Any() == true)
            {
                return new SmartActivityOutputViewModel(activityOutputs, path);
            }


            var activityType = activity.ActivityType;
            if (activityType.OutputTypes.Any())
            {
                return CreateInvocationActivityOutputPathViewModel(activityType, path);
            }

            return new UserDefinedOutputPathViewModel(path);
        }

        private ICommandActivityViewModel CreateActivityViewModel(IGraphicalRunbookViewModel runbook,
            CommandActivity activity)
        {
            // Each private overload builds one activity class. Only the smart activity view model
            // receives DialogService, and only the command and smart ones receive
            // DiscoveryService.
            return new CommandActivityViewModel(runbook, activity, DiscoveryService, MessageService, this);
        }

        private ISmartActivityViewModel CreateActivityViewModel(IGraphicalRunbookViewModel runbook,
            SmartActivity activity)
        {
            return new SmartActivityViewModel(runbook, activity, DialogService, DiscoveryService, MessageService, this);
        }

        private IActivityViewModel CreateActivityViewModel(IGraphicalRunbookViewModel runbook,
            InvokeRunbookActivity activity)
        {
            return new RunbookActivityViewModel(runbook, activity, MessageService, this);
        }

        private IActivityViewModel CreateActivityViewModel(IGraphicalRunbookViewModel runbook,
            JunctionActivity activity)
        {
            return new JunctionActivityViewModel(runbook, activity, MessageService, this);
        }

        private ICodeActivityViewModel CreateActivityViewModel(IGraphicalRunbookViewModel runbook,
            WorkflowScriptActivity activity)
        {
            return new CodeActivityViewModel(runbook, activity, MessageService, this);
        }

        private void RegisterValidatorsForViewModels()
        {
            // FluentValidation's scanner lists the validator classes in the assembly of this
            // method's caller, which is the constructor in this same assembly.
            var scanResults = AssemblyScanner.FindValidatorsInAssembly(Assembly.GetCallingAssembly());

            foreach (var result in scanResults)
            {
                // InterfaceType is the closed IValidator<T> that the validator implements, so its
                // first generic argument is the view model type T. An entry without one is
                // skipped.
                var viewModelType = result.InterfaceType.GetGenericArguments().FirstOrDefault();
                if (viewModelType == null)
                    continue;

                // Validators are created with no arguments, so any validator without a public
                // parameterless constructor is skipped and never registered.
                if (result.ValidatorType.GetConstructor(Type.EmptyTypes) == null)
                    continue;

                // The indexer assignment means a later result for the same view model type
                // replaces the earlier one instead of throwing, as Add would on a duplicate key.
                _validators[viewModelType] = (IValidator) result.ValidatorType.CreateInstance();
            }
        }
    }
}
