/*
 * Keeps a local store of Azure Automation resources in step with the cloud and exposes it to the
 * UI as reactive caches filtered by the active tenant. The constructor ties the active tenant to
 * the subscription and automation-account filters and chains selection. A tenant change picks a
 * subscription, which in turn picks one of its non-excluded automation accounts, and both choices
 * are written to user options. ConnectToAzure signs in through the client factory and starts a
 * repeating background pass: it lists subscriptions, then their automation accounts, then each
 * resource type, and resolves every local/cloud pair (joined by Id) by its SyncStatus. Edits made
 * while signed out are stored with an on-premises status for that pass to push, while edits made
 * while signed in go straight to the cloud; disconnecting cancels the shared token that the sync
 * steps check before continuing.
 */
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.IntegrationModule.Discovery;
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Database;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Extensions;
using Evmeto.RunbookStudio.Services.Extensions;
using NLog;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using MoreLinq;

namespace Evmeto.RunbookStudio.Services.Core
{
	public sealed class AzureService : ServiceBase, IAzureService
	{
		/// <summary>
		/// Starter licenses may hold fewer than this many runbooks in the active automation
		/// account: with 24 stored, IsRunbookUploadAllowed returns true, and with 25 it returns
		/// false.
		/// </summary>
		private const int StarterVersionRunbookMax = 25;
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private readonly SerialDisposable _accountSelector;
		private readonly SerialDisposable _automationAccountSelector;
		private readonly IAutomationClientFactory _automationClientFactory;
		private readonly IDisposable _cleanUp;
		private readonly ICloudResourceStore _cloudResourceStore;
		private readonly ILicenseService _licenseService;
		private readonly IMessageService _messageService;
		private readonly SerialDisposable _subscriptionSelector;
		private readonly IUserOptions _userOptions;
		private AutomationAccount _activeAutomationAccount;
		private Subscription _activeSubscription;
		/// <summary>
		/// Token of the current background sync loop. It is replaced on each start and cancelled on
		/// stop or restart, and it is never reset to null, so once cancelled the sync steps keep
		/// seeing the request until the next start.
		/// </summary>
		private CancellationTokenSource _cancelAutomationRefresh;
		private bool _isSignedInToAzure;

		public AzureService(IAutomationClientFactory clientFactory, ICloudResourceStore cloudResourseStore, ILicenseService licenseService, IMessageService messageService, ITenantService tenantsService, IUserOptions options) : base(messageService)
		{
			_cloudResourceStore = cloudResourseStore.EnsureNotNull(nameof(cloudResourseStore));
			_licenseService = licenseService.EnsureNotNull(nameof(licenseService));
			_userOptions = options.EnsureNotNull(nameof(options));
			_messageService = messageService.EnsureNotNull(nameof(messageService));
			_automationClientFactory = clientFactory.EnsureNotNull(nameof(clientFactory));
			_accountSelector = new SerialDisposable();
			_automationAccountSelector = new SerialDisposable();
			_subscriptionSelector = new SerialDisposable();

			Tenants = tenantsService.EnsureNotNull(nameof(tenantsService));

			// Both filters are rebuilt from this stream, so every tenant switch re-evaluates which
			// subscriptions and accounts the two caches expose.
			var tenantChanged = this.WhenAnyValue(x => x.Tenants.ActiveTenant);

			var subscriptionFilter = tenantChanged.Select(CreateSubscriptionFilter);

			var automationAccountFilter = tenantChanged.Select(CreateAutomationAccountFilter);

			// Subscriptions visible to the UI are only those whose ManagedBy list contains the
			// active tenant's name; a null tenant empties the cache.
			Subscriptions = _cloudResourceStore.Connect(x => x is Subscription)
			                .Transform(x => x as Subscription)
			                .Filter(subscriptionFilter)
			                .AsObservableCache();

			// Automation accounts visible to the UI are only those whose parent subscription is
			// managed by the active tenant.
			AutomationAccounts = _cloudResourceStore.Connect(x => x is AutomationAccount)
			                     .Transform(x => x as AutomationAccount)
			                     .Filter(automationAccountFilter)
			                     .AsObservableCache();

			// Tenant changes drive the selection chain: OnActiveTenantChanged picks a
			// subscription, and that change (handled below) picks an automation account. All
			// handlers run on the UI scheduler, so the properties they set raise their
			// notifications there.
			var activeTenantChanged = this.WhenAnyValue(x => x.Tenants.ActiveTenant)
			                              .Skip(1) // Skip initial value, as during initialization handling the active tenant changes would cause undesired behavior
			                              .ObserveOn(RxApp.MainThreadScheduler)
			                              .Subscribe(OnActiveTenantChanged);

			this.WhenAnyValue(x => x.ActiveSubscription)
			    .Skip(1) // Skip initial value, as during initialization handling the active subscription changes would cause undesired behavior
			    .ObserveOn(RxApp.MainThreadScheduler)
			    .Subscribe(_ => OnActiveSubscriptionChanged());

			// Each later account change writes the account's Id, or null, into user options.
			this.WhenAnyValue(x => x.ActiveAutomationAccount)
			    .Skip(1) // Skip initial value, as during initialization handling the active automation account changes would cause undesired behavior
			    .ObserveOn(RxApp.MainThreadScheduler)
			    .Subscribe(x => OnActiveAutomationAccountChanged());

			// Emits the current sign-in state and every later change of IsSignedIn, which
			// ConnectToAzure, DisconnectFromAzure, the loop start/stop and the sync pass's
			// disconnect handler all set.
			WhenConnected = this.WhenAnyValue(x => x.IsSignedIn);

			this.WhenAnyValue(x => x.ActiveAutomationAccount)
			    .Select(x => x != null);

			_cleanUp = new CompositeDisposable(_subscriptionSelector, _accountSelector, activeTenantChanged, Subscriptions, AutomationAccounts);
		}

