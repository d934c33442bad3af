/*
 * Builds the About dialog's data once, in the constructor: the running assembly's product version,
 * licence terms read as RTF from the install folder, and two commands that pass a web address and
 * a notices text file to Process.Start.
 */
using System.Diagnostics;
using System.IO;
using System.Reactive;
using System.Reflection;
using EnsureThat;
using Infragistics.Documents.RichText;
using Infragistics.Documents.RichText.Rtf;
using Evmeto.RunbookStudio.Interfaces;
using Evmeto.RunbookStudio.Services;
using Microsoft.Win32;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
	public class AboutViewModel : DialogWindowBase
	{
		public AboutViewModel(IFileService fileService, IMessageService messageService)
			: base(messageService)
		{
			EnsureArg.IsNotNull(fileService, nameof(fileService));

			// The version is read from the version resource of the executing assembly's file on
			// disk.
			var info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			ProductVersion = info.ProductVersion;
			LicenseTerms = new RichTextDocument();

			// Registry.GetValue returns null when the key is absent, and the default given here
			// when the value is absent; in either case no file is read and LicenseTerms stays the
			// empty document made above.
			var installDir = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Evmeto\Runbook Studio", "InstallPath", null);
			if (installDir != null)
			{
				var filepath = $"{installDir}\\Doc\\Evmeto EULA May 2018.rtf";
				if (fileService.FileExists(filepath))
				{
					using (var stream = fileService.CreateFileStream(filepath, FileMode.Open, FileAccess.Read))
					{
						LicenseTerms.LoadFromRtf(stream);
					}
				}
			}

			OpenSupportWebPage = ReactiveCommand.Create(() =>
			{
				Process.Start(new ProcessStartInfo("https://www.evmeto.example"));
			});

			ThirdPartyNotices = ReactiveCommand.Create(() =>
			{
				// The install folder is captured from the constructor, and nothing starts unless
				// the file exists.
				var notices = $"{installDir}\\Doc\\OpenSourceLicenses.txt";

				if (fileService.FileExists(notices))
				{
					Process.Start(new ProcessStartInfo(notices));
				}
			});
		}

		public RichTextDocument LicenseTerms { get; }

		public ReactiveCommand<Unit, Unit> OpenSupportWebPage { get; }

		public ReactiveCommand<Unit, Unit> ThirdPartyNotices { get; }

		public string ProductVersion { get; }
	}
}
