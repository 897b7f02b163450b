using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;
using Brireria.Base.Utils.Helper;

namespace Brireria.Base.TrackingPoint
{
    /// <summary>
    /// Builds tracking events and writes them to the log (there is no analytics server).
    /// Never throws to its callers.
    /// </summary>
    public class TrackingPointManager
    {
        public static TrackingPointManager Instance { get; } = new TrackingPointManager();

        /// <summary>
        /// Tracks a schedule/program operation; false when the event could not be built.
        /// </summary>
        public bool TryTrackSuperProgram(SuperProgramOperationType operationType, Func<SuperProgramProperties> propertiesFactory)
        {
            return Track("super_program", operationType.ToString(), propertiesFactory);
        }

        /// <summary>
        /// Tracks an AI creation operation off the calling thread; the factory runs there.
        /// </summary>
        public Task<bool> TrackAiCreationAsync(string operationType, Func<AiCreationProperties?> propertiesFactory)
        {
            return Task.Run(() => Track("ai_creation", operationType, propertiesFactory));
        }

        private static bool Track(string eventName, string operationType, Func<object?> propertiesFactory)
        {
            try
            {
                var properties = propertiesFactory();
                if (properties == null)
                {
                    NLogHelper.LogWarn($"[Tracking] event={eventName} operation={operationType} dropped: no properties");
                    return false;
                }

                NLogHelper.LogInfo($"[Tracking] event={eventName} operation={operationType} time={DateTime.Now:O} properties={iJsonConvert.SerializeObject(properties)}");
                return true;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"[Tracking] event={eventName} operation={operationType} failed", ex);
                return false;
            }
        }
    }
}
