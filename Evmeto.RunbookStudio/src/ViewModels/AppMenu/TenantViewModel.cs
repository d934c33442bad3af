/*
 * Wraps a Tenant in bindable Name and DirectoryId properties copied from it at construction; the
 * setters change only these copies, never Model.
 */
using System;
using EnsureThat;
using Evmeto.RunbookStudio.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
	public sealed class TenantViewModel : ReactiveObject
	{
		private string _name;
		private Guid _directoryId;

		public TenantViewModel(Tenant model)
		{
			Model = Ensure.Any.IsNotNull(model, nameof(model));
			Name = model.Name;
			DirectoryId = model.DirectoryId;
		}
		public Tenant Model { get; }

		public string Name
		{
			get => _name;
			set => this.RaiseAndSetIfChanged(ref _name, value);
		}

		public Guid DirectoryId
		{
			get => _directoryId;
			set => this.RaiseAndSetIfChanged(ref _directoryId, value);
		}
	}
}
