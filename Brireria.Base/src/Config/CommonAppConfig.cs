/*
 * Holds application-wide settings in static members. The user, language and theme properties raise
 * an event on every set, even when the value is unchanged, with null as sender. Handlers run
 * synchronously on the setting thread before the setter returns.
 */
using Config.Models;

namespace Config
{
    /// <summary>
    /// Application-wide state shared by every part of the program.
    /// </summary>
    public static class CommonAppConfig
    {
        private static CloudUserInfo? _cloudUserInfo;
        private static LanguageType _appCurrentLanguage = LanguageType.English;
        private static AppThemeType _appThemeType = AppThemeType.Light;

        public static event EventHandler<CloudUserInfo>? CloudUserInfoChanged;

        public static event EventHandler<LanguageType>? AppLanguageChanged;

        public static event EventHandler<AppThemeType>? AppThemeTypeChanged;

        /// <summary>
        /// Test and production nodes keep separate logins.
        /// </summary>
        public static bool IsShowTestNode { get; set; }

        public static string VersionName { get; set; } = "1.0.0";

        public static int VersionCode { get; set; } = 1;

        public static bool IsCloudUserLogined { get; set; }

        public static bool AiWatermarkEnabled { get; set; } = true;

        public static int AiWatermarkPosition { get; set; }

        /// <summary>
        /// The signed-in cloud user; setting it raises CloudUserInfoChanged.
        /// </summary>
        public static CloudUserInfo? CloudUserInfo
        {
            get => _cloudUserInfo;
            set
            {
                _cloudUserInfo = value;
                // Listeners never receive null: clearing the user sends an empty CloudUserInfo,
                // while the getter returns null.
                CloudUserInfoChanged?.Invoke(null, value ?? new CloudUserInfo());
            }
        }

        public static LanguageType AppCurrentLanguage
        {
            get => _appCurrentLanguage;
            set
            {
                _appCurrentLanguage = value;
                AppLanguageChanged?.Invoke(null, value);
            }
        }

        public static AppThemeType AppThemeType
        {
            get => _appThemeType;
            set
            {
                _appThemeType = value;
                AppThemeTypeChanged?.Invoke(null, value);
            }
        }
    }
}
