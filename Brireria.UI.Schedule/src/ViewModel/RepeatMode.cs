using System;
using System.Linq;
using Brireria.Base.Uitls.Models;
using Brireria.Core.Program.Model.Data;

namespace Brireria.UI.Schedule.ViewModel
{
    /// <summary>
    /// The editable play range of a relation: dates, daily times ("HH:mm:ss") and weekdays
    /// (this[0] Sunday … this[6] Saturday; none ticked plays every day). Every edit raises
    /// CallbackAction; Init does not.
    /// </summary>
    public class RepeatMode : ViewModelBase
    {
        private DateTime _startDate = DateTime.Today;
        private DateTime _endDate = DateTime.Today;
        private string _startTime = "00:00:00";
        private string _endTime = "23:59:59";
        private readonly bool[] _days = new bool[7];

        public Action<RepeatMode>? CallbackAction { get; set; }

        public DateTime StartDate
        {
            get => _startDate;
            set { _startDate = value; Changed(nameof(StartDate)); }
        }

        public DateTime EndDate
        {
            get => _endDate;
            set { _endDate = value; Changed(nameof(EndDate)); }
        }

        public string StartTime
        {
            get => _startTime;
            set { _startTime = value; Changed(nameof(StartTime)); }
        }

        public string EndTime
        {
            get => _endTime;
            set { _endTime = value; Changed(nameof(EndTime)); }
        }

        public bool this[int day]
        {
            get => _days[day];
            set { _days[day] = value; Changed("Item[]"); }
        }

        public void Init(Schedule2Playlist relation)
        {
            _startDate = relation.StartDate;
            _endDate = relation.EndDate;
            _startTime = relation.StartTime;
            _endTime = relation.EndTime;
            foreach (var day in relation.RepeatDays.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                if (int.TryParse(day, out var d) && d is >= 0 and < 7)
                {
                    _days[d] = true;
                }
            }
        }

        /// <summary>
        /// Writes the edits to the relation and stores it; a time that does not parse, or an end
        /// date before the start, leaves that part of the relation as it was.
        /// </summary>
        public void ConvertTo(Schedule2Playlist relation)
        {
            if (StartDate.Date <= EndDate.Date)
            {
                relation.StartDate = StartDate.Date;
                relation.EndDate = EndDate.Date;
            }
            if (TimeSpan.TryParse(StartTime, out var start) && TimeSpan.TryParse(EndTime, out var end) && start <= end && end.TotalDays < 1)
            {
                relation.StartTime = start.ToString(@"hh\:mm\:ss");
                relation.EndTime = end.ToString(@"hh\:mm\:ss");
            }
            relation.RepeatDays = string.Join(",", Enumerable.Range(0, 7).Where(d => _days[d]));
            ScheduleEditAreaViewModel.UpdateData(relation);
        }

        private void Changed(string name)
        {
            RaisePropertyChanged(name);
            CallbackAction?.Invoke(this);
        }
    }
}
