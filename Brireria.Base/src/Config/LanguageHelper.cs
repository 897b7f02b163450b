namespace Config
{
    /// <summary>
    /// Language tags handed to the cloud pages.
    /// </summary>
    public static class LanguageHelper
    {
        /// <summary>
        /// The tag of the app's current language, e.g. "zh-CN" or "en-US".
        /// </summary>
        public static string GetCurrentCloudLanguageTag()
        {
            return CommonAppConfig.AppCurrentLanguage switch
            {
                LanguageType.ChineseSimple => "zh-CN",
                LanguageType.ChineseTraditional => "zh-TW",
                LanguageType.France => "fr-FR",
                LanguageType.Spain => "es-ES",
                LanguageType.Japan => "ja-JP",
                LanguageType.Korea => "ko-KR",
                LanguageType.Arabic => "ar-SA",
                LanguageType.Italy => "it-IT",
                LanguageType.Portugal => "pt-PT",
                LanguageType.German => "de-DE",
                LanguageType.Turkey => "tr-TR",
                _ => "en-US"
            };
        }
    }
}
