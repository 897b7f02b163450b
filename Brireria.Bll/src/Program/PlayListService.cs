using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.DbAccess.DataAccess;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Entity;

namespace BLL.Program
{
    /// <summary>
    /// The stored programs (playlists) with their page trees.
    /// </summary>
    public class PlayListService
    {
        private readonly PlaylistDataAccess _dataAccess = new();

        public List<PlayListData>? GetPlayListDatas()
        {
            return _dataAccess.QueryAll().Select(ToPlayListData).ToList();
        }

        public PlayListData? GetPlayListDataByUuid(string uuid)
        {
            var entity = _dataAccess.QueryByUuid(uuid);
            return entity == null ? null : ToPlayListData(entity);
        }

        /// <summary>
        /// Saves the name and page tree; the total duration is marked for the backfill to recompute.
        /// </summary>
        public bool UpdatePlayList(PlayListData playListData)
        {
            var entity = _dataAccess.QueryByUuid(playListData.Uuid);
            if (entity == null)
            {
                return false;
            }

            entity.Name = playListData.Name;
            entity.PlaylistJson = iJsonConvert.SerializeObject(playListData);
            entity.TotalDuration = -1;
            entity.UpdateTime = DateTime.Now;
            return _dataAccess.Update(entity);
        }

        /// <summary>
        /// The page tree from the row's JSON, with the row's own columns over it.
        /// </summary>
        public static PlayListData ToPlayListData(PlaylistEntity e)
        {
            var data = iJsonConvert.DeserializeObject<PlayListData>(e.PlaylistJson) ?? new PlayListData();
            data.Uuid = e.Uuid;
            data.Name = e.Name ?? "";
            data.Width = e.Width;
            data.Height = e.Height;
            data.ProgramType = e.ProgramType;
            data.TotalDurationFromDb = e.TotalDuration;
            data.JTProgramIdFromDb = e.JTProgramId;
            data.DesktopUpdatetime = e.UpdateTime;
            data.DesktopCreatetime = e.CreatedTime;
            return data;
        }
    }
}
