/*
 * Shows a view model in a WPF window. ReactiveUI's ViewLocator finds its view, which is used as
 * the window or wrapped in a new one, and the window is then shown modally or modelessly. An owner
 * is inferred from the active window or from a main window connected to a presentation source. A
 * view model implementing IHaveDisplayName gets the window title bound to DisplayName when nothing
 * else sets the title.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Common.Exceptions;
using Evmeto.RunbookStudio.Interfaces;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Evmeto.RunbookStudio.Helpers
{
    public sealed class WindowManager : IWindowManager
    {
        /// <summary>
        /// Blocks until the dialog closes and returns its DialogResult; context and settings are
        /// accepted but not used.
        /// </summary>
        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            EnsureArg.IsNotNull(rootModel, nameof(rootModel));
            var window = CreateWindow(rootModel, true);
            return window.ShowDialog();
        }

        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            EnsureArg.IsNotNull(rootModel, nameof(rootModel));
            var window = CreateWindow(rootModel, false);
            window.Show();
        }

        public void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            // Popups are not offered, and every call throws.
            throw new System.NotSupportedException();
        }

        private static Window CreateWindow(object viewModel, bool isDialog)
        {
            #region Resolve view
            var view = ViewLocator.Current.ResolveView(viewModel);

            // A view model with no registered view fails here with RunbookStudioException.
            if (view is null)
                throw new RunbookStudioException($"Could not resolve view for view model {viewModel}.");

            view.ViewModel = viewModel;
            #endregion

            var window = EnsureWindow(view, isDialog);

            if (!(viewModel is IHaveDisplayName))
                return window;

            #region Bind DisplayName if it does not exist
            // The binding is added only when the view left Title empty and unbound, so a view's
            // own title wins; DisplayName is resolved against the window's DataContext.
            if (string.IsNullOrEmpty(window.Title) && !BindingHelper.HasBinding(window, Window.TitleProperty))
            {
                var binding = new Binding("DisplayName") { Mode = BindingMode.TwoWay };
                window.SetBinding(Window.TitleProperty, binding);
            }
            #endregion

            return window;
        }

        private static Window EnsureWindow(object view, bool isDialog)
        {
            var window = view as Window;

            if (window != null)
            {
                var owner = InferOwnerOf(window);

                // An existing Window gets an owner only when it is shown as a dialog; a modeless
                // one stays unowned.
                if (owner != null && isDialog)
                {
                    window.Owner = owner;
                }
            }
            else
            {
                // A view that is not a Window is wrapped in a plain Window sized to its content,
                // then centered on the inferred owner, or on the screen if there is none.
                window = new Window
                {
                    Content = view,
                    SizeToContent = SizeToContent.WidthAndHeight
                };

                var owner = InferOwnerOf(window);
                if (owner != null)
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    window.Owner = owner;
                }
                else
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }

            return window;
        }

        private static Window InferOwnerOf(Window window)
        {
            var app = Application.Current;
            if (app == null)
            {
                return null;
            }

            #region Find Active window
            var activeWindow = app.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            #endregion

            #region Find MainWindow
            // Falls back to MainWindow only when MainWindow is connected to a presentation source.
            if (activeWindow == null && PresentationSource.FromVisual(app.MainWindow) != null)
            {
                activeWindow = app.MainWindow;
            }
            #endregion

            // Returns null instead of the window itself, since a window cannot be its own owner.
            if (activeWindow != window)
            {
                return activeWindow;
            }

            return null;
        }
    }
}
