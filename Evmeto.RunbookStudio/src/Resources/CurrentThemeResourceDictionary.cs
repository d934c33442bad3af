/*
 * Loads one of two theme XAML files by merging it into this dictionary when the dictionary is
 * constructed, using a location string built from the executing assembly's full name and a
 * relative theme path.
 */
using System;
using System.Reflection;
using System.Windows;
using Infragistics.Themes;
using Evmeto.RunbookStudio.Properties;

namespace Evmeto.RunbookStudio.Resources
{
    public class CurrentThemeResourceDictionary : ResourceDictionary
    {
        public CurrentThemeResourceDictionary()
        {
            var assembly = Assembly.GetExecutingAssembly();
            string selectedTheme = ResolveThemePath();
            string completeLocationString = ThemeBase.BuildLocationString(assembly.FullName, selectedTheme);

            MergedDictionaries.Add(new ResourceDictionary{ Source = new Uri(completeLocationString)});
        }

        private static string ResolveThemePath()
        {
            // The comparison is exact and case-sensitive, so "dark", null or any other value
            // selects the light theme.
            if (Settings.Default.Theme == "Dark")
            {
                return "Themes\\RoyalDark\\RoyalDark.Extended.xaml";
            }

            return "Themes\\RoyalLight\\RoyalLight.Extended.xaml";
        }
    }
}
