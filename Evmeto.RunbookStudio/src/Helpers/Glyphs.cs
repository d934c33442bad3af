/*
 * Builds themed large glyph images once, when Glyphs is first touched, and exposes them as shared
 * image sources. Each image comes from the application's packed resources.
 */
using Evmeto.RunbookStudio.Properties;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Evmeto.RunbookStudio.Helpers
{
    public static class Glyphs
    {
        /// <summary>
        /// Theme must stay above the glyph properties because static initializers run in text
        /// order. If it were moved below them, the paths would be built with a null theme. The
        /// setting is read once per process, so a theme change only shows after a restart.
        /// </summary>
        private static readonly string Theme = Settings.Default.Theme;

        public static ImageSource CodeLarge { get; } = GetLargeGlyph("Code");
        public static ImageSource CloudLarge { get; } = GetLargeGlyph("Cloud");
        public static ImageSource DiscoveryLarge { get; } = GetLargeGlyph("Discovery");
        public static ImageSource FilterLarge { get; } = GetLargeGlyph("Filter");
        public static ImageSource GearLarge { get; } = GetLargeGlyph("Gear");
        public static ImageSource ParametersLarge { get; } = GetLargeGlyph("Parameters");
        /// <summary>
        /// Loads the Input glyph, not one named after the property.
        /// </summary>
        public static ImageSource InputOutputImage { get; } = GetLargeGlyph("Input");
        public static ImageSource LinkLarge { get; } = GetLargeGlyph("Link");
        public static ImageSource LogLarge { get; } = GetLargeGlyph("Log");
        public static ImageSource PropertiesLarge { get; } = GetLargeGlyph("Properties");
        public static ImageSource RetryLarge { get; } = GetLargeGlyph("Retry");
        public static ImageSource RunbookLarge { get; } = GetLargeGlyph("Runbook");
        public static ImageSource ScheduleLarge { get; } = GetLargeGlyph("Schedule");
        public static ImageSource TeamLarge { get; } = GetLargeGlyph("Team");
        public static ImageSource ToolboxLarge { get; } = GetLargeGlyph("Toolbox");
        public static ImageSource WebhookLarge { get; } = GetLargeGlyph("Webhook");
        public static ImageSource CommitLarge { get; } = GetLargeGlyph("Commit");
        public static ImageSource WarningLarge { get; } = GetLargeGlyph("Warning");

        private static ImageSource GetLargeGlyph(string fileName)
        {
            // Where Theme is Dark and fileName is Gear, this gives
            // /RunbookStudio;component/Images/Glyphs/GearGlyph_Dark_Large.png.
            return new BitmapImage(new System.Uri($"/RunbookStudio;component/Images/Glyphs/{fileName}Glyph_{Theme}_Large.png", System.UriKind.RelativeOrAbsolute));
        }
    }
}
