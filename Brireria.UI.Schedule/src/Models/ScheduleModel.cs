using System;
using System.Windows;
using System.Windows.Input;
using Brireria.Base.Uitls.Models;
using Brireria.UI.Common.Component.Controls;

namespace Brireria.UI.Schedule.Models
{
    /// <summary>
    /// A row of the schedule list.
    /// </summary>
    public class ScheduleModel : ViewModelBase
    {
        private string _name;
        private bool _isSelected;
        private bool _isEdit;
        private Visibility _visibility = Visibility.Visible;
        private long _size;

        public ScheduleModel(string uuid, string name, int width, int height, DateTime createTime, DateTime updateTime)
        {
            Uuid = uuid;
            _name = name;
            Width = width;
            Height = height;
            DesktopCreateTime = createTime;
            DesktopUpdateTime = updateTime;
        }

        public string Uuid { get; }

        public string Name
        {
            get => _name;
            set { _name = value; RaisePropertyChanged(); }
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// The schedule's size differs from the selected device's.
        /// </summary>
        public bool IsOther { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// True shows the name in a text box; ending the edit hands the name to RenameSaveAction.
        /// </summary>
        public bool IsEdit
        {
            get => _isEdit;
            set
            {
                var ended = _isEdit && !value;
                _isEdit = value;
                RaisePropertyChanged();
                if (ended)
                {
                    RenameSaveAction?.Invoke(Uuid, Name);
                }
            }
        }

        public Visibility Visibility
        {
            get => _visibility;
            set { _visibility = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Bytes of the schedule's media.
        /// </summary>
        public long Size
        {
            get => _size;
            set { _size = value; RaisePropertyChanged(); }
        }

        public int TotalDuration { get; set; }

        public DateTime DesktopCreateTime { get; set; }

        public DateTime DesktopUpdateTime { get; set; }

        /// <summary>
        /// (uuid, code, name): 0 copy, 1 delete, 2 rename, 4 export, 5 USB play.
        /// </summary>
        public Action<string, int, string>? RightButtonAction { get; set; }

        public Action<string, string>? RenameSaveAction { get; set; }

        /// <summary>
        /// The context menu's command; its parameter is the code.
        /// </summary>
        public ICommand RightButtonCommand => new RelayCommand(code => RightButtonAction?.Invoke(Uuid, Convert.ToInt32(code), Name));
    }
}
