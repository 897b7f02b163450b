using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Program.Model.Data
{
    /// <summary>
    /// One playlist placed in a schedule: played from StartDate to EndDate, between StartTime and
    /// EndTime of each day (or of the listed weekdays).
    /// </summary>
    public class Schedule2Playlist : ViewModelBase
    {
        private string _constraintName = "";
        private bool _isDeleted;
        private bool _isCheckError;
        private string? _checkErrorTip;
        private bool _isSelected;

        public string Uuid { get; set; } = Guid.NewGuid().ToString();

        public string ScheduleUuid { get; set; } = "";

        public string PlaylistUuid { get; set; } = "";

        public DateTime StartDate { get; set; } = DateTime.Today;

        public DateTime EndDate { get; set; } = DateTime.Today;

        /// <summary>
        /// Time of day, "HH:mm:ss".
        /// </summary>
        public string StartTime { get; set; } = "00:00:00";

        public string EndTime { get; set; } = "23:59:59";

        /// <summary>
        /// Weekdays played (0 = Sunday), comma separated; empty plays every day.
        /// </summary>
        public string RepeatDays { get; set; } = "";

        /// <summary>
        /// The playlist's name as shown on the relation.
        /// </summary>
        public string ConstraintName
        {
            get => _constraintName;
            set { _constraintName = value; RaisePropertyChanged(); }
        }

        public PlayListData? PlayListModel { get; set; }

        public bool IsDeleted
        {
            get => _isDeleted;
            set { _isDeleted = value; RaisePropertyChanged(); }
        }

        public bool IsCheckError
        {
            get => _isCheckError;
            set { _isCheckError = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Resource key of the check's tip, or null.
        /// </summary>
        public string? CheckErrorTip
        {
            get => _checkErrorTip;
            set { _checkErrorTip = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Set by the user raises SelectChangedAction; SetSelected does not.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetSelected(value);
                SelectChangedAction?.Invoke(this);
            }
        }

        public Action<Schedule2Playlist>? AreaChangeAction { get; set; }

        public Action<Schedule2Playlist>? SelectChangedAction { get; set; }

        public Action<Schedule2Playlist>? DeleteAction { get; set; }

        public void SetSelected(bool isSelected)
        {
            _isSelected = isSelected;
            RaisePropertyChanged(nameof(IsSelected));
        }
    }
}