		public TimeSpan RefreshInterval => _userOptions.AzureRefreshInterval;

		public AutomationAccount ActiveAutomationAccount
		{
			get => _activeAutomationAccount;
			set => this.RaiseAndSetIfChanged(ref _activeAutomationAccount, value);
		}

		public Subscription ActiveSubscription
		{
			get => _activeSubscription;
			set => this.RaiseAndSetIfChanged(ref _activeSubscription, value);
		}

		public IObservableCache<AutomationAccount, Guid> AutomationAccounts { get; }

		/// <summary>
		/// Raw store feed; the predicate, including null, is handed to the store as given.
		/// </summary>
		public IObservable<IChangeSet<CloudResource, Guid>> Connect(Func<CloudResource, bool> predicate = null)
		{
			return _cloudResourceStore.Connect(predicate);
		}


		public IObservable<IChangeSet<T, Guid>> Connect<T>(AutomationAccount automationAccount) where T : CloudResource
		{
			// Only resources of type T whose ownership check against the given account passes; the
			// following Transform then narrows the change set to T.
			bool Predicate(CloudResource x)
			{
				return x is T && ((T)x).IsOwnedBy(automationAccount);
			}

			return Connect(Predicate)
			       .Transform(x => x as T);
		}

		public IObservable<IChangeSet<T, Guid>> Connect<T>(Func<T, bool> predicate = null) where T : CloudResource
		{
			// With a predicate, the type test runs first, so the predicate only ever receives T
			// instances.
			var resources = predicate != null
				                ? _cloudResourceStore.Connect(x => x is T t && predicate(t))
				                : _cloudResourceStore.Connect(x => x is T);

			return resources.Transform(x => x as T);
		}

		/// <summary>
		/// Needs an active tenant; without one it only shows a warning. After the factory connects,
		/// it flags sign-in and starts the repeating background sync. Other failures are shown as
		/// errors and not rethrown, while a disconnect raised during the call is ignored.
		/// </summary>
		public async Task ConnectToAzure()
		{
			try
			{
				Tenant tenant = Tenants.ActiveTenant;

				if (tenant is null)
				{
					ShowWarning(Resources.ActiveTenantRequired);
					return;
				}

				await _automationClientFactory.Connect(tenant);
				IsSignedIn = true;
				StartSyncronizingResources();
			}
			catch (CloudDisconnectedException)
			{
				// Ok, we are no longer connected!
			}
			catch (Exception exception)
			{
				ShowError(exception.Message);
			}
		}

