using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Base.MessageCenter;
using BLL.Program;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll.Schedule;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.ProgramCheck;
using Brireria.Core.Program.ProgramCheck.Models;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Program.ViewModel;
using Brireria.UI.Program.ViewModel.Data;
using Brireria.UI.Schedule.View;
using Brireria.UI.Schedule.ViewModel.RightPlayList;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Brireria.UI.Schedule.ViewModel
{
    /// <summary>
    /// The schedule editor: the relations and their properties (PropertyViewModel, built once),
    /// the programs to add on the right, and the check errors of the schedule with their fixes.
    /// </summary>
    public class ScheduleEditViewModel : ViewModelBase
    {
        private List<ProgramCheckErrorItem> _checkErrors = new();
        private DeviceModel? _device;

        public ScheduleEditViewModel()
        {
            // The edit area follows each relation's IsSelected, so a new selection needs nothing more here.
            PropertyViewModel = new ScheduleEditPropertyViewModel(ReplaceProgram, _ => { });
            PlayListViewModel = new SchedulePlayListViewModel(AddProgram);
            MessageCenter.Instance.Subscribe("ScheduleCheckMessage", OnScheduleCheckMessage);
            CheckDeleteCommand = new DelegateCommand<object>(p =>
            {
                if (p is ProgramCheckErrorItem item)
                {
                    ProgramCheckManager.GetInstance().ScheduleCheckAction?.Invoke(item.Error);
                }
            });
        }

        public Action? LoginAction { get; set; }

        public ScheduleEditPropertyViewModel PropertyViewModel { get; }

        public SchedulePlayListViewModel PlayListViewModel { get; }

        public ScheduleData? ScheduleModel => PropertyViewModel.ScheduleModel;

        /// <summary>
        /// The current schedule's errors from the last check.
        /// </summary>
        public List<ProgramCheckErrorItem> CheckErrors
        {
            get => _checkErrors;
            private set { _checkErrors = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Runs the fix the check manager holds for the error (parameter: ProgramCheckErrorItem).
        /// </summary>
        public ICommand CheckDeleteCommand { get; }

        /// <summary>
        /// Lists the stored programs and keeps the device to check against; null (no device yet) is allowed.
        /// </summary>
        public void LoadPlaylist(DeviceModel? device)
        {
            _device = device;
            PlayListViewModel.Load();
        }

        /// <summary>
        /// Shows the schedule, or clears the editor for null. Each change of its relations
        /// reports the schedule's new size to the list.
        /// </summary>
        public void LoadParams(ScheduleData? data)
        {
            CheckErrors = new List<ProgramCheckErrorItem>();
            PropertyViewModel.LoadParams(data);
            if (data != null)
            {
                data.RelationList.CollectionChanged += (s, e) => ScheduleEditAreaViewModel.ReportSize(data.Uuid);
            }
            RaisePropertyChanged(nameof(ScheduleModel));
        }

        public void LoadScheduleName(string uuid, string name)
        {
            if (ScheduleModel != null && ScheduleModel.Uuid == uuid)
            {
                ScheduleModel.Name = name;
            }
        }

        /// <summary>
        /// Stores a relation of the program to the schedule, then adds it to the schedule's list,
        /// which binds and selects it and runs the check.
        /// </summary>
        private void AddProgram(PlayListData program)
        {
            var schedule = ScheduleModel;
            if (schedule == null)
            {
                return;
            }
            var relation = new Schedule2Playlist { ScheduleUuid = schedule.Uuid, PlaylistUuid = program.Uuid, ConstraintName = program.Name, PlayListModel = program };
            if (NormalSingleton<Schedule2PlayListService>.Instance.SaveScheduleRelation(relation))
            {
                schedule.RelationList.Add(relation);
            }
            else
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_AddFail"), ResultType.Warning);
            }
        }

        /// <summary>
        /// Opens the program picker without the current program; calls back with the chosen one, or
        /// null. A replaced program is checked again.
        /// </summary>
        private void ReplaceProgram(string currentPlaylistUuid, Action<PlayListData> callback)
        {
            var programs = (NormalSingleton<PlayListService>.Instance.GetPlayListDatas() ?? new List<PlayListData>()).Where(p => p.Uuid != currentPlaylistUuid);
            var viewModel = new ProgramSelectViewModel(programs);
            var window = new ProgramSelectWindow { DataContext = viewModel, Owner = Application.Current?.MainWindow };
            var chosen = window.ShowDialog() == true ? viewModel.SelectedItem?.Data : null;
            callback(chosen!);
            if (chosen != null)
            {
                ProgramCheckManager.GetInstance().ProgramCheck(ScheduleModel, _device);
            }
        }

        private void OnScheduleCheckMessage(object? sender, MessageEventArgs e)
        {
            if (e.Data is ObservableCollection<ScheduleErrorData> errors && ScheduleModel != null)
            {
                CheckErrors = errors.Where(x => x.ScheduleUuid == ScheduleModel.Uuid)
                    .SelectMany(x => x.PageErrors.SelectMany(p => p.Errors)
                        .Select(c => new ProgramCheckErrorItem(string.IsNullOrEmpty(x.PlayListName) ? x.PlayListUuid : x.PlayListName, c)))
                    .ToList();
            }
        }
    }
}
