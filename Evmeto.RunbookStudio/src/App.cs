/*
 * Hosts the single-instance WPF application. Main starts the app only in the first process; later
 * launches hand their arguments to SignalExternalCommandLineArgs, which asks the bootstrapper to
 * open a document. Startup and shutdown are delegated to AppBootstrapper, created in the
 * constructor, started in OnStartup and disposed on exit. Unhandled UI-thread exceptions are
 * either swallowed or reported in a message box and marked handled, so the app keeps running. A
 * process-wide list of recently used colors is kept in a static observable list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.IntegrationModule.Common.Extensions;
using MoreLinq;
using NLog;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Properties;
using Evmeto.RunbookStudio.Views;

namespace Evmeto.RunbookStudio
{
    using Application = System.Windows.Application;

    public sealed partial class App : ISingleInstanceApp, IDisposable
    {
        /// <summary>
        /// Fixed identifier passed to SingleInstance to decide whether another copy of the app is
        /// already running.
        /// </summary>
        const string InstanceId = "1E203EBE-25A9-4376-A6F8-6471D61DEE10";
        const int MaxRecentColors = 10;
        /// <summary>
        /// Static, so every caller in the process shares one recent-color history; oldest entries
        /// sit at index 0.
        /// </summary>
        static readonly SourceList<Color> _recentColors = new SourceList<Color>();
       
        readonly AppBootstrapper _bootStrapper;
        /// <summary>
        /// Lazy, so the file version lookup runs once on first read of ProductVersion and is then
        /// cached.
        /// </summary>
        static readonly Lazy<string> _productVersion = new Lazy<string>(GetProductVersion);

        public App()
        {
            // When the UpgradeRequired flag is set, Upgrade pulls settings saved under an earlier
            // application version; clearing the flag and saving keeps this from repeating on later
            // starts.
            if (Settings.Default.UpgradeRequired)
            {
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }

            _bootStrapper = new AppBootstrapper(this);
        }

        public static IObservableList<Color> RecentColors()
        {
            return _recentColors.AsObservableList();
        }

        public static string ProductVersion => _productVersion.Value;

        /// <summary>
        /// Skips the first argument and treats the next one, if any, as a document path; with one
        /// argument or none, nothing is opened. Always returns true.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // args[0] is updater.exe, args[1] is the RunbookStudio.exe start parameter
            string initialDocument = args.Skip(1).FirstOrDefault();

            if (initialDocument.IsNotNullOrEmpty())
                _bootStrapper.OpenInitialDocument(initialDocument);
            return true;
        }

        /// <summary>
        /// Duplicates are ignored, and the list is capped at MaxRecentColors by dropping the
        /// oldest. With ten colors stored, an eleventh new one brings the count to 11, so index 0
        /// is removed and ten remain.
        /// </summary>
        public static void AddRecentColor(Color color)
        {
            if (_recentColors.Items.Contains(color))
                return;

            _recentColors.Add(color);
            if (MaxRecentColors < _recentColors.Count)
                _recentColors.RemoveAt(0);
        }

        [STAThread]
        public static void Main()
        {
            // Only the first process builds and runs the app; Run blocks until shutdown, and
            // Cleanup runs afterwards.
            if (SingleInstance<App>.InitializeAsFirstInstance(InstanceId))
            {
                var application = new App();
                application.InitializeComponent();
                application.Run();

                // Allow single instance code to perform cleanup operations
                SingleInstance<App>.Cleanup();
            }
        }

        public void Dispose()
        {
            _bootStrapper?.Dispose();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Ensure.Any.IsNotNull(e, nameof(e));

            base.OnStartup(e);
            // Startup work inside Bootstrap finishes asynchronously, so the shell window appears
            // after this method returns.
            _bootStrapper.Bootstrap(e.Args);

            // Change shutdown mode to OnExplicitShutdown so we can execute things after the shell window is loaded
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Disposing the bootstrapper disconnects from Azure and disposes the services it
            // created.
            Dispose();
            base.OnExit(e);
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Checks run in order: known spurious errors are dropped silently, then type-load
            // failures get their own report, and anything else gets the generic message below.
            if (IsWeirdDragAndDropError(e.Exception) || IsWeirdSyntaxEditorError(e.Exception))
            {
                // At the moment, dragging an action between two syntax editors sometimes crashes the drop-target
                // editor, declaring the source is out of range (which it is not). In addition, there
                // are no stack traces or log files associated with this problem, so we are not able to 
                // debug it easily. 

                // If the above-mentioned error is detected, we will just ignore it completely!
                e.Handled = true;
                return;
            }

            if (HandleReflectionTypeLoadError(e.Exception))
            {
                e.Handled = true;
                return;
            }

            // Builds the message text, then a blank line, then "Source: " and the exception
            // source, plus the inner exception's message when there is one.
            StringBuilder text = new StringBuilder(e.Exception.Message)
                .AppendLine();
            text.AppendLine()
                .Append("Source: ").AppendLine(e.Exception.Source);

            if (e.Exception.InnerException != null)
            {
                text.AppendLine()
                    .Append("Inner Exception: ").AppendLine(e.Exception.InnerException.Message);
            }

            MessageBox.Show(text.ToString(), "Error");
            e.Handled = true;
        }

        /// <summary>
        /// Returns false for any other exception type so the caller can fall through. Otherwise
        /// shows one line per loader exception, followed by the fusion log for missing-file errors
        /// that carry one.
        /// </summary>
        private static bool HandleReflectionTypeLoadError(Exception ex)
        {
            if (!(ex is ReflectionTypeLoadException reflectionTypeLoadException))
                return false;

            StringBuilder text = new StringBuilder();
            foreach (Exception inner in reflectionTypeLoadException.LoaderExceptions)
            {
                text.AppendLine(inner.Message);

                if (inner is FileNotFoundException notFoundException &&
                    !string.IsNullOrEmpty(notFoundException.FusionLog))
                {
                    text.AppendLine("Fusion Log:");
                    text.AppendLine(notFoundException.FusionLog);
                    text.AppendLine();
                }
            }
            MessageBox.Show(text.ToString(), "Error");
            return true;
        }

        private static bool IsWeirdDragAndDropError(Exception e)
        {
            // Matches only a NullReferenceException whose Source is exactly
            // "PresentationFramework", compared ordinally.
            return e is NullReferenceException && e.Source.Equals("PresentationFramework", StringComparison.Ordinal);
        }

        private static bool IsWeirdSyntaxEditorError(Exception e)
        {
            // Same test as above, but Source only has to start with the syntax editor assembly
            // name.
            return e is NullReferenceException && e.Source.StartsWith("InfragisticsWPF4.Controls.Editors.XamSyntaxEditor", StringComparison.Ordinal);
        }

        private static string GetProductVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
        }
    }
}
