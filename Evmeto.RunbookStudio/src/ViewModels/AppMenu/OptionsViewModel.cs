/*
 * OptionsGroupViewModel gives every group a non-empty display name and the IUserOptions it edits.
 * AppearanceOptionsViewModel copies the stroke colours and theme into bindable properties on
 * construction and writes them back only when Save is called, so edits made before then do not
 * reach the options.
 */
using System.Windows.Media;
using EnsureThat;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
	public abstract class OptionsGroupViewModel : ReactiveObject
	{
		protected OptionsGroupViewModel(string displayName, IUserOptions userOptions)
		{
			DisplayName = Ensure.String.IsNotNullOrEmpty(displayName, nameof(displayName));
			UserOptions = Ensure.Any.IsNotNull(userOptions, nameof(userOptions));
		}

		public string DisplayName { get; }

		public IUserOptions UserOptions { get; }

		public abstract void Save();
	}

	public class AppearanceOptionsViewModel : OptionsGroupViewModel
	{
		private Color? _activityStrokeColor;
		private Color? _linkStrokeColor;
		private string _theme;

		public AppearanceOptionsViewModel(IUserOptions options)
			: base("Appearance", options)
		{
			// The stored strings must be colours that ColorConverter can parse.
			ActivityStrokeColor = (Color?)ColorConverter.ConvertFromString(options.ActivityStrokeColor);
			LinkStrokeColor = (Color?)ColorConverter.ConvertFromString(options.LinkStrokeColor);
			Theme = options.ActiveTheme;
		}

		public Color? ActivityStrokeColor
		{
			get => _activityStrokeColor;
			set => this.RaiseAndSetIfChanged(ref _activityStrokeColor, value);
		}

		public Color? LinkStrokeColor
		{
			get => _linkStrokeColor;
			set => this.RaiseAndSetIfChanged(ref _linkStrokeColor, value);
		}

		public string Theme
		{
			get => _theme;
			set => this.RaiseAndSetIfChanged(ref _theme, value);
		}

		public override void Save()
		{
			// Color.ToString gives the #AARRGGBB form, e.g. opaque red becomes "#FFFF0000", which
			// ColorConverter reads back in the constructor.
			UserOptions.ActivityStrokeColor = ActivityStrokeColor.ToString();
			UserOptions.LinkStrokeColor = LinkStrokeColor.ToString();
			UserOptions.ActiveTheme = Theme;
		}
	}
}
