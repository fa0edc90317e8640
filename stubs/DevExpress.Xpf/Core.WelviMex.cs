// Stand-in for DevExpress's WPF theme helper: the stand-in controls use WPF's own styles, so the
// legacy-theme switch is only kept for the program that sets it.
namespace DevExpress.Xpf.Core
{
    public static class ApplicationThemeHelper
    {
        public static bool UseLegacyDefaultTheme { get; set; }
    }
}
