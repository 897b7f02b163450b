/*
 * Backs the property panel of a schedule editor: it holds the schedule being edited, tracks which
 * schedule-to-playlist relation is selected, and builds a RepeatMode for that relation whose
 * callback writes date and repeat edits back into it. LoadParams installs the schedule, wires each
 * relation's callbacks and selects the first one. Setting the selection rebuilds RepeatModeInfo,
 * notifies the owner through the constructor callback and moves the relations' selected flag.
 * Program checks run through ProgramCheckManager against the device picked in the inherited tree;
 * results arrive as a "ScheduleCheckMessage" and are painted onto matching relations as error
 * flags and tips. OnScheduleCheckDeleteAction acts on a single check error by removing the missing
 * program relation, media widget, page or widget container, saving the playlist and rerunning the
 * check.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Base.MessageCenter;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll.Model.Device;
using Brireria.Bll.Schedule;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.ProgramCheck;
using Brireria.Core.Program.ProgramCheck.Models;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BLL.Program;

namespace Brireria.UI.Schedule.ViewModel
{
    /// <summary>
    /// The device picked in the inherited tree (SelectedTreeItemModel, OnTreeItemSelectChanged) is
    /// the one every program check in this class runs against.
    /// </summary>
    public class ScheduleEditPropertyViewModel : UiDeviceSelectedViewModel
    {
        private bool _isShowScheduleRelationNone;
        /// <summary>
        /// Assigned only in OnTreeItemSelectChanged, so it stays null until a device item has been
        /// selected in the tree.
        /// </summary>
        private DeviceModel _deviceModel;

        private ScheduleData _scheduleModel;
        /// <summary>
        /// Supplied by the owner and invoked on every assignment of SelectedSchedule2Playlist, with
        /// null when the selection is cleared.
        /// </summary>
        private readonly Action<Schedule2Playlist> _selectedSchedule2PlaylistChangeAction;
        private Schedule2Playlist _selectedSchedule2Playlist;
        /// <summary>
        /// Starts as a blank RepeatMode so bindings have an object before any relation is selected;
        /// each new selection replaces it with one built from that relation.
        /// </summary>
        private RepeatMode _repeatModeInfo = new RepeatMode();
        private bool _isPriorityPlayChecked;
        /// <summary>
        /// Created on first read of DeleteProgramCommand and cached, so bindings keep receiving the
        /// same instance.
        /// </summary>
        private ICommand _deleteProgramCommand;

        private ICommand _goToTodayCommand;
        private ICommand _endTimeGoToTodayCommand;
        /// <summary>
        /// Takes the current playlist uuid of a relation and a callback; ReplaceProgramResult is
        /// passed as that callback.
        /// </summary>
        private readonly Action<string, Action<PlayListData>> _replaceProgramAction;

        public ScheduleEditPropertyViewModel( Action<string, Action<PlayListData> > replaceProgramAction , Action<Schedule2Playlist> selectedSchedule2PlaylistChangeAction ) : base(false)
        {
            MessageCenter.Instance.Subscribe("ScheduleCheckMessage", OnScheduleCheckMessageAction);

            // Registers OnScheduleCheckDeleteAction with the shared check manager, which hands it
            // one ErrorContent at a time.
            ProgramCheckManager.GetInstance().SetScheduleCheckAction(OnScheduleCheckDeleteAction);

            _replaceProgramAction = replaceProgramAction;
            _selectedSchedule2PlaylistChangeAction = selectedSchedule2PlaylistChangeAction;
        }

        ~ScheduleEditPropertyViewModel()
        {
            // Runs only when the finalizer runs, so the subscription stays active for as long as
            // the instance is alive.
            MessageCenter.Instance.Unsubscribe("ScheduleCheckMessage", OnScheduleCheckMessageAction);
        }

        /// <summary>
        /// Every relation's flags are reset before the new errors are applied, so an error fixed
        /// since the last check no longer shows.
        /// </summary>
        private void OnScheduleCheckMessageAction(object sender, MessageEventArgs message)
        {
            // A payload of any other type, or null, leaves the relations untouched.
            ObservableCollection<ScheduleErrorData>? masterList = message.Data as ObservableCollection<ScheduleErrorData>;
            if (masterList == null)
            {
                return;
            }

            if (ScheduleModel == null)
            {
                return;
            }

            foreach (Schedule2Playlist relation in ScheduleModel.RelationList)
            {
                relation.IsDeleted = false;
                relation.IsCheckError = false;
                relation.CheckErrorTip = null;
            }
            foreach (ScheduleErrorData error in masterList)
            {
                foreach (PageErrorData pageErr in error.PageErrors)
                {
                    // Only these four error types flag a relation; any other error in the same
                    // page error is skipped here.
                    foreach (ErrorContent errorInfo in pageErr.Errors.Where(x => x.PublishErrorType == PublishErrorType.ProgramDeleted || x.PublishErrorType == PublishErrorType.PageEmpty || x.PublishErrorType== PublishErrorType.WidgetContainerEmpty || x.PublishErrorType == PublishErrorType.PageMediaDeleted))
                    {
                        // Several relations can reference the same playlist, and each of them is
                        // flagged.
                        foreach (Schedule2Playlist relation in ScheduleModel.RelationList.Where(x => x.PlaylistUuid == errorInfo.PageErrorData.PlayListUuid))
                        {
                            relation.IsCheckError = true;

                            // The filter above admits only the four types handled below, so one
                            // branch always replaces this empty value.
                            string tip = string.Empty;

                            if (errorInfo.PublishErrorType == PublishErrorType.ProgramDeleted)
                            {
                                relation.IsDeleted = true;

                                tip = "PublishCheck_ScheduleCheck_HoverTip_ProgramNotExist";
                            }
                            else if (errorInfo.PublishErrorType == PublishErrorType.PageEmpty)
                            {
                                tip = "PublishCheck_ScheduleCheck_HoverTip_PageEmpty";
                            }
                            else if (errorInfo.PublishErrorType == PublishErrorType.WidgetContainerEmpty)
                            {
                                tip = "PublishCheck_ScheduleCheck_HoverTip_WidgetEmpty";
                            }
                            else if (errorInfo.PublishErrorType == PublishErrorType.PageMediaDeleted)
                            {
                                tip = "PublishCheck_ScheduleCheck_HoverTip_MediaNotExist";
                            }

                            // The first tip set for a relation wins. For example, a playlist
                            // reported with PageEmpty and then ProgramDeleted keeps the PageEmpty
                            // tip, while IsDeleted still becomes true.
                            if (relation.CheckErrorTip == null)
                            {
                                relation.CheckErrorTip = tip;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Set by the SelectedSchedule2Playlist setter: true when the selection is null and false
        /// otherwise.
        /// </summary>
        public bool IsShowScheduleRelationNone
        {
            get => _isShowScheduleRelationNone;
            set => SetProperty(ref _isShowScheduleRelationNone, value);
        }

        protected DeviceModel DeviceModel => _deviceModel;

        public ScheduleData ScheduleModel
        {
            get => _scheduleModel;
            set 
            {
                SetProperty(ref _scheduleModel, value);
                if (_scheduleModel != null)
                {
                   
                    // The hooks are wired whether or not a device is chosen yet; the check they
                    // start runs once a device is selected.
                    _scheduleModel.RelationChangeAction = OnRelationChanged;

                    // Relations added to the schedule later get the same callbacks as those wired
                    // in LoadParams, and each one becomes the selection.
                    _scheduleModel.BindSchedule2PlaylistActions = relation =>
                    {
                        BindSchedule2PlaylistActions(relation);
                        SelectedSchedule2Playlist = relation;
                        
                    };
                }
            }
        }


        public void LoadParams(ScheduleData data)
        {
            ScheduleModel = data;
            if (ScheduleModel != null)
            {
                // 获取第一个排期作为默认选中的排期
                SelectedSchedule2Playlist = ScheduleModel.RelationList.FirstOrDefault();

                // Iterates over a copy of RelationList, so the list itself is not enumerated while
                // callbacks are being attached.
                ScheduleModel.RelationList.ToList().ForEach(r =>
                {
                    BindSchedule2PlaylistActions(r);
                    if (r.PlayListModel != null && !string.IsNullOrWhiteSpace(r.PlayListModel.Name))
                    {
                        r.ConstraintName = r.PlayListModel.Name;
                    }
                });
            }
            else
            {
                // Clearing the selection also shows the empty state, so no relation of the last
                // schedule stays open for editing.
                SelectedSchedule2Playlist = null;
            }
        }
        /// <summary>
        /// Attaches the per-relation callbacks and copies a non-blank playlist name into
        /// ConstraintName.
        /// </summary>
        private void BindSchedule2PlaylistActions(Schedule2Playlist sp)
        {
            // The callback built here writes edits into whatever relation is selected when the
            // edit happens, which need not be sp.
            sp.AreaChangeAction = sp =>
            {
                SelectedSchedule2Playlist = sp;
                var repeatMode = new RepeatMode();
                repeatMode.Init(sp);
                RepeatModeInfo = repeatMode;
                repeatMode.CallbackAction = repeatMode =>
                {
                    if (SelectedSchedule2Playlist != null)
                    {
                        repeatMode.ConvertTo(SelectedSchedule2Playlist);
                    }
                };
            };

            // Only a relation becoming selected changes the selection; a deselection event leaves
            // it as it is.
            sp.SelectChangedAction = sp =>
            {
                if (sp.IsSelected)
                {
                    SelectedSchedule2Playlist = sp;
                }
            };

            if (sp.PlayListModel != null && !string.IsNullOrWhiteSpace(sp.PlayListModel.Name))
            {
                sp.ConstraintName = sp.PlayListModel.Name;
            }
        }



        /// <summary>
        /// The order matters: the value is stored first, the expander visibility is refreshed, a
        /// fresh RepeatMode is built, the owner is notified, and only then are the relations'
        /// selected flags updated.
        /// </summary>
        public Schedule2Playlist SelectedSchedule2Playlist
        {
            get => _selectedSchedule2Playlist;
            set
            {
                
                SetProperty(ref _selectedSchedule2Playlist, value);
                // PropertyExpanderVisibility is computed from this property and has no setter, so
                // its change has to be raised here.
                RaisePropertyChanged("PropertyExpanderVisibility");

                if (value != null)
                {
                    IsShowScheduleRelationNone = false;
                    var repeatMode = new RepeatMode();
                    repeatMode.Init(value);
                    // The callback reads SelectedSchedule2Playlist at the time it is called, so an
                    // edit lands on the relation that is selected at that moment.
                    repeatMode.CallbackAction = repeatMode =>
                    {
                        if (SelectedSchedule2Playlist != null)
                        {
                            repeatMode.ConvertTo(SelectedSchedule2Playlist);
                        }
                    };

                    RepeatModeInfo = repeatMode;
                }
                else
                {
                    IsShowScheduleRelationNone = true;
                }

                _selectedSchedule2PlaylistChangeAction.Invoke(_selectedSchedule2Playlist);

                SetSelectedSchedule2Playlist(_selectedSchedule2Playlist);

            }
        }

        /// <summary>
        /// When sp is null it returns before clearing any flags, so clearing the selection leaves
        /// every relation's selected flag as it was.
        /// </summary>
        private void SetSelectedSchedule2Playlist(Schedule2Playlist? sp)
        {
            if(sp == null)
            {
                return;
            }

            if(ScheduleModel == null ||  ScheduleModel.RelationList == null)
            {
                return;
            }

            // The flag is cleared on every relation before it is set on sp, leaving at most one
            // relation of the list marked as selected.
            foreach( Schedule2Playlist info in ScheduleModel.RelationList )
            {
                info.SetSelected(false);
            }
            sp.SetSelected(true);
        }

        public Visibility PropertyExpanderVisibility => SelectedSchedule2Playlist != null ? Visibility.Visible : Visibility.Collapsed;

        public RepeatMode RepeatModeInfo
        {
            get => _repeatModeInfo;
            set => SetProperty(ref _repeatModeInfo, value);
        }

        public bool IsPriorityPlayChecked
        {
            get => _isPriorityPlayChecked;
            set => SetProperty(ref _isPriorityPlayChecked, value);
        }

        /// <summary>
        /// Items that are not devices are ignored, so the previously chosen device stays in use.
        /// </summary>
        protected override void OnTreeItemSelectChanged(TreeItemModel? model)
        {
            if (model is not TreeDeviceItemModel deviceItem) return;

            // The null-forgiving operator only silences the compiler; the null test below still
            // decides whether a check runs.
            _deviceModel = deviceItem.DeviceModel!;

            if (DeviceModel != null)
            {
                ProgramCheckManager.GetInstance().ProgramCheck(_scheduleModel, DeviceModel);
            }
        }


        /// <summary>
        /// 换节目命令
        /// </summary>
        public ICommand ReplaceProgramBtnCommand => new DelegateCommand<object>(OnReplaceProgramBtnCommand);

        /// <summary>
        /// 删除节目
        /// </summary>
        public ICommand DeleteProgramCommand
        {
            get
            {
                _deleteProgramCommand ??= new DelegateCommand<object>(OnDeleteProgramCommand);

                return _deleteProgramCommand;
            }
        }

        public ICommand GoToTodayCommand
        {
            get
            {
                // The can-execute delegate always returns true, so the button is never disabled by
                // the command.
                _goToTodayCommand ??= new DelegateCommand<object>(GoToToday, arg => true);

                return _goToTodayCommand;
            }
        }

        public ICommand EndTimeGoToTodayCommand
        {
            get
            {
                _endTimeGoToTodayCommand ??= new DelegateCommand<object>(EndGoToToday, arg => true);

                return _endTimeGoToTodayCommand;
            }
        }

        /// <summary>
        /// A parameter that is not a Schedule2Playlist is ignored.
        /// </summary>
        private void OnReplaceProgramBtnCommand(object parameter)
        {
            if (parameter is Schedule2Playlist data)
            {
                // The clicked relation becomes the selection that ReplaceProgramResult writes to.
                // The replace dialog gets the current playlist id and reports the chosen playlist
                // back through ReplaceProgramResult.
                SelectedSchedule2Playlist = data;
                _replaceProgramAction.Invoke(data.PlaylistUuid , ReplaceProgramResult );
            }
        }

        /// <summary>
        /// Applies the chosen playlist's uuid and name to the selected relation and hands that
        /// relation to ScheduleEditAreaViewModel.UpdateData.
        /// </summary>
        public void ReplaceProgramResult( PlayListData? playListData )
        {
            if (playListData != null)
            {
                // Null means nothing was chosen. Choosing the relation's own playlist changes
                // nothing.
                if (SelectedSchedule2Playlist != null && playListData.Uuid != SelectedSchedule2Playlist.PlaylistUuid)
                {
                    SelectedSchedule2Playlist.PlaylistUuid = playListData.Uuid;
                    SelectedSchedule2Playlist.ConstraintName = playListData.Name;                    
                    ScheduleEditAreaViewModel.UpdateData(SelectedSchedule2Playlist);
                }
            }            
        }

        /// <summary>
        /// 删除节目
        /// </summary>
        /// <param name="parameter"></param>
        private void OnDeleteProgramCommand(object parameter)
        {
            // The relation is deleted through the service first. It leaves the UI list and runs
            // its DeleteAction only when the service reports success; the first remaining relation
            // then becomes the selection, or null if the list is empty.
            if (parameter is Schedule2Playlist data)
            {
                if (ScheduleModel == null || ScheduleModel.RelationList == null)
                {
                    return;
                }

                if (NormalSingleton<Schedule2PlayListService>.Instance.DeleteScheduleRelation(data.Uuid))
                {
                    //UI同步
                    ScheduleModel?.RelationList.Remove(data);
                    data.DeleteAction?.Invoke(data);

                    SelectedSchedule2Playlist = ScheduleModel?.RelationList.FirstOrDefault();
                }
                else
                {
                    // On failure the list is left unchanged and only the relation uuid is logged.
                    NLogHelper.LogError(LogModuleType.UI, $"DeleteProgram Failed Uuid={data.Uuid}");
                }
            }
        }

        private void GoToToday(object obj)
        {
            if (RepeatModeInfo != null)
            {
                // DateTime.Now includes the current time of day, not only the date.
                RepeatModeInfo.StartDate = DateTime.Now;
            }
        }

        private void EndGoToToday(object obj)
        {
            if (RepeatModeInfo != null)
            {
                RepeatModeInfo.EndDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Looks the playlist up again through PlayListService and then dispatches on the error
        /// type. ContentEmpty, WidgetEmpty and WidgetContainerEmpty all lead to container removal,
        /// and any type not tested here does nothing.
        /// </summary>
        public void OnScheduleCheckDeleteAction( ErrorContent errorContent)
        {
           string scheduleUuid = errorContent.PageErrorData.ScheduleUuid;
           string playListUuid = errorContent.PageErrorData.PlayListUuid;
           Guid sceneUuid = errorContent.PageErrorData.SceneUuid;

           PlayListData? playListData = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(playListUuid);

            // When the playlist is not found, only a ProgramDeleted error leads to a change: the
            // relations that point to it are removed.
            if (playListData == null)
            {
                if (errorContent.PublishErrorType == PublishErrorType.ProgramDeleted)
                {
                    ScheduleCheck_DeleteProgramRelation(scheduleUuid, playListUuid);                  
                }
                return;
            }

            if (errorContent.PublishErrorType == PublishErrorType.PageMediaDeleted)
            {
                ScheduleCheck_DeleteMedia(playListData, sceneUuid, errorContent);
            }else if(errorContent.PublishErrorType == PublishErrorType.PageEmpty)
            {
                ScheduleCheck_DeletePage(playListData, sceneUuid, errorContent);
            }
            else if(errorContent.PublishErrorType==PublishErrorType.ContentEmpty || errorContent.PublishErrorType == PublishErrorType.WidgetEmpty || errorContent.PublishErrorType == PublishErrorType.WidgetContainerEmpty)
            {
                ScheduleCheck_DeleteWidgetContainer(playListData, sceneUuid, errorContent);
            }
        }

        /// <summary>
        /// Deletes the stored relations for this schedule and playlist, then removes every
        /// in-memory relation with that playlist uuid; the ToList snapshot allows removal while
        /// looping.
        /// </summary>
        private void ScheduleCheck_DeleteProgramRelation(string scheduleUuid , string playListUuid)
        {
            NormalSingleton<Schedule2PlayListService>.Instance.DeleteScheduleRelationByPlayListUuid(scheduleUuid, playListUuid);

            if (ScheduleModel != null)
            {
                foreach (Schedule2Playlist relation in ScheduleModel.RelationList.Where(x => x.PlaylistUuid == playListUuid).ToList())
                {
                    relation.DeleteAction?.Invoke(relation);
                    ScheduleModel.RelationList.Remove(relation);
                }
            }

            // The selection is refilled when it is null or pointed at a removed relation.
            if (SelectedSchedule2Playlist == null || SelectedSchedule2Playlist.PlaylistUuid == playListUuid)
            {
                SelectedSchedule2Playlist = ScheduleModel?.RelationList.FirstOrDefault();
            }

            ScheduleRealTimeCheck();
        }

        /// <summary>
        /// Each entry of ErrorDataLists names a widget container and a widget; all of them are
        /// removed from the in-memory playlist before a single save.
        /// </summary>
        private void ScheduleCheck_DeleteMedia(PlayListData playListData , Guid sceneUuid , ErrorContent errorContent)
        {
            if (errorContent.PublishErrorType != PublishErrorType.PageMediaDeleted)
            {
                return;
            }

            foreach (var item in errorContent.ErrorDataLists)
            {
                Guid widgetContainerUuid = item.WidgetContainerUuid;
                Guid widgetUuid = item.WidgetUuid;

                DeleteAllPlaylistWidgetById(playListData, sceneUuid.ToString(), widgetContainerUuid.ToString() , widgetUuid.ToString() );

            }

            // A failed save is only logged, and the check still reruns.
            if (NormalSingleton<PlayListService>.Instance.UpdatePlayList(playListData) == false)
            {
                NLogHelper.LogInfo(LogModuleType.BLL, $"实时更新排期节目数据失败");
            }

            ScheduleRealTimeCheck();
        }

        /// <summary>
        /// Walks scene, then page, then widget container, matching Guid values by their string
        /// form; any lookup that finds nothing ends the call without a change.
        /// </summary>
        private void DeleteAllPlaylistWidgetById(PlayListData playListData, string sceneUuid, string widgetContainerUuid, string widgetUuid)
        {
            if (string.IsNullOrEmpty(sceneUuid) || string.IsNullOrEmpty(widgetContainerUuid) || string.IsNullOrEmpty(widgetUuid))
            {
                return;
            }
            

            SceneData? sceneData = playListData?.SceneItems.FirstOrDefault(x => x.Uuid.ToString() == sceneUuid);

            if(sceneData == null || sceneData.Page == null)
            {
                return;
            }

            WidgetContainerData? widgetContainerData = sceneData.Page.WidgetContainers.FirstOrDefault(x => x.Uuid.ToString() == widgetContainerUuid);

            if(widgetContainerData == null)
            {
                return;
            }


            DeleteWidgetById(widgetUuid, widgetContainerData);

        }

        /// <summary>
        /// Removes the first widget in the container's contents whose uuid string matches; nothing
        /// happens when none matches.
        /// </summary>
        private void DeleteWidgetById(string uuid , WidgetContainerData widgetContainer)
        {
            if (string.IsNullOrEmpty(uuid) || widgetContainer == null)
            {
                return;
            }

            WidgetData? widgetData = widgetContainer.Contents.Widgets.FirstOrDefault(r => r.Uuid.ToString() == uuid);


            

            if (widgetData != null)
            {
                widgetContainer.Contents?.Widgets?.Remove(widgetData);
            }
        }

        /// <summary>
        /// Removes the scene the error points to, saves the playlist and rechecks.
        /// </summary>
        private void ScheduleCheck_DeletePage(PlayListData playListData, Guid sceneUuid, ErrorContent errorContent)
        {
            if (errorContent.PublishErrorType != PublishErrorType.PageEmpty)
            {
                return;
            }
            // A playlist with one scene or fewer is refused with an info message, and it is
            // neither saved nor rechecked.
            if (playListData.SceneItems.Count <= 1)
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("PublishCheck_Tips_PageOnlyOne_CannotDelete", null), ResultType.Info, 3, null);
                return;
            }

            // If no scene matches, nothing is removed, but the playlist is still saved and
            // rechecked.
            SceneData? sceneData = playListData.SceneItems.FirstOrDefault(x => x.Uuid == sceneUuid);

            if(sceneData != null)
            {
                playListData.SceneItems.Remove(sceneData);
            }

            if (NormalSingleton<PlayListService>.Instance.UpdatePlayList(playListData) == false)
            {
                NLogHelper.LogInfo(LogModuleType.BLL, $"实时更新排期节目数据失败");
            }

            ScheduleRealTimeCheck();
        }

        /// <summary>
        /// Removes every widget container named in ErrorDataLists from the one scene given by
        /// sceneUuid, then saves the playlist once and rechecks.
        /// </summary>
        private void ScheduleCheck_DeleteWidgetContainer(PlayListData playListData, Guid sceneUuid, ErrorContent errorContent)
        {
            if (!(errorContent.PublishErrorType == PublishErrorType.ContentEmpty || errorContent.PublishErrorType == PublishErrorType.WidgetEmpty || errorContent.PublishErrorType == PublishErrorType.WidgetContainerEmpty))
            {
                return;
            }

            foreach(Guid guid in errorContent.ErrorDataLists.Select(x => x.WidgetContainerUuid).ToList())
            {
                DeleteAllWidgetContainerById(playListData, sceneUuid.ToString() ,guid.ToString());
            }

            if (NormalSingleton<PlayListService>.Instance.UpdatePlayList(playListData) == false)
            {
                NLogHelper.LogInfo(LogModuleType.BLL, $"实时更新排期节目数据失败");
            }

            ScheduleRealTimeCheck();
        }

        /// <summary>
        /// Finds the scene by its uuid string and returns silently when there is no scene or the
        /// scene has no page.
        /// </summary>
        private void DeleteAllWidgetContainerById( PlayListData? playListData , string sceneUuid ,  string widgetContainerUuid )
        {
            if (string.IsNullOrEmpty(sceneUuid) || string.IsNullOrEmpty(widgetContainerUuid))
            {
                return;
            }

            SceneData? sceneData = playListData?.SceneItems.FirstOrDefault(x => x.Uuid.ToString() == sceneUuid);

            if (sceneData == null || sceneData.Page == null)
            {
                return;
            }

            DeleteWidgetContainerById(widgetContainerUuid, sceneData);
        }

        /// <summary>
        /// Removes the first container on the scene's page whose uuid string matches; nothing
        /// happens when none matches.
        /// </summary>
        private void DeleteWidgetContainerById(string uuid , SceneData sceneData)
        {
            if (string.IsNullOrEmpty(uuid) || sceneData == null)
            {
                return;
            }

            WidgetContainerData? widgetContainerData = sceneData.Page.WidgetContainers.FirstOrDefault(x => x.Uuid.ToString() == uuid);


            if(widgetContainerData == null)
            {
                return;
            }
            sceneData.Page.WidgetContainers.Remove(widgetContainerData);
        }


        /// <summary>
        /// Takes the device from the current tree selection rather than from _deviceModel; when the
        /// tree selection is not a device item, no check runs.
        /// </summary>
        private void ScheduleRealTimeCheck()
        {
            TreeDeviceItemModel? treeDeviceItemModel = SelectedTreeItemModel as TreeDeviceItemModel;
            if (treeDeviceItemModel != null)
            {
                ProgramCheckManager.GetInstance().ProgramCheck(ScheduleModel, treeDeviceItemModel.DeviceModel);
            }
        }

        /// <summary>
        /// Called through the schedule's RelationChangeAction; it checks with the device cached by
        /// OnTreeItemSelectChanged and picks the first relation only if nothing is selected yet.
        /// </summary>
        private void OnRelationChanged(ScheduleData schedule)
        {
            ProgramCheckManager.GetInstance().ProgramCheck(_scheduleModel, DeviceModel);

            if (SelectedSchedule2Playlist == null)
            {
                SelectedSchedule2Playlist = ScheduleModel?.RelationList.FirstOrDefault();
            }
        }
    }
}
