/*
 * Hosts the options dialog with one group view model per section, all sharing the same
 * IUserOptions. Save has each group write its values back and then sets DialogResult to true.
 */
using System.Collections.ObjectModel;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
	public class UserOptionsViewModel : DialogWindowBase
	{
		public UserOptionsViewModel(IUserOptions model, IMessageService messageService) : base(messageService)
		{
			UserOptions = model;

			OptionViewModels = new ObservableCollection<OptionsGroupViewModel>
			{
				new AzureOptionsViewModel(UserOptions),
				new AppearanceOptionsViewModel(UserOptions),
			};

			Save = ReactiveCommand.Create(() =>
			{
				// Groups save in list order, Azure before Appearance. DialogResult is set only
				// after all of them return, so an exception leaves it unset.
				foreach (var viewModel in OptionViewModels)
				{
					viewModel.Save();
				}

				DialogResult = true;
			});
		}
		public ObservableCollection<OptionsGroupViewModel> OptionViewModels { get; }

		public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Save { get; }

		public IUserOptions UserOptions { get; }
	}
}
