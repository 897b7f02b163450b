using Brireria.Core.Program.Model.Data;

namespace Brireria.UI.Schedule.PlayList.Models
{
    /// <summary>
    /// A program (playlist) row of the schedule page's program lists.
    /// </summary>
    public class PlayListItemModel
    {
        public PlayListItemModel(PlayListData data)
        {
            Data = data;
        }

        public PlayListData Data { get; }

        public string Text => $"{Data.Name}  {Data.Width}*{Data.Height}";
    }
}
