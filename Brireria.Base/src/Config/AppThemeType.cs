/*
 * Selects between the light and dark app themes.
 */
namespace Config
{
    public enum AppThemeType
    {
        Light,
        Dark
    }
}
