using Brireria.Base.TrackingPoint.Models.Properties;

namespace Brireria.Base.TrackingPoint.Helper
{
    /// <summary>
    /// Builds the properties of AI creation tracking events.
    /// </summary>
    public static class AiCreationTrackingHelper
    {
        public static AiCreationProperties CreateProperties(string? programName, string value, bool fromWebPage = false)
        {
            return new AiCreationProperties { ProgramName = programName ?? "", Value = value ?? "", FromWebPage = fromWebPage };
        }

        /// <summary>
        /// As CreateProperties, but null instead of an exception; fromWebPage marks events the page reported.
        /// </summary>
        public static AiCreationProperties? TryCreateProperties(string? programName, string? value = null, bool fromWebPage = false)
        {
            try
            {
                return CreateProperties(programName, value ?? "", fromWebPage);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
