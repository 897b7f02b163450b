using BLL.Program;
using Brireria.Base.Log;
using Brireria.Base.Utils.Models;
using Brireria.Bll.Schedule;
using Brireria.Core.Program.Model.Data;
using Brireria.UI.Schedule.Helper;

namespace Brireria.UI.Schedule.ViewModel
{
    /// <summary>
    /// The edit area lists the schedule's relations straight from ScheduleData.RelationList; this
    /// stores a changed relation and refreshes its row.
    /// </summary>
    public static class ScheduleEditAreaViewModel
    {
        /// <summary>
        /// Stores the relation and redraws its row. When its program was replaced, the program is
        /// reloaded and the schedule's new size is reported through ScheduleConst.
        /// </summary>
        public static void UpdateData(Schedule2Playlist relation)
        {
            var programChanged = relation.PlayListModel?.Uuid != relation.PlaylistUuid;
            if (programChanged)
            {
                relation.PlayListModel = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(relation.PlaylistUuid);
            }
            if (!NormalSingleton<Schedule2PlayListService>.Instance.SaveScheduleRelation(relation))
            {
                NLogHelper.LogError(LogModuleType.Schedule, $"SaveScheduleRelation failed Uuid={relation.Uuid}");
            }
            relation.RaisePropertyChanged(string.Empty);
            if (programChanged)
            {
                ReportSize(relation.ScheduleUuid);
            }
        }

        /// <summary>
        /// Hands the schedule, with its recomputed size, to ScheduleConst.ScheduleDataChanged.
        /// </summary>
        internal static void ReportSize(string scheduleUuid)
        {
            var schedule = NormalSingleton<ScheduleListService>.Instance.GetScheduleDataByUuid(scheduleUuid);
            if (schedule != null)
            {
                ScheduleConst.ScheduleDataChanged?.Invoke(schedule);
            }
        }
    }
}
