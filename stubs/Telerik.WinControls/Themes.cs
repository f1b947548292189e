// Stand-in for Telerik's WinForms controls (not served by any registry): themes are not drawn
// here; the theme components and settings only keep the names the code gives them.
using System.ComponentModel;

namespace Telerik.WinControls
{
    public static class ThemeResolutionService
    {
        public static string ApplicationThemeName { get; set; }
    }

    public class RadTypeResolver
    {
        private static readonly RadTypeResolver instance = new RadTypeResolver();

        public static RadTypeResolver Instance { get { return instance; } }
        public bool ResolveTypesInCurrentAssembly { get; set; }
    }

    public class RadThemeManager : Component
    {
    }
}

namespace Telerik.WinControls.Themes
{
    public class TelerikMetroBlueTheme : Component
    {
    }

    public class VisualStudio2012LightTheme : Component
    {
    }
}