		/// <summary>
		/// Signed in, the resource is uploaded at once and the cloud's returned copy is returned,
		/// possibly under a new Id. Signed out, it is marked modified on premises and stored, so
		/// the next background pass uploads it through SyncOnPremChanges. Cloud failures surface as
		/// RunbookStudioException.
		/// </summary>
		public async Task<TResource> CreateOrUpdateAutomationResource<TResource>(TResource resource) where TResource : CloudResource
		{
			resource.EnsureNotNull(nameof(resource));

			try
			{
				if (IsSignedIn)
				{
					return (TResource)await CreateOrUpdateAutomationResourceCore(resource);
				}

				resource.MarkAsModifiedOnPrem();
				StoreObjectInDatabase(resource);
				return resource;
			}
			catch (CloudOperationException exception)
			{
				throw new RunbookStudioException(
					string.Format(Resources.CreateOrUpdateAutomationResourceError, resource.Name, exception.Message,
					              System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Excluding a subscription also excludes each of its automation accounts. Each account
		/// handles and shows its own errors, so a failure on one does not stop the rest.
		/// </summary>
		public void DisableSynchronization(Subscription subscription)
		{
			subscription.EnsureNotNull(nameof(subscription));
			try
			{
				subscription.IsExcludedFromSynchronization = true;
				StoreObjectInDatabase(subscription);
				var automationAccounts = GetAutomationAccounts(subscription);
				foreach (AutomationAccount automationAccount in automationAccounts)
				{
					DisableSynchronization(automationAccount);
				}
			}
			catch (RunbookStudioException exception)
			{
				var message = $"Failed to disable synchronization for subscription {subscription}. {exception.Message}";
				_messageService.ShowError(message);
			}
		}

		public void DisableSynchronization(AutomationAccount automationAccount)
		{
			automationAccount.EnsureNotNull(nameof(automationAccount));
			try
			{
				automationAccount.IsExcludedFromSynchronization = true;
				StoreObjectInDatabase(automationAccount);
			}
			catch (RunbookStudioException exception)
			{
				var message = $"Failed to disable synchronization for Automation account {automationAccount}. {exception.Message}";

				_messageService.ShowError(message);
			}
		}

		/// <summary>
		/// Cancelling the loop's token makes a pass in progress stop at its next cancellation
		/// check.
		/// </summary>
		public void DisconnectFromAzure()
		{
			IsSignedIn = false;
			StopSyncronizingResources();
		}

		/// <summary>
		/// Replaces the local copy with the cloud's; when signed out nothing happens. The local
		/// entry is removed before the fetch, and on a cloud error the same object is stored back
		/// flagged DownloadError, so it stays in the store.
		/// </summary>
		public async Task DownloadAutomationResource(CloudResource resource)
		{
			resource.EnsureNotNull(nameof(resource));
			if (!IsSignedIn)
			{
				return;
			}

			try
			{
				var automationAccount = LookupAutomationAccount(resource.ParentId);
				LogInfo($"Downloading '{resource}' from {automationAccount}.");

				RemoveResourceFromDatabase(resource);

				var resourceClient = _automationClientFactory.GetAutomationResourceCollectionClient(automationAccount, resource.GetType());
				CloudResource fromCloud = await resourceClient.Get(resource.Name);
				fromCloud.SyncStatus = default;
				StoreObjectInDatabase(fromCloud);
			}
			catch (CloudOperationException exception)
			{
				resource.SyncStatus = SyncStatus.DownloadError;
				StoreObjectInDatabase(resource);

				_messageService.ShowError(Resources.DownloadAutomationResourceError.FormatWith(exception.Message));
			}
		}

		/// <summary>
		/// Unlike disabling, enabling a subscription leaves its automation accounts as they are.
		/// </summary>
		public void EnableSynchronization(Subscription subscription)
		{
			subscription.EnsureNotNull(nameof(subscription));
			try
			{
				subscription.IsExcludedFromSynchronization = false;
				StoreObjectInDatabase(subscription);
			}
			catch (RunbookStudioException exception)
			{
				var message = $"Failed to enable synchronization for subscription {subscription}. {exception.Message}";
				_messageService.ShowError(message);
			}
		}

		/// <summary>
		/// Enabling an account also re-enables its parent subscription when that one was excluded,
		/// because SyncSubscription returns before syncing any account of an excluded subscription.
		/// </summary>
		public void EnableSynchronization(AutomationAccount automationAccount)
		{
			automationAccount.EnsureNotNull(nameof(automationAccount));
			try
			{
				automationAccount.IsExcludedFromSynchronization = false;
				StoreObjectInDatabase(automationAccount);

				Subscription subscription = GetSubscription(automationAccount);
				if (!subscription.IsExcludedFromSynchronization)
				{
					return;
				}

				subscription.IsExcludedFromSynchronization = false;
				StoreObjectInDatabase(subscription);
			}
			catch (RunbookStudioException exception)
			{
				var message = $"Failed to enable synchronization for Automation account {automationAccount}. {exception.Message}";

				_messageService.ShowError(message);
			}
		}

		/// <summary>
		/// The name must be non-empty; the lookup is by name among the account's direct children.
		/// </summary>
		public ConnectionTypeAsset FindConnectionType(AutomationAccount automationAccount, string name)
		{
			automationAccount.EnsureNotNull(nameof(automationAccount));
			name.EnsureNotNullOrEmpty(nameof(name));

			return _cloudResourceStore.FindChildByName<ConnectionTypeAsset>(automationAccount.Id, name);
		}

		public async Task<Uri> GenerateAutomationWebhookUri(AutomationAccount automationAccount)
		{
			return await _automationClientFactory.GetAutomationAccountResourceClient(automationAccount).GenerateWebhookUriAsync();
		}

		public int GetCount<T>() where T: CloudResource
		{
			return _cloudResourceStore.GetCount<T>();
		}

		public bool IsResourceNameUnique<T>(AutomationAccount automationAccount, string name) where T : CloudResource
		{
			automationAccount.EnsureNotNull(nameof(automationAccount));
			return _cloudResourceStore.IsNameUnique<T>(automationAccount.Id, name);
		}

		/// <summary>
		/// Only starter licenses are limited. With no active account there is nothing to count
		/// against, so the upload is refused; otherwise the count covers every runbook stored under
		/// the active account.
		/// </summary>
		public bool IsRunbookUploadAllowed(string runbookName)
		{
			if (!_licenseService.AppLicenseStatus.IsStarterVersion)
			{
				return true;
			}

			if (ActiveAutomationAccount is null)
			{
				return false;
			}

			var runbooks = ListAssets<RunbookAsset>(ActiveAutomationAccount);
			return runbooks.Count < StarterVersionRunbookMax;
		}

		public bool IsSignedIn
		{
			get => _isSignedInToAzure;
			// Only this service changes the sign-in state; RaiseAndSetIfChanged notifies only on
			// an actual change, which feeds WhenConnected.
			private set => this.RaiseAndSetIfChanged(ref _isSignedInToAzure, value);
		}

		/// <summary>
		/// Children of the account of type T, as found in the store at call time.
		/// </summary>
		public IList<T> ListAssets<T>(AutomationAccount automationAccount) where T : CloudResource
		{
			automationAccount.EnsureNotNull(nameof(automationAccount));
			return _cloudResourceStore.FindChildren<T>(automationAccount.Id);
		}

		public IList<T> ListAssets<T>(Guid parentId) where T : CloudResource
		{
			return _cloudResourceStore.FindChildren<T>(parentId);
		}

		public T Lookup<T>(Guid id) where T : CloudResource
		{
			return _cloudResourceStore.FindById<T>(id);
		}

		public T LookupByName<T>(AutomationAccount automationAccount, string name) where T : CloudResource
		{
			automationAccount.EnsureNotNull(nameof(automationAccount));

			return _cloudResourceStore.FindChildByName<T>(automationAccount.Id, name);
		}

		/// <summary>
		/// Publishes through the runbook collection client and stores the returned copy with its
		/// sync status reset. Cloud errors are not caught here and reach the caller.
		/// </summary>
		public async Task PublishRunbook(RunbookAsset runbook)
		{
			runbook.EnsureNotNull(nameof(runbook));
			var automationAccount = LookupAutomationAccount(runbook.ParentId);

			var publishRunbookClient = _automationClientFactory.GetAutomationRunbookCollectionClient(automationAccount);
			var updatedRunbook = await publishRunbookClient.PublishRunbook(runbook);
			updatedRunbook.SyncStatus = default;
			StoreObjectInDatabase(updatedRunbook);
		}

		/// <summary>
		/// Resources flagged CreatedOnPrem or DeletedInCloudConflict are only dropped locally.
		/// Otherwise, when signed in, the resource is deleted in the cloud and then locally; when
		/// signed out, it is marked removed on premises so the next pass deletes it in the cloud.
		/// </summary>
		public async Task RemoveAutomationResource(CloudResource resource)
		{
			resource.EnsureNotNull(nameof(resource));

			try
			{
				if (resource.SyncStatus == SyncStatus.CreatedOnPrem || resource.SyncStatus == SyncStatus.DeletedInCloudConflict)
				{
					RemoveResourceFromDatabase(resource);
					return;
				}

				if (IsSignedIn)
				{
					await RemoveAutomationResourceCore(resource);
				}
				else
				{
					resource.MarkAsRemovedOnPremises();
					StoreObjectInDatabase(resource);
				}
			}
			catch (CloudOperationException exception)
			{
				throw new RunbookStudioException($"Failed to remove the automation resource {resource.Name}. {exception.Message}");
			}
		}

		/// <summary>
		/// Starts a cloud job for the runbook by name in its parent account; runOn and parameters
		/// are passed straight to the client.
		/// </summary>
		public async Task<RunbookJob> StartRunbookJob(RunbookAsset runbook, string runOn, IDictionary<string, string> parameters)
		{
			runbook.EnsureNotNull(nameof(runbook));
			var automationAccount = LookupAutomationAccount(runbook.ParentId);

			var resourceClient = _automationClientFactory.GetAutomationAccountResourceClient(automationAccount);
			return await resourceClient.StartJobAsync(runbook.Name, runOn, parameters);
		}

		/// <summary>
		/// Returns a new job service on every call, holding the runbook, this service and a
		/// test-job client for that runbook.
		/// </summary>
		public IRunbookTestJobService StartRunbookTestJob(RunbookAsset runbook)
		{
			runbook.EnsureNotNull(nameof(runbook));
			var testJobResourceClient = _automationClientFactory.GetAutomationTestJobResourceClient(runbook);
			return new RunbookTestJobService(runbook, this, testJobResourceClient);
		}

		public IObservableCache<Subscription, Guid> Subscriptions { get; }

		public ITenantService Tenants { get; }

		public IObservable<bool> WhenConnected { get; }


		public IList<AutomationAccount> GetAutomationAccounts(Subscription subscription)
		{
			subscription.EnsureNotNull(nameof(subscription));
			return _cloudResourceStore.FindChildren<AutomationAccount>(subscription.Id);
		}

		public Subscription GetSubscription(AutomationAccount automationAccount)
		{
			automationAccount.EnsureNotNull(nameof(automationAccount));
			return _cloudResourceStore.FindById<Subscription>(automationAccount.ParentId);
		}

		/// <summary>
		/// Throws RunbookStudioException when no account with that Id is stored, so callers never
		/// receive null.
		/// </summary>
		public AutomationAccount LookupAutomationAccount(Guid id)
		{
			
			return _cloudResourceStore.FindById<AutomationAccount>(id) ?? throw ResourceNotFoundException(id);
		}


		/// <summary>
		/// Stops the sync loop before the cache pipelines are disposed, so a pass in progress sees
		/// the cancellation.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				StopSyncronizingResources();

				_cleanUp.Dispose();
			}

			base.Dispose(disposing);
		}


		/// <summary>
		/// Throws CloudDisconnectedException once the loop's token is cancelled, while a null token
		/// (loop never started) passes. The exception unwinds the current sync step to the nearest
		/// handler that catches it.
		/// </summary>
		private void CheckForAzureDisconnect()
		{
			if (_cancelAutomationRefresh?.IsCancellationRequested == true)
			{
				throw new CloudDisconnectedException("Disconncted");
			}
		}

		/// <summary>
		/// Per-item filter: the tenant's managed subscriptions are looked up again for every
		/// account evaluated, and an account passes only if its ParentId matches one of them. A
		/// null tenant rejects every account.
		/// </summary>
		private Func<AutomationAccount, bool> CreateAutomationAccountFilter(Tenant tenant)
		{
			return automationAccount =>
			{
				if (tenant is null)
				{
					return false;
				}

				var subscriptions = _cloudResourceStore.FindSubscriptionsManagedBy(tenant);
				return subscriptions.Any(x => x.Id == automationAccount.ParentId);
			};
		}

		/// <summary>
		/// Updates when the resource has a cloud creation time and creates otherwise. If the
		/// returned copy's Id differs from the local one, the local entry is removed so the store
		/// keeps a single copy under the cloud's Id.
		/// </summary>
		private async Task<CloudResource> CreateOrUpdateAutomationResourceCore(CloudResource resource)
		{
			resource.EnsureNotNull(nameof(resource));
			var automationAccount = LookupAutomationAccount(resource.ParentId);
			LogInfo($"Uploading '{resource}' to {automationAccount}.");

			var collection = GetResourceCollection(automationAccount, resource.GetType());
			var updated = resource.CloudCreationTime.HasValue ? await collection.Update(resource) : await collection.Create(resource);
			updated.MarkAsSynchronized();

			if (updated.Id != resource.Id)
			{
				RemoveResourceFromDatabase(resource);
			}

			StoreObjectInDatabase(updated);
			return updated;
		}

		/// <summary>
		/// Background-sync variant: a cloud failure is logged and recorded on the resource as
		/// UploadError with its message, then stored, instead of being thrown.
		/// </summary>
		private async Task CreateOrUpdateAutomationResourceSilently(CloudResource resource)
		{
			try
			{
				await CreateOrUpdateAutomationResourceCore(resource);
			}
			catch (CloudOperationException exception)
			{
				var automationAccount = LookupAutomationAccount(resource.ParentId);

				Logger.Error(Resources.UploadAutomationResourceError.FormatWith(resource, automationAccount, exception.Message));
				resource.SyncStatus = SyncStatus.UploadError;
				resource.StatusMessage = exception.Message;
				StoreObjectInDatabase(resource);
			}
		}

		/// <summary>
		/// Matches by tenant name in ManagedBy; with a null tenant no subscription passes.
		/// </summary>
		private static Func<Subscription, bool> CreateSubscriptionFilter(Tenant tenant)
		{
			return subscription => tenant != null && subscription.ManagedBy.Contains(tenant.Name);
		}

		private IAutomationCollectionClient GetResourceCollection(AutomationAccount automationAccount, Type type)
		{
			return _automationClientFactory.GetAutomationResourceCollectionClient(automationAccount, type);
		}

		private static void LogError(string message)
		{
			Logger.Error(message);
		}

		private static void LogInfo(string message)
		{
			Logger.Info(message);
		}

		private void OnActiveAutomationAccountChanged()
		{
			_userOptions.ActiveAutomationAccount = ActiveAutomationAccount?.Id;
		}

		/// <summary>
		/// Keeps the current account when it belongs to the new subscription. Otherwise it selects
		/// the first non-excluded account by OrderByName once that account appears in the filtered
		/// cache, or clears the selection when there is none.
		/// </summary>
		private void OnActiveSubscriptionChanged()
		{
			if (ActiveSubscription is null)
			{
				ActiveAutomationAccount = null;
				return;
			}

			if (ActiveAutomationAccount?.IsOwnedBy(ActiveSubscription) == true)
			{
				return;
			}

			var subscriptionAccounts = _cloudResourceStore.FindChildren<AutomationAccount>(ActiveSubscription.Id);
			var owningAccounts = subscriptionAccounts.Where(x => x.IsOwnedBy(ActiveSubscription) && !x.IsExcludedFromSynchronization);
			var first = owningAccounts.OrderByName().FirstOrDefault();

			if (first is null)
			{
				ActiveAutomationAccount = null;
				return;
			}

			SelectWhenLoaded(first);
		}

		/// <summary>
		/// Stores the tenant name in user options, then selects the first managed subscription by
		/// OrderByName. A null tenant or no managed subscriptions clears ActiveSubscription, which
		/// in turn clears the account.
		/// </summary>
		private void OnActiveTenantChanged(Tenant tenant)
		{
			_userOptions.ActiveTenant = tenant?.Name;

			if (tenant is null)
			{
				ActiveSubscription = null;
				return;
			}

			var subscriptions = _cloudResourceStore.FindSubscriptionsManagedBy(tenant);
			var first = subscriptions.OrderByName().FirstOrDefault();

			if (first is null)
			{
				ActiveSubscription = null;
				return;
			}

			SelectWhenLoaded(first);
		}

		/// <summary>
		/// The cloud delete runs first, and the local entry is removed only if it succeeds, so a
		/// failure leaves the resource in the store for the caller to flag.
		/// </summary>
		private async Task RemoveAutomationResourceCore(CloudResource resource)
		{
			var automationAccount = LookupAutomationAccount(resource.ParentId);

			LogInfo($"Deleting '{resource}' from {automationAccount}.");
			await GetResourceCollection(automationAccount, resource.GetType()).Delete(resource);
			RemoveResourceFromDatabase(resource);
		}

		/// <summary>
		/// A failed delete is recorded with the UploadError status and the message, and the
		/// resource stays in the store.
		/// </summary>
		private async Task RemoveAutomationResourceSilently(CloudResource resource)
		{
			try
			{
				await RemoveAutomationResourceCore(resource);
			}
			catch (CloudOperationException exception)
			{
				var automationAccount = LookupAutomationAccount(resource.ParentId);
				Logger.Error($"Failed to delete '{resource}' from {automationAccount} . {exception.Message}");
				resource.SyncStatus = SyncStatus.UploadError;
				resource.StatusMessage = exception.Message;
				StoreObjectInDatabase(resource);
			}
		}

		private void RemoveObjectsFromDatabase(IEnumerable<CloudResource> resources)
		{
			_cloudResourceStore.RemoveAll(resources);
		}

		private void RemoveResourceFromDatabase(CloudResource resource)
		{
			Ensure.That<CloudResource>(resource).IsNotNull();
			_cloudResourceStore.Remove(resource);
		}

		private static Exception ResourceNotFoundException(Guid id)
		{
			throw new RunbookStudioException($"Could not find a resource with the id {id:D}");
		}

		/// <summary>
		/// Selection waits for the account to appear in the filtered AutomationAccounts cache and
		/// takes the cache's instance. Assigning the SerialDisposable disposes the previous watch,
		/// so only the latest request can set the selection. The watch stays live afterwards and
		/// selects again on a later Add for the same key.
		/// </summary>
		private void SelectWhenLoaded(AutomationAccount automationAccount)
		{
			_automationAccountSelector.Disposable = AutomationAccounts.Watch(automationAccount.Id)
			                                                          .ObserveOnMainThread()
			                                                          .Where(change => change.Reason == ChangeReason.Add)
			                                                          .Subscribe(change =>
			                                                                     {
				                                                                     ActiveAutomationAccount = change.Current;
			                                                                     });
		}

		/// <summary>
		/// Same pattern for subscriptions, with its own SerialDisposable, so a subscription wait
		/// replaces only an earlier subscription wait.
		/// </summary>
		private void SelectWhenLoaded(Subscription subscription)
		{
			_subscriptionSelector.Disposable = Subscriptions.Watch(subscription.Id)
			                                                .ObserveOnMainThread()
			                                                .Where(change => change.Reason == ChangeReason.Add)
			                                                .Subscribe(change =>
			                                                           {
				                                                           ActiveSubscription = change.Current;
			                                                           });
		}

		/// <summary>
		/// Cancels any running loop before creating a new token, so a restart does not leave two
		/// loops. Each pass runs on the task pool and RepeatAfterDelay repeats it with
		/// RefreshInterval; the token given to Subscribe ends the repetition when cancelled.
		/// </summary>
		private void StartSyncronizingResources()
		{
			LogInfo("Start synchronizing Azure resources.");
			_cancelAutomationRefresh?.Cancel();
			_cancelAutomationRefresh = new CancellationTokenSource();

			Observable.FromAsync(SyncAutomationResources)
			          .SubscribeOn(RxApp.TaskpoolScheduler)
			          .RepeatAfterDelay(RefreshInterval, ThreadPoolScheduler.Instance)
			          .Subscribe(_cancelAutomationRefresh.Token);

			IsSignedIn = true;
		}

		/// <summary>
		/// The token is cancelled but kept, so later checks still see the request.
		/// </summary>
		private void StopSyncronizingResources()
		{
			LogInfo("Stop synchronizing Azure resources.");
			_cancelAutomationRefresh?.Cancel();
			IsSignedIn = false;
		}

		private void StoreObjectsInDatabase(IEnumerable<CloudResource> resources)
		{
			foreach (CloudResource resource in resources)
			{
				_cloudResourceStore.Store(resource);
			}
		}

		private void StoreObjectInDatabase(CloudResource resource)
		{
			_cloudResourceStore.Store(resource);
		}

		/// <summary>
		/// An account stored as Synchronizing is set back to the default status and stored before
		/// the exclusion check, so even excluded accounts lose that status. Resource types then
		/// sync one after another in this order.
		/// </summary>
		private async Task SyncAutomationAccount(AutomationAccount automationAccount)
		{
			// No null guard is needed, because this runs only inside a loop started by
			// StartSyncronizingResources, which creates the token first.
			if (_cancelAutomationRefresh.IsCancellationRequested)
			{
				return;
			}

			try
			{
				LogInfo($"Synchronizing automation account '{automationAccount}'.");

				if (automationAccount.SyncStatus == SyncStatus.Synchronizing)
				{
					automationAccount.SyncStatus = default;
					StoreObjectInDatabase(automationAccount);
				}

				if (automationAccount.IsExcludedFromSynchronization)
				{
					return;
				}

				await SyncAutomationCertificates(automationAccount);
				await SyncAutomationConnections(automationAccount);
				await SyncAutomationConnectionTypes(automationAccount);
				await SyncAutomationCredentials(automationAccount);
				await SyncAutomationRunbooks(automationAccount);
				await SyncAutomationSchedules(automationAccount);
				await SyncAutomationVariables(automationAccount);
				await SyncAutomationJobSchedules(automationAccount);
				await SyncAutomationWebhooks(automationAccount);
				await SyncAutomationHybridWorkers(automationAccount);

				LogInfo($"Synchronized automation account '{automationAccount}'.");
			}
			catch (CloudDisconnectedException)
			{
				// Execution has been aborted because of Azure disconnect so we can simply exit here
			}
		}

		/// <summary>
		/// Each per-type wrapper follows the same pattern: log, sync the type, and log any
		/// CloudOperationException without rethrowing, so one failing type does not stop the
		/// account's later types.
		/// </summary>
		private async Task SyncAutomationCertificates(AutomationAccount automationAccount)
		{
			try
			{
				LogInfo($"Synchronizing certificates in {automationAccount}.");
				await SyncAutomationResources<CertificateAsset>(automationAccount);
			}
			catch (CloudOperationException exception)
			{
				LogError($"Failed to synchronize certificates in automation account {automationAccount}. {exception.Message}");
			}
		}

		private async Task SyncAutomationConnections(AutomationAccount automationAccount)
		{
			try
			{
				LogInfo($"Synchronizing connections in {automationAccount}.");
				await SyncAutomationResources<ConnectionAsset>(automationAccount);
			}
			catch (CloudOperationException exception)
			{
				LogError($"Failed to synchronize connections in automation account {automationAccount}. {exception.Message}");
			}
		}

		private async Task SyncAutomationConnectionTypes(AutomationAccount automationAccount)
		{
			try
			{
				LogInfo($"Synchronizing connection types in {automationAccount}.");
				await SyncAutomationResources<ConnectionTypeAsset>(automationAccount);
			}
			catch (CloudOperationException exception)
			{
				LogError($"Failed to synchronize connection types in automation account {automationAccount}. {exception.Message}");
			}
		}

		private async Task SyncAutomationCredentials(AutomationAccount automationAccount)
		{
			try
			{
				LogInfo($"Synchronizing credentials in {automationAccount}.");
				await SyncAutomationResources<CredentialAsset>(automationAccount);
			}
			catch (CloudOperationException exception)
			{
				LogError($"Failed to synchronize credentials in automation account {automationAccount}. {exception.Message}");
			}
		}

		private async Task SyncAutomationRunbooks(AutomationAccount automationAccount)
		{
			try
			{
				LogInfo($"Synchronizing runbooks in {automationAccount}.");
				await SyncAutomationResources<RunbookAsset>(automationAccount);
			}
			catch (CloudOperationException exception)
			{
				LogError($"Failed to synchronize runbooks in automation account {automationAccount}. {exception.Message}");
			}
		}

		private async Task SyncAutomationSchedules(AutomationAccount automationAccount)
		{
			try
			{
				LogInfo($"Synchronizing schedules in {automationAccount}.");
				await SyncAutomationResources<ScheduleAsset>(automationAccount);
			}
			catch (CloudOperationException exception)
			{
				LogError($"Failed to synchronize schedules in automation account {automationAccount}. {exception.Message}");
			}
		}

		private async Task SyncAutomationVariables(AutomationAccount automationAccount)
		{
			try
			{
				LogInfo($"Synchronizing variables in {automationAccount}.");
				await SyncAutomationResources<VariableAsset>(automationAccount);
			}
			catch (CloudOperationException exception)
			{
				LogError($"Failed to synchronize variables in automation account {automationAccount}. {exception.Message}");
			}
		}

		private async Task SyncAutomationJobSchedules(AutomationAccount automationAccount)
		{
			try
			{
				LogInfo($"Synchronizing job schedules in {automationAccount}.");
				await SyncAutomationResources<JobSchedule>(automationAccount);
			}
			catch (CloudOperationException exception)
			{
				LogError($"Failed to synchronize job schedules in automation account {automationAccount}. {exception.Message}");
			}
		}

		private async Task SyncAutomationWebhooks(AutomationAccount automationAccount)
		{
			try
			{
				LogInfo($"Synchronizing webhooks in {automationAccount}.");
				await SyncAutomationResources<Webhook>(automationAccount);
			}
			catch (CloudOperationException exception)
			{
				LogError($"Failed to synchronize webhooks in automation account {automationAccount}. {exception.Message}");
			}
		}

		private async Task SyncAutomationHybridWorkers(AutomationAccount automationAccount)
		{
			try
			{
				LogInfo($"Synchronizing hybrid worker groups in {automationAccount}.");
				await SyncAutomationResources<HybridWorkerGroup>(automationAccount);
			}
			catch (CloudOperationException exception)
			{
				LogError($"Failed to synchronize hybrid workers in automation account {automationAccount}. {exception.Message}");
			}
		}


		private async Task SyncAutomationResource(CloudResource onPremVersion, CloudResource cloudVersion)
		{
			// The cloud client hands a copy back with its stored status when Azure's copy is
			// unchanged, and marks it Synchronized when it merged Azure's data, or ModifiedInCloud
			// when a runbook's draft changed: only those carry unseen cloud state.
			if (cloudVersion?.SyncStatus is SyncStatus.Synchronized or SyncStatus.ModifiedInCloud)
			{
				SyncCloudChanges(onPremVersion, cloudVersion);
			}

			// Cloud-only items were fully handled above. Because SyncCloudChanges may have changed
			// onPremVersion, for example from ModifiedOnPrem to UpdateConflict, SyncOnPremChanges
			// then sees UpdateConflict and uploads nothing.
			if (onPremVersion is null)
			{
				return;
			}

			await SyncOnPremChanges(onPremVersion, cloudVersion);
		}

		/// <summary>
		/// Lists type T in the cloud and pairs each item with its local copy under the account,
		/// then resolves the pairs one at a time.
		/// </summary>
		private async Task SyncAutomationResources<T>(AutomationAccount automationAccount) where T : CloudResource
		{
			CheckForAzureDisconnect();
			var resourceClient = _automationClientFactory.GetAutomationResourceCollectionClient<T>(automationAccount);
			var onPremAssets = _cloudResourceStore.FindChildren<T>(automationAccount.Id).ToList();
			var cloudAssets = await resourceClient.List();

			// Full outer join on Id: local {A,B} and cloud {B,C} give (A,null), (B,B) and
			// (null,C). For (null,C), SyncCloudChanges stores C; for (A,null), SyncOnPremChanges
			// uploads A if it was created locally, or removes it if it was synchronized.
			var joined = onPremAssets.FullJoin(cloudAssets, x => x.Id, x => new Tuple<T, T>(x, null), x => new Tuple<T, T>(null, x), (x, y) => new Tuple<T, T>(x, y));

			// ToList fixes the pairs before the loop starts storing and removing resources.
			foreach ((T onPremVersion, T cloudVersion) in joined.ToList())
			{
				await SyncAutomationResource(onPremVersion, cloudVersion);
			}
		}

		/// <summary>
		/// One background pass, which skips at once when signed out or cancelled. Subscriptions are
		/// the top level; each syncs its accounts, and each account syncs its resource types.
		/// </summary>
		private async Task SyncAutomationResources()
		{
			if (!IsSignedIn || _cancelAutomationRefresh.IsCancellationRequested)
			{
				return;
			}

			var start = DateTimeOffset.Now;
			try
			{
				LogInfo("Synchronizing with Azure.");

				var subscriptionsClient = _automationClientFactory.GetSubscriptionCollectionClient();
				var fromCloud = await subscriptionsClient.List();
				// Enabled subscriptions sync concurrently. Errors inside SyncSubscription's try
				// are logged there and do not fail this WhenAll.
				await Task.WhenAll(
				                   fromCloud.Where(x => x.IsNotDisabled()).Select(SyncSubscription)
				                  );

				// Subscriptions the store lists under the active tenant but that are absent from
				// the cloud list lose that tenant's name. That removes them from the Subscriptions
				// cache, but they stay stored.
				var managedSubscriptions = _cloudResourceStore.FindSubscriptionsManagedBy(Tenants.ActiveTenant);
				var invalidSubscriptions = managedSubscriptions.Except(fromCloud, Subscription.EqualityComparer).ToList();
				foreach (Subscription invalidSubscription in invalidSubscriptions)
				{
					invalidSubscription.ManagedBy.Remove(Tenants.ActiveTenant.Name);
					StoreObjectInDatabase(invalidSubscription);
				}

				var duration = DateTimeOffset.Now - start;
				LogInfo($"Synchronized with Azure in {duration.TotalSeconds} seconds.");
			}
			catch (CloudDisconnectedException exception) when (IsSignedIn)
			{
				_messageService.ShowError(exception.Message);
				IsSignedIn = false;
			}
			catch (Exception exception)
			{
				Logger.Error("Failed to synchronize with Azure. " + exception.Message);
			}
		}

		private void SyncCloudChanges(CloudResource onPremVersion, CloudResource cloudVersion)
		{
			try
			{
				// The cloud copy is stored as synchronized when there is no local copy or the
				// local copy is synchronized. For a local delete, the cloud copy is stored flagged
				// DeletedOnPremConflict. Local creations or edits keep their content, take the
				// cloud timestamps and become UpdateConflict. Any other status leaves the store
				// unchanged.
				switch (onPremVersion?.SyncStatus)
				{
					case null:
					case SyncStatus.Synchronized:
						cloudVersion.MarkAsSynchronized();
						StoreObjectInDatabase(cloudVersion);
						break;

					case SyncStatus.DeletedOnPrem:
						onPremVersion.CloudModifiedTime = cloudVersion.CloudModifiedTime;
						cloudVersion.SyncStatus = SyncStatus.DeletedOnPremConflict;
						StoreObjectInDatabase(cloudVersion);
						break;

					case SyncStatus.ModifiedOnPrem:
					case SyncStatus.CreatedOnPrem:
						onPremVersion.CloudCreationTime = cloudVersion.CloudCreationTime;
						onPremVersion.CloudModifiedTime = cloudVersion.CloudModifiedTime;
						onPremVersion.SyncStatus = SyncStatus.UpdateConflict;
						StoreObjectInDatabase(onPremVersion);
						break;
				}
			}
			catch (Exception exception)
			{
				var automationAccount = LookupAutomationAccount(cloudVersion.ParentId);
				LogError("Failed to synchronize resource " + cloudVersion.Name + " in Automation account " + automationAccount?.Name + ". " + exception.Message);
			}
		}

		private async Task SyncOnPremChanges(CloudResource onPremVersion, CloudResource cloudVersion)
		{
			try
			{
				// Creations and edits are uploaded. A local delete either drops the entry when the
				// cloud has no copy, or deletes it in the cloud. A synchronized item or a
				// DeletedOnPremConflict item without a cloud copy is removed locally. The
				// remaining listed statuses need nothing.
				switch (onPremVersion.SyncStatus)
				{
					case SyncStatus.ModifiedOnPrem:
					case SyncStatus.CreatedOnPrem:
						await CreateOrUpdateAutomationResourceSilently(onPremVersion);
						break;

					case SyncStatus.DeletedOnPrem:
						if (cloudVersion is null)
						{
							RemoveResourceFromDatabase(onPremVersion);
						}
						else
						{
							await RemoveAutomationResourceSilently(onPremVersion);
						}
						break;

					case SyncStatus.DeletedOnPremConflict:
					case SyncStatus.Synchronized:
						if (cloudVersion is null)
						{
							RemoveResourceFromDatabase(onPremVersion);
						}
						break;

					// Nothing to do after the update:
					case SyncStatus.Synchronizing:
					case SyncStatus.UpdateConflict:
					case SyncStatus.DeletedInCloudConflict:
						break;
				}
			}
			catch (Exception exception)
			{
				var automationAccount = LookupAutomationAccount(onPremVersion.ParentId);
				LogError("Failed to synchronize resource " + onPremVersion.Name + " in Automation account " + automationAccount?.Name + ". " + exception.Message);
			}
		}

		private void RemoveDeprecatedResources<T>(CloudResource parent, IEnumerable<T> resources) where T : CloudResource
		{
			var unseenResources = _cloudResourceStore.FindChildren<T>(parent.Id)
			                                         .Except(resources, new CloudResourceComparer())
			                                         .ToList();

			RemoveObjectsFromDatabase(unseenResources);
		}

		private async Task SyncSubscription(Subscription subscription)
		{
			// Outside the try, so a disconnect here fails the caller's Task.WhenAll and reaches
			// that method's handlers instead of being logged below.
			CheckForAzureDisconnect();
			try
			{
				LogInfo($"Synchronizing subscription {subscription}.");

				var client = _automationClientFactory.GetSubscriptionResourceClient(subscription);
				var fromCloud = await client.GetAutomationAccounts();

				// Local accounts under this subscription that the cloud no longer returns are
				// removed, compared with CloudResourceComparer.
				var unseenResources = _cloudResourceStore.FindChildren<AutomationAccount>(subscription.Id)
				                                         .Except(fromCloud, new CloudResourceComparer())
				                                         .ToList();
				RemoveObjectsFromDatabase(unseenResources);

				// When AddUnique reports that the tenant name was added, the subscription and
				// every account from the cloud are stored. Otherwise the subscription is stored
				// again, marked synchronized, only if it was modified in the cloud.
				if (subscription.ManagedBy.AddUnique(Tenants.ActiveTenant.Name))
				{
					StoreObjectInDatabase(subscription);
					StoreObjectsInDatabase(fromCloud);
				}
				else if (subscription.WasModifiedInCloud())
				{
					subscription.MarkAsSynchronized();
					StoreObjectInDatabase(subscription);
				}

				// For an excluded subscription the account list above is still refreshed; only the
				// per-account resource sync is skipped.
				if (subscription.IsExcludedFromSynchronization)
				{
					return;
				}

				// Accounts sync concurrently, and each runs its resource types in sequence.
				await Task.WhenAll(
				                   fromCloud.Select(SyncAutomationAccount)
				                  );

				LogInfo($"Synchronized subscription {subscription}.");
			}
			catch (Exception exception)
			{
				Logger.Error($"Failed to synchronize subscription {subscription}. {exception.Message}");
			}
		}
	}
}
