/*
 * Turns a module licence into display text for a details dialog: name, licence type, expiry date
 * and numbered lists of its tenants and subscriptions, with each GUID replaced by a name when the
 * Azure service resolves it. Both lists are built once, in the constructor, by copying the lazy
 * builders into lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Licensing;
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
	public class SmartModuleLicenseViewModel : DialogWindowBase
	{
		private readonly IAzureService _azureService;

		public SmartModuleLicenseViewModel(SmartModuleLicense license, IAzureService azueService, IMessageService messageService)
			: base(messageService)
		{
			EnsureArg.IsNotNull(license, nameof(license));
			_azureService = EnsureArg.IsNotNull(azueService, nameof(azueService));

			ModuleName = license.ModuleName;
			// Null when the licence has no expiry time.
			ExpiryDate = license.ExpiryTime?.ToStringInvariant("D");
			LicenceType = license.LicenseType;
			Tenants = BuildTenantList(license.Tenants).ToList();
			Subscriptions = BuildSubscriptionList(license.Subscriptions).ToList();
		}

		public string ModuleName { get; }

		public SmartModuleLicenseType LicenceType { get; }

		public string ExpiryDate { get; }

		public IList<string> Subscriptions { get; }

		public IList<string> Tenants { get; }

		private IEnumerable<string> BuildSubscriptionList(IEnumerable<Guid> subscriptionIds)
		{
			var index = 1;
			foreach (var subId in subscriptionIds)
			{
				var sub = _azureService.Lookup<Subscription>(subId);
				if (sub == null)
				{
					yield return $"{index}. {subId:D}";
				}
				else
				{
					yield return $"{index}. {sub.Name} ({sub.Id:D})";
				}

				index++;
			}
		}

		private IEnumerable<string> BuildTenantList(IEnumerable<Guid> tenantIds)
		{
			var index = 1;
			foreach (var tenantId in tenantIds)
			{
				// One directory id can match several tenants, and each match takes its own number,
				// so numbers count output lines: ids A (two tenants) and B (none) give "1. T1
				// (A)", "2. T2 (A)", "3. B".
				var tenants = _azureService.Tenants.FindByDirectoryId(tenantId).ToList();
				if (tenants.Any())
				{
					foreach (var tenant in tenants)
					{
						yield return $"{index}. {tenant.Name} ({tenant.DirectoryId:D})";
						index++;
					}
				}
				else
				{
					yield return $"{index}. {tenantId:D}";
					index++;
				}
			}
		}
	}
}
