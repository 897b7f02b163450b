using System;
using Brireria.Core.Program.Model.Data;

namespace Brireria.UI.Schedule.Helper
{
    public static class ScheduleConst
    {
        /// <summary>
        /// Called on the UI thread with a schedule whose FileSize was recomputed.
        /// </summary>
        public static Action<ScheduleData>? ScheduleDataChanged { get; set; }
    }
}
