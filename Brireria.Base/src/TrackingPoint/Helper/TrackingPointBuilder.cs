/*
 * Turns the arguments of each schedule or program event into a SuperProgramProperties. Every
 * overload forwards to one Build method, which replaces any null string with an empty one. The
 * overloads differ only in which of their arguments become ModelId, ImportWay and Value.
 */
using Brireria.Base.TrackingPoint.Models.Properties;

namespace Brireria.Base.TrackingPoint.Helper
{
    /// <summary>
    /// Builds the properties of schedule/program tracking events.
    /// </summary>
    public static class TrackingPointBuilder
    {
        /// <summary>
        /// deviceSn lands in DeviceSn and taskName in ProgramName; ModelId and ImportWay stay
        /// empty.
        /// </summary>
        public static SuperProgramProperties BuildPublishScheduleProperties(string terminalType, string deviceSn, string taskName, bool isSuccess, string failureReason, string value)
            => Build(terminalType, deviceSn, taskName, isSuccess, failureReason, value);

        /// <summary>
        /// deviceSnList is the comma-separated serials of the batch.
        /// </summary>
        public static SuperProgramProperties BuildBatchPublishScheduleProperties(string terminalType, string deviceSnList, string taskName, bool finalResult, string failureReason, string value)
            => Build(terminalType, deviceSnList, taskName, finalResult, failureReason, value);

        /// <summary>
        /// Value is passed as empty. modelId and importWay are given to Build in the opposite order
        /// from this method's parameters.
        /// </summary>
        public static SuperProgramProperties BuildImportSuperProgramProperties(string terminalType, string sn, string scheduleName, bool success, string reason, string importWay, string modelId)
            => Build(terminalType, sn, scheduleName, success, reason, "", modelId, importWay);

        public static SuperProgramProperties BuildDeleteScheduleProperties(string terminalType, string sn, string name, bool success, string reason, string value)
            => Build(terminalType, sn, name, success, reason, value);

        public static SuperProgramProperties BuildNewScheduleProperties(string terminalType, string sn, string name, bool success, string reason, string value)
            => Build(terminalType, sn, name, success, reason, value);

        /// <summary>
        /// Build takes value before modelId, so the two are swapped here relative to this method's
        /// parameters.
        /// </summary>
        public static SuperProgramProperties BuildSuperProgramProperties(string terminalType, string sn, string programName, bool success, string reason, string modelId, string value)
            => Build(terminalType, sn, programName, success, reason, value, modelId);

        /// <summary>
        /// Fields a caller does not pass default to empty strings; e.g.
        /// BuildDeleteScheduleProperties leaves ModelId and ImportWay as "".
        /// </summary>
        private static SuperProgramProperties Build(string terminalType, string sn, string name, bool success, string reason, string value, string modelId = "", string importWay = "")
        {
            return new SuperProgramProperties
            {
                TerminalType = terminalType ?? "",
                DeviceSn = sn ?? "",
                ProgramName = name ?? "",
                IsSuccess = success,
                FailureReason = reason ?? "",
                ModelId = modelId ?? "",
                ImportWay = importWay ?? "",
                Value = value ?? ""
            };
        }
    }
}
