/*
 * Lists the interface languages the app can switch between; CommonAppConfig starts with English.
 */
namespace Config
{
    public enum LanguageType
    {
        ChineseSimple,
        ChineseTraditional,
        English,
        France,
        Spain,
        Japan,
        Korea,
        Arabic,
        Italy,
        Portugal,
        German,
        Turkey
    }
}
