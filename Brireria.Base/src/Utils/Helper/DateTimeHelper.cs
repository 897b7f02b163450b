namespace Brireria.Base.Utils.Helper
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// The local time zone as an IANA ID (e.g. "Asia/Shanghai"); Windows IDs are converted.
        /// </summary>
        public static string GetCurrentIanaTimeZoneId()
        {
            var local = TimeZoneInfo.Local;
            if (local.HasIanaId)
            {
                return local.Id;
            }

            return TimeZoneInfo.TryConvertWindowsIdToIanaId(local.Id, out var ianaId) ? ianaId : "Etc/UTC";
        }
    }
}
