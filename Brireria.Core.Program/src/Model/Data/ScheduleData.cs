using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Program.Model.Data
{
    /// <summary>
    /// A schedule: a named, sized set of playlists (its relations), each played in its own time range.
    /// </summary>
    public class ScheduleData : ViewModelBase
    {
        private string _name = "";

        public ScheduleData()
        {
            // Any change to the relations is reported, and an added relation gets its actions bound.
            RelationList.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (Schedule2Playlist relation in e.NewItems!)
                    {
                        BindSchedule2PlaylistActions?.Invoke(relation);
                    }
                }
                RelationChangeAction?.Invoke(this);
            };
        }

        public string Uuid { get; set; } = "";

        public string Name
        {
            get => _name;
            set { _name = value; RaisePropertyChanged(); }
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public DateTime DesktopCreateTime { get; set; }

        public DateTime DesktopUpdateTime { get; set; }

        /// <summary>
        /// Bytes of the media files the schedule's playlists use.
        /// </summary>
        public long FileSize { get; set; }

        public ObservableCollection<Schedule2Playlist> RelationList { get; } = new();

        public Action<ScheduleData>? RelationChangeAction { get; set; }

        public Action<Schedule2Playlist>? BindSchedule2PlaylistActions { get; set; }
    }
}
