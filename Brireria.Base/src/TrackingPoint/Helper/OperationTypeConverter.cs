using Brireria.Base.TrackingPoint.Models.Enums;

namespace Brireria.Base.TrackingPoint.Helper
{
    public static class OperationTypeConverter
    {
        /// <summary>
        /// The terminal type as written into an event, e.g. "pc" or "device".
        /// </summary>
        public static string ToTerminalTypeString(TerminalType terminalType)
        {
            return terminalType.ToString().ToLowerInvariant();
        }
    }
}
