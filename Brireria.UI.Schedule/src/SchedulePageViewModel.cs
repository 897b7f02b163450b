/*
 * Backs a schedule page by joining a local schedule list with a shared schedule edit control. Load
 * connects the list's edit and rename callbacks to this class. Those callbacks pass the chosen
 * schedule or new name to the edit control's ScheduleEditViewModel. The device picked in the tree
 * is kept in _deviceModel and used when loading playlists and running program checks. PerfTiming
 * log lines mark where Load begins, where LoadPlaylist runs and how Load ends.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.ProgramCheck;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Program.ViewModel;
using Brireria.UI.Program.ViewModel.Data;
using Brireria.UI.Schedule.View;
using Brireria.UI.Schedule.ViewModel.LeftProgramList;
using Brireria.UI.Schedule.ViewModel.RightPlayList;
using System;
using System.Windows.Input;

namespace Brireria.UI.Schedule.ViewModel
{
    public class SchedulePageViewModel : UiDeviceSelectedViewModel
    {
        private ICommand _loadCommand;
        private DeviceModel _deviceModel;
        private LocalScheduleListUCViewModel _scheduleListUCDataContext;
        /// <summary>
        /// Starts as ScheduleEdit.Instance; each method that forwards to the editor first checks
        /// that its DataContext is a ScheduleEditViewModel and does nothing otherwise.
        /// </summary>
        private ScheduleEdit _editControl = ScheduleEdit.Instance;

        public SchedulePageViewModel() : base(false)
        {
            ScheduleListUCDataContext = new LocalScheduleListUCViewModel();

        }
        public Action LoginAction { get; set; }
        /// <summary>
        /// Only passes the action on to the edit view model's LoginAction; this class's own
        /// LoginAction property is left unchanged.
        /// </summary>
        public void SetAction(Action action)
        {
            if (ScheduleEditControl != null && ScheduleEditControl.DataContext is ScheduleEditViewModel programEditDataContext)
            {
                programEditDataContext.LoginAction = action;
            }

        }

        public ICommand LoadCommand
        {
            // Created on first read and reused afterwards; its can-execute check always returns
            // true.
            get { return _loadCommand ??= new DelegateCommand<object>(Load, _ => true); }
        }

        public void Load(object obj)
        {
            // Falls back to "-" when no device has been selected yet, so every timing log line
            // still carries an sn value.
            var sn = DeviceModel?.Sn ?? "-";
            NLogHelper.LogInfo(LogModuleType.UI, $"[PerfTiming] SchedulePageVM Load begin sn={sn}");
            if (ScheduleListUCDataContext == null)
            {
                NLogHelper.LogInfo(LogModuleType.UI, $"[PerfTiming] SchedulePageVM Load end sn={sn} outcome=noListContext");
                return;
            }
            // The list's callbacks are set here rather than in the constructor, so list edit and
            // rename requests reach this page only after Load has run; the early return above
            // leaves them unset.
            ScheduleListUCDataContext.LoadEditPageAction = LoadEditPage;
            ScheduleListUCDataContext.RenameScheduleNameAction = LoadScheduleName;
            var loaded = false;
            if (ScheduleEditControl != null && ScheduleEditControl.DataContext is ScheduleEditViewModel editViewModel)
            {
                NLogHelper.LogInfo(LogModuleType.UI, $"[PerfTiming] SchedulePageVM Load LoadPlaylist begin sn={sn}");
                // _deviceModel is passed as it is and may still be null if no device item has been
                // selected.
                editViewModel.LoadPlaylist(_deviceModel);
                loaded = true;
                NLogHelper.LogInfo(LogModuleType.UI, $"[PerfTiming] SchedulePageVM Load LoadPlaylist end sn={sn}");
            }
            NLogHelper.LogInfo(LogModuleType.UI, $"[PerfTiming] SchedulePageVM Load end sn={sn} invokedLoadPlaylist={loaded}");
        }


        protected DeviceModel? DeviceModel => _deviceModel;

        public LocalScheduleListUCViewModel ScheduleListUCDataContext
        {
            get { return _scheduleListUCDataContext; }
            set { SetProperty(ref _scheduleListUCDataContext, value); }
        }

        public ScheduleEdit ScheduleEditControl
        {
            get
            {
                return _editControl;
            }
            set
            {
                _editControl = value;
                RaisePropertyChanged(nameof(ScheduleEditControl));
            }
        }

        //加载编辑
        private void LoadEditPage(ScheduleData scheduleData)
        {
            if (ScheduleEditControl != null && ScheduleEditControl.DataContext is ScheduleEditViewModel editViewModel)
            {
                // A null schedule or a missing device clears the editor through LoadParams(null)
                // and skips the program check.
                if (scheduleData == null || DeviceModel == null)
                {
                    editViewModel.LoadParams(null);
                    return;
                }
                // When the schedule has the same Uuid as the one already loaded, LoadParams is not
                // called again and only the program check is rerun.
                if(editViewModel.ScheduleModel != null && scheduleData.Uuid == editViewModel.ScheduleModel.Uuid)
                {
                    ProgramCheckManager.GetInstance().ProgramCheck(scheduleData, DeviceModel);
                    return;
                }
                editViewModel.LoadParams(scheduleData);
                ProgramCheckManager.GetInstance().ProgramCheck(scheduleData, DeviceModel);
            }
        }

        private void LoadScheduleName(string uuid,string name)
        {
            if (ScheduleEditControl != null && ScheduleEditControl.DataContext is ScheduleEditViewModel editViewModel)
            {
                editViewModel.LoadScheduleName(uuid,name);
            }
        }

        /// <summary>
        /// Only TreeDeviceItemModel selections update the device; any other tree item keeps the
        /// previous device and playlist.
        /// </summary>
        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            if (model is TreeDeviceItemModel item)
            {
                _deviceModel = item.DeviceModel;
                if (ScheduleEditControl != null && ScheduleEditControl.DataContext is ScheduleEditViewModel editViewModel)
                {
                    editViewModel.LoadPlaylist(_deviceModel);
                }
            }
        }
    }
}
