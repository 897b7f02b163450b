/*
 * Shows the schedules stored by ScheduleListService for the device picked in the tree. Each
 * schedule becomes a ScheduleModel row, and a row is marked IsOther when its width or height
 * differs from the device's. One of three tabs (all, matching, other) is shown and then narrowed
 * by a search text. _allScheduleModel is the master list; FilterSchedules rebuilds the two tab
 * lists from it; ScheduleLists is the bound copy, edited in step with them. Row menus reach
 * RightButton for rename, copy, delete, export and USB playback, and choosing a row sends the
 * stored record to LoadEditPageAction.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.WindowsAPICodePack.Dialogs;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll;
using Brireria.Bll.Model.Device;
using Brireria.Bll.ProgramScheduleCommon;
using Brireria.Bll.Schedule;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Program.Model.Data;
using Brireria.UI.Common.Component.Controls;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.Schedule.Helper;
using Brireria.UI.Schedule.Models;
using Brireria.UI.Schedule.PlayList.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Config;

namespace Brireria.UI.Schedule.ViewModel.LeftProgramList;

/// <summary>
/// 排期列表视图模型
/// </summary>
public class LocalScheduleListUCViewModel : UiDeviceSelectedViewModel
{
    /// <summary>
    /// True only while code, not the user, assigns SelectedSchedule in SearchTextChanged and
    /// RefreshInterfaceDisplay, so SelectionChanged records no Edit tracking event for that
    /// assignment. Both places reset it in a finally block.
    /// </summary>
    private bool _suppressScheduleEditTracking;

    /// <summary>
    /// 存储上次排期导出路径的配置 Key
    /// </summary>
    public const string ConfigKey_LastProgramExportPath = "LastProgramExportPath";

    #region 界面数据   

    /// <summary>
    /// 全部节目
    /// </summary>
    private bool _isAll = true;

    /// <summary>
    /// 会议节目
    /// </summary>
    private bool _isCurrent;

    /// <summary>
    /// 私有数据
    /// </summary>
    private bool _isOther;

    /// <summary>
    /// 是否多选状态
    /// </summary>
    private bool _isMultiSelect;

    /// <summary>
    /// 原始数据
    /// </summary>
    protected List<ScheduleModel> _allScheduleModel = new();

    /// <summary>
    /// 会议排期视图数据
    /// </summary>
    protected List<ScheduleModel> _currentScheduleModel = new();

    /// <summary>
    /// 个人排期视图数据
    /// </summary>
    protected List<ScheduleModel> _otherScheduleModel = new();
    
    /// <summary>
    /// 设备型号
    /// </summary>
    private DeviceModel _deviceModel;

    /// <summary>
    /// 排期列表
    /// </summary>
    private ObservableCollection<ScheduleModel> _scheduleLists;

    /// <summary>
    /// 选中的排期
    /// </summary>
    private ScheduleModel _selectedSchedule;

    /// <summary>
    /// IsShowSearchNoneText is set by SearchTextChanged, DeleteSchedules and
    /// RefreshInterfaceDisplay when rows exist but none is shown. IsShowScheduleNone is set only by
    /// RefreshInterfaceDisplay.
    /// </summary>
    private bool _isShowSearchNoneText;
    private bool _isShowScheduleNone;
    private bool _isShowOtherSchedule;
    private bool _isShowCurrentSchedule;
    /// <summary>
    /// Starts true. AddScheduleData turns it off for about one second after each click, whether or
    /// not a schedule is then created.
    /// </summary>
    private bool _addButtonIsEnable = true;
    private string _searchText;
    /// <summary>
    /// Left at its default, which is Visibility.Visible, the enum's zero value, until something
    /// assigns the property.
    /// </summary>
    private Visibility _deviceImportBtnVisibility;
    /// <summary>
    /// Both command fields are filled lazily on first read, so the view always binds the same
    /// command instance.
    /// </summary>
    private ICommand _importLocalScheduleCommand;
    private ICommand _OpenDeviceProgramWindowCommand;
    /// <summary>
    /// Receives right-click types that RightButton does not handle itself, with the row's Uuid and
    /// name. It is invoked only when it is not null.
    /// </summary>
    protected Action<string, int, string> RightButtonAction;
    /// <summary>
    /// Set to LoadScheduleListFromDB in the constructor and invoked by OnTreeItemSelectChanged
    /// after a new device has been stored.
    /// </summary>
    protected Action _onTreeItemSelectChangedAction;

    // 保存重命名前的节目名称
    private string _renamePlayListName;

    // 保存重命名前的节目模型
    private ScheduleModel _renameProgramModel;

    // 保存U盘播放的排期
    private string _uDiskPlayUuid;
    /// <summary>
    /// Read back by UDiskPlayConfirmCommand when the USB window is confirmed. A later right-click
    /// on another row overwrites both values before that window's next confirm.
    /// </summary>
    private string _uDiskPlayName;
    
    /// <summary>
    /// Rebuilds the two tab lists from _allScheduleModel by the IsOther flag. They hold the same
    /// ScheduleModel instances as the master list, so a row's IsSelected or Visibility change is
    /// seen through every list. It must run after every add, copy or delete on _allScheduleModel,
    /// or the tabs keep rows that are gone or miss new ones.
    /// </summary>
    private void FilterSchedules()
    {
        _currentScheduleModel = _allScheduleModel.Where(x => !x.IsOther).ToList();
        _otherScheduleModel = _allScheduleModel.Where(x => x.IsOther).ToList();
    }

    /// <summary>
    /// Returns the list itself, not a copy, for the active tab. When neither IsCurrent nor IsOther
    /// is true, including the case where all three flags are false, the full master list is
    /// returned.
    /// </summary>
    private List<ScheduleModel> GetFilterSchedules()
    {
        if (IsCurrent)
            return _currentScheduleModel;
        if (IsOther)
            return _otherScheduleModel;
        return _allScheduleModel;
    }

    /// <summary>
    ///  全部节目
    /// </summary>
    public bool IsAll
    {
        get => _isAll;
        set
        {
            // SetProperty's result tells whether _isAll really changed. It is kept so that
            // TabSelectionChanged runs only on a real change.
            var result = SetProperty(ref _isAll, value);
            if (value)
            {
                // Turning All on clears the other two flags through their fields and announces
                // each one by hand, so their setters, and a second TabSelectionChanged, never run.
                // Setting IsAll to false turns no other tab on.
                if (_isCurrent)
                {
                    _isCurrent = false;
                    RaisePropertyChanged(nameof(IsCurrent));
                }

                if (_isOther)
                {
                    _isOther = false;
                    RaisePropertyChanged(nameof(IsOther));
                }
            }

            // When IsAll is set to true while it is already true, as LoadScheduleListFromDB does,
            // ScheduleLists is not rebuilt here. That method has then already assigned
            // ScheduleLists itself.
            if (result) TabSelectionChanged();
        }
    }

    /// <summary>
    /// 会议节目
    /// </summary>
    public bool IsCurrent
    {
        get => _isCurrent;
        set
        {
            // Returns early on no change, which stops the three setters from calling each other in
            // a loop. The other flags are written through their fields, so their setters and
            // TabSelectionChanged do not run a second time.
            if (!SetProperty(ref _isCurrent, value)) return;
            // Setting IsCurrent to false does not turn another tab on. With all three flags false,
            // TabSelectionChanged and GetFilterSchedules fall back to the full list.
            if (value)
            {
                // A flag is cleared and announced only if it was set, so at most one of the three
                // flags stays true after a tab is picked.
                if (SetProperty(ref _isAll, false)) RaisePropertyChanged(nameof(IsAll));
                if (SetProperty(ref _isOther, false)) RaisePropertyChanged(nameof(IsOther));
            }

            TabSelectionChanged();
        }
    }

    
    /// <summary>
    /// 个人排期
    /// </summary>
    public bool IsOther
    {
        get => _isOther;
        set
        {
            if (!SetProperty(ref _isOther, value)) return;
            if (value)
            {
                // Mirrors IsCurrent: the other two flags are cleared through their fields and
                // announced only when they change, and the tab rebuild runs once at the end.
                if (SetProperty(ref _isAll, false))
                    RaisePropertyChanged(nameof(IsAll));
                if (SetProperty(ref _isCurrent, false))
                    RaisePropertyChanged(nameof(IsCurrent));
            }

            TabSelectionChanged();
        }
    }

    /// <summary>
    /// Copies the active tab's list into a new ObservableCollection and assigns it, so the binding
    /// sees one replaced collection. Removing rows from ScheduleLists later does not touch the tab
    /// lists. The copy holds the same row instances, so a selection or visibility change on one
    /// shows in both.
    /// </summary>
    private void TabSelectionChanged()
    {
        if (IsCurrent)
        {
            var schedules = new ObservableCollection<ScheduleModel>();
            foreach (var item in _currentScheduleModel)
            {
                schedules.Add(item);
            }

            ScheduleLists = schedules;
        }
        else if (IsOther)
        {
            var schedules = new ObservableCollection<ScheduleModel>();
            foreach (var item in _otherScheduleModel)
            {
                schedules.Add(item);
            }

            ScheduleLists = schedules;
        }
        else
        {
            var schedules = new ObservableCollection<ScheduleModel>();
            foreach (var item in _allScheduleModel)
            {
                schedules.Add(item);
            }

            ScheduleLists = schedules;
        }

        // The new collection shows every row of the tab. Running the current search again hides
        // rows that do not match and picks the selection again.
        SearchTextChanged(SearchText);
    }

    /// <summary>
    /// 是否多选
    /// </summary>
    public bool IsMultiSelect
    {
        // Raises the change notification on every set, even when the value is the same.
        set
        {
            _isMultiSelect = value;
            RaisePropertyChanged("IsMultiSelect");
        }
        get => _isMultiSelect;
    }

    public void CheckIsMultiSelect()
    {
        // Counts selected rows in the shown collection only. Two or more selected rows mean
        // multi-select. A null ScheduleLists gives a null count, and null >= 2 is false, so that
        // case is not multi-select.
        IsMultiSelect = ScheduleLists?.Count(r => r.IsSelected) >= 2;
    }

    /// <summary>
    /// 构造函数
    /// </summary>
    public LocalScheduleListUCViewModel() : base(false)
    {
        // The device-change hook is wired first, so each tree selection of a device reloads the
        // list from the service.
        _onTreeItemSelectChangedAction = LoadScheduleListFromDB;
        // This is an assignment, not an event subscription, so it replaces any handler set before.
        // The handler updates Size only on a row found by Uuid in ScheduleLists, and does nothing
        // when no shown row matches.
        ScheduleConst.ScheduleDataChanged = s =>
        {
            var model = ScheduleLists?.FirstOrDefault(r => r.Uuid == s.Uuid);
            if (model == null)
                return;
            model.Size = s.FileSize;
        };
        // Setting the collection to null and then back makes both assignments real changes. The
        // bound list therefore sees the collection replaced and builds its items again under the
        // new theme.
        CommonAppConfig.AppThemeTypeChanged += (s, e) =>
        {
            var temp = ScheduleLists;
            ScheduleLists = null;
            ScheduleLists = temp;
        };
    }

    #endregion

    #region 公共属性

    /// <summary>
    /// 设备型号
    /// </summary>
    protected DeviceModel DeviceModel
    {
        // Read-only here. OnTreeItemSelectChanged writes the backing field when a device item is
        // chosen, and it stays null until then.
        get => _deviceModel;
    }

    /// <summary>
    /// 排期列表
    /// </summary>
    public ObservableCollection<ScheduleModel> ScheduleLists
    {
        get => _scheduleLists;
        set { SetProperty(ref _scheduleLists, value); }
    }

    /// <summary>
    /// 选中的排期
    /// </summary>
    public ScheduleModel SelectedSchedule
    {
        get => _selectedSchedule;
        set
        {
            // SelectionChanged runs on every assignment, even when the same row is assigned again.
            // SearchTextChanged and RefreshInterfaceDisplay rely on this to reload the edit page.
            SetProperty(ref _selectedSchedule, value);
            SelectionChanged();
        }
    }

    /// <summary>
    /// 选中排期变更
    /// </summary>
    public void SelectionChanged()
    {
        // Null leaves the edit page and the row flags as they are.
        if (SelectedSchedule == null) return;
        // Makes the chosen row the only selected one in both ScheduleLists and _allScheduleModel,
        // which ends any multi-selection.
        SelectedScheduleModel(SelectedSchedule);
        // The edit page gets the record read fresh from ScheduleListService by Uuid, not the row
        // model, so it shows what is stored.
        LoadEditPageAction?.Invoke(NormalSingleton<ScheduleListService>.Instance
            .GetScheduleDataByUuid(SelectedSchedule.Uuid));

        // Only a user's choice is tracked as an Edit. Assignments made under the suppress flag
        // skip this event.
        if (!_suppressScheduleEditTracking)
        {
            TrackScheduleOperation(
                SuperProgramOperationType.Edit,
                SelectedSchedule.Name,
                success: true
            );
        }
    }

    /// <summary>
    /// 是否显示搜索无结果
    /// </summary>
    public bool IsShowSearchNoneText
    {
        get => _isShowSearchNoneText;
        set { SetProperty(ref _isShowSearchNoneText, value); }
    }

    /// <summary>
    /// 是否显示无数据
    /// </summary>
    public bool IsShowScheduleNone
    {
        get => _isShowScheduleNone;
        set { SetProperty(ref _isShowScheduleNone, value); }
    }

    /// <summary>
    /// 是否显示其他数据
    /// </summary>
    public bool IsShowOtherSchedule
    {
        get => _isShowOtherSchedule;
        set { SetProperty(ref _isShowOtherSchedule, value); }
    }

    /// <summary>
    /// 是否显示会议数据
    /// </summary>
    public bool IsShowCurrentSchedule
    {
        // AddScheduleData sets this to true after inserting a new row. No other shown code writes
        // it.
        get => _isShowCurrentSchedule;
        set { SetProperty(ref _isShowCurrentSchedule, value); }
    }

    /// <summary>
    /// 添加按钮是否可用
    /// </summary>
    public bool AddButtonIsEnable
    {
        // Bound to the add button. AddScheduleData clears it and turns it back on about one second
        // later on the UI thread.
        get => _addButtonIsEnable;
        set { SetProperty(ref _addButtonIsEnable, value); }
    }

    /// <summary>
    /// 搜索文本
    /// </summary>
    public string SearchText
    {
        get => _searchText;
        set
        {
            // SearchTextChanged runs on every set, even an unchanged value, so ClearSearch always
            // applies the filter again.
            SetProperty(ref _searchText, value);
            SearchTextChanged(value);
        }
    }

    /// <summary>
    /// 搜索文本改变时触发方法
    /// </summary>
    /// <param name="searchText"></param>
    public void SearchTextChanged(string searchText)
    {
        // A row stays visible when the text is null or empty, when its Name contains the text
        // ignoring case under the current culture, or when the text appears, case-sensitively, in
        // its "Width*Height" string. Example: a 1920 by 1080 row gives "1920*1080", so searching
        // "1080" or "0*10" keeps it. Rows are hidden by Visibility, not removed, and only the
        // active tab's list is scanned.
        foreach (var schedule in GetFilterSchedules())
        {
            if (string.IsNullOrEmpty(searchText) ||
                schedule.Name.Contains(searchText, StringComparison.CurrentCultureIgnoreCase) ||
                $"{schedule.Width}*{schedule.Height}".Contains(searchText))
                schedule.Visibility = Visibility.Visible;
            else
                schedule.Visibility = Visibility.Collapsed;
        }

        // Selection is looked up in _allScheduleModel, so a selected item that is hidden by the
        // search is still re-assigned, and the edit page keeps showing it. That re-assignment is
        // not a user edit, so it records no Edit tracking event.
        var selectedSchedule = _allScheduleModel.FirstOrDefault(x => x.IsSelected);
        if (selectedSchedule != null)
        {
            _suppressScheduleEditTracking = true;
            try
            {
                SelectedSchedule = selectedSchedule;
            }
            finally
            {
                // The flag is cleared even if the edit-page callback throws, so later user
                // selections are still tracked.
                _suppressScheduleEditTracking = false;
            }
        }
        // When a selection exists, false is passed and nothing changes. When none exists, the
        // first shown row is selected, or the empty state is shown if the list has no rows.
        RefreshInterfaceDisplay(SelectedSchedule == null);
        // The no-result text shows only when a search text is set and no row in ScheduleLists is
        // visible. A null ScheduleLists counts as no visible row. This overrides any value
        // RefreshInterfaceDisplay set just before.
        IsShowSearchNoneText = !(ScheduleLists?.Any(x => x.Visibility == Visibility.Visible) ?? false) &&
                               !string.IsNullOrEmpty(searchText);
    }

    /// <summary>
    /// 导入数据按钮Visibility
    /// </summary>
    public Visibility DeviceImportBtnVisibility
    {
        get => _deviceImportBtnVisibility;
        set => SetProperty(ref _deviceImportBtnVisibility, value);
    }

    /// <summary>
    /// 打开本地导入窗口
    /// </summary>
    public ICommand ImportLocalScheduleCommand => _importLocalScheduleCommand ??=
        new DelegateCommand<object>(OnImportLocalSchedule, (arg) => true);

    /// <summary>
    /// 打开本地导入窗口
    /// </summary>
    /// <param name="obj"></param>
    public void OnImportLocalSchedule(object obj)
    {
        // 使用CommonOpenFileDialog选择文件夹
        var dialog = new CommonOpenFileDialog
        {
            AllowNonFileSystemItems = true,
            IsFolderPicker = true,
            Multiselect = false,
            Title = ResourceDictionaryManager.GetResource("Program_EditImport")
        };

        // 设置初始目录为上次记录的位置
        dialog.InitialDirectory = GetLastExportPath();

        // 显示文件夹选择对话框
        if (dialog.ShowDialog() != CommonFileDialogResult.Ok) return;
        // 获取选择的完整路径（包含文件名）
        var selectedPath = dialog.FileName;
        // AllowNonFileSystemItems lets the dialog return folders that are not on disk.
        // Directory.Exists turns those down together with an empty result, and the failure is only
        // logged.
        if (string.IsNullOrEmpty(selectedPath) || !Directory.Exists(selectedPath))
        {
            NLogHelper.LogError("selectedPath unvalid");
            return;
        }

        // 保存用户选择的路径
        SaveLastExportPath(selectedPath);

        // The folder is remembered before the import runs, so it is saved even if the import then
        // fails. Import and export share the same remembered path.
        ExcuteImportScheduleData(selectedPath);
    }

    /// <summary>
    /// Runs the import on a background task behind a progress window that has no cancel button.
    /// Progress calls are marshalled to the window's dispatcher, and the completion callback closes
    /// the window, records tracking and reloads the list. The window is shown modally after the
    /// task is started, so this method returns only after the window has been closed.
    /// </summary>
    private void ExcuteImportScheduleData(string selectedPath)
    {
        var progressWindow = new ProgressWindow();
        progressWindow.WindowTitle = ResourceDictionaryManager.GetResource("Program_EditImport");
        progressWindow.StaticText =
            ResourceDictionaryManager.GetResource("Program_Import_Running");
        progressWindow.IsCancelButtonVisible = false;

        // 定义进度更新回调
        Action<ProgressStatus, int, string> onProgressUpdate =
            (taskStatus, progress, errorMsg) =>
            {
                // Dispatcher.Invoke is synchronous, so the background work waits until each update
                // has run on the UI thread. A Failed status shows a warning but leaves the window
                // open, since closing happens only in the completion callback.
                progressWindow.Dispatcher.Invoke(() =>
                {
                    if (taskStatus is ProgressStatus.Failed)
                    {
                        if (!string.IsNullOrEmpty(errorMsg))
                            ResultBox.Instance.ShowResult(errorMsg, ResultType.Warning);
                        else
                            ResultBox.Instance.ShowResult(
                                ResourceDictionaryManager.GetResource("Program_Import_Failed_Retry"),
                                ResultType.Warning);
                    }
                    else
                    {
                        // The per-stage value is turned into one overall figure. The cast to int
                        // drops any fraction before it is shown.
                        var overallProgress = ImportExportShared.CalculateOverallProgress(taskStatus, progress);

                        progressWindow.ProgressValue = (int)overallProgress;
                    }
                });
            };
        // Name lists are gathered inside the background delegate, which then reads the names of
        // every tab's schedules and PlayListService from off the UI thread. The import uses these
        // lists to avoid name clashes.
        TaskAsyncHelper.RunWithParam(param =>
            {
                // 执行导入操作
                GetScheduleNameList(_allScheduleModel, out var scheduleNames);
                GetProgramNameLists(out var programNames);
                // The delegate's param is handed to ImportSchedule unchanged, together with the
                // folder and both name lists.
                return ScheduleImportBLL.ImportSchedule(selectedPath,
                    scheduleNames,
                    programNames,
                    param);
            }, onProgressUpdate,
            result =>
            {
                // The window is closed before tracking and messages, so the result box is not
                // hidden behind the modal dialog.
                progressWindow.Close();
                var terminalType = OperationTypeConverter.ToTerminalTypeString(TerminalType.Device);
                // An import carries no schedule name, so the tracking event is sent with an empty
                // one. A missing device gives an empty serial number and model id.
                var scheduleName = string.Empty;

                TrackingPointManager.Instance.TryTrackSuperProgram(
                    SuperProgramOperationType.Import,
                    () => TrackingPointBuilder.BuildImportSuperProgramProperties(
                        terminalType,
                        DeviceModel?.Sn ?? "",
                        scheduleName,
                        result,
                        result ? "" : "导入失败",
                        "本地导入",
                        DeviceModel?.ModelId.ToString() ?? "")
                );

                // Only a successful import reloads the list. Loaded resets the tab to All and
                // clears the search. Failure messages come from the progress callback, not from
                // here.
                if (result)
                {
                    Loaded(null);
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Program_Import_SuccessTip"),
                        ResultType.Success);
                }
            },
            dispatcherPriority: DispatcherPriority.Normal);
        progressWindow.ShowDialog();
    }

    /// <summary>
    /// Projects the names of the given rows into a new list. A null input gives an empty list
    /// instead of null.
    /// </summary>
    private void GetScheduleNameList(IEnumerable<ScheduleModel>? scheduleLists,
        out List<string> scheduleNames)
    {
        scheduleNames = scheduleLists
            ?.Select(schedule => schedule.Name)
            .ToList() ?? new List<string>();
    }

    private void GetProgramNameLists(out List<string> programNames)
    {
        // Names of all play lists from PlayListService, passed to the import alongside schedule
        // names.
        var playListDataLists = NormalSingleton<BLL.Program.PlayListService>.Instance.GetPlayListDatas();
        // A null result is logged and replaced by an empty list, so the import still runs, only
        // without program names to compare against.
        if (playListDataLists == null)
        {
            NLogHelper.LogError("playListDataLists empty");
            programNames = new List<string>();
            return;
        }

        programNames = playListDataLists
            .Select(program => program.Name)
            .ToList();
    }

    /// <summary>
    /// 打开设备节目单
    /// </summary>
    public ICommand OpenDeviceProgramWindowCommand => _OpenDeviceProgramWindowCommand ??=
        new DelegateCommand<object>(OnOpenDeviceProgramWindow, (arg) => true);

    /// <summary>
    /// 打开设备节目单
    /// </summary>
    /// <param name="obj"></param>
    public void OnOpenDeviceProgramWindow(object obj)
    {
    }

    /// <summary>
    /// 右键菜单点击事件
    /// </summary>
    /// <param name="uuid"></param>
    /// <param name="type"></param>
    /// <param name="name"></param>
    private void RightButton(string uuid, int type, string name)
    {
        // The type code picks the action: 2 starts an inline rename, 1 deletes, 0 copies, 4
        // exports and 5 starts USB playback. Any other value is passed to RightButtonAction when
        // one is set.
        if (type == 2)
            RenameScheduleData(uuid, name);
        else if (type == 1)
        {
            // Deleting from a row that is part of a multi-selection removes every selected row in
            // ScheduleLists. Otherwise only the clicked row is deleted, even if other rows are
            // selected.
            if (IsMultiSelect && CheckIsMultiSelected(uuid))
                DeleteSchedules();
            else
                DeleteScheduleData(uuid, name);
        }
        else if (type == 0)
        {
            CopyScheduleData(uuid, name);
        }
        else if (type == 4) // 导出
        {
            ExportScheduleData(uuid, name);
        }
        else if (type == 5) // U盘播放
        {
            UDiskPlay(uuid, name);
        }
        else
        {
            RightButtonAction?.Invoke(uuid, type, name);
        }
    }

    /// <summary>
    /// 重置节目名称
    /// </summary>
    private void ResetPlayListName()
    {
        // Puts the name saved before the inline edit back on the row. Nothing happens when no row
        // was saved or the saved name is blank.
        if (_renameProgramModel != null && !string.IsNullOrWhiteSpace(_renamePlayListName))
            _renameProgramModel.Name = _renamePlayListName;
    }

    /// <summary>
    /// 重命名
    /// </summary>
    /// <param name="uuid"></param>
    /// <param name="name"></param>
    public void RenameScheduleData(string uuid, string name)
    {
        // The row is looked up in ScheduleLists only. Setting IsEdit opens the inline editor, and
        // the save later reaches RenameScheduleName through the row's RenameSaveAction.
        var programModel = ScheduleLists?.FirstOrDefault(x => x.Uuid == uuid);
        if (programModel != null)
        {
            programModel.IsEdit = true;

            // 保存状态
            _renamePlayListName = name;
            // The saved name and row let ResetPlayListName undo the inline text when
            // RenameScheduleName turns the new name down.
            _renameProgramModel = programModel;
        }
    }

    /// <summary>
    /// 重命名
    /// </summary>
    /// <param name="uuid"></param>
    /// <param name="newName"></param>
    private void RenameScheduleName(string uuid, string newName)
    {
        // An unknown Uuid or an unchanged name (ordinal equality) returns with no message and no
        // rollback. The checks below then run in order: empty, allowed characters, existing name,
        // symbols only. Each failure restores the old name and shows a warning.
        var schedule = NormalSingleton<ScheduleListService>.Instance.GetScheduleDataByUuid(uuid);
        if (schedule == null || schedule.Name == newName)
            return;

        if (string.IsNullOrEmpty(newName))
        {
            ResetPlayListName();
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_RenameEmpty"),
                ResultType.Warning);
            return;
        }

        // Allows 1 to 64 characters drawn from letters, digits, combining marks, space and
        // ~!@#$^&-_+=. only. For example "Hall 2" passes, while "a/b" fails because '/' is not in
        // the set.
        if (!RegexHelper.IsTryMatch(newName, @"^[\p{L}\p{N}\p{M} ~!@#\$^&\-_+=.]{1,64}$", RegexOptions.None))
        {
            ResetPlayListName();
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_RenameFailed"),
                ResultType.Warning);
            return;
        }

        if (NormalSingleton<ScheduleListService>.Instance.CheckScheduleNameIsExists(newName))
        {
            ResetPlayListName();
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_NameExists"),
                ResultType.Warning);
            return;
        }

        // 纯符号检查
        if (RegexHelper.IsTryMatch(newName, @"^[\p{P}\p{S}]+$", RegexOptions.None))
        {
            ResetPlayListName();
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("PureSymbolsNotAllowed"),
                ResultType.Warning);
            return;
        }

        // The name is set on the stored record fetched above. The row model is not written here;
        // failure paths restore its old name through ResetPlayListName.
        schedule.Name = newName;
        if (NormalSingleton<ScheduleListService>.Instance.UpdateScheduleData(schedule))
        {
            // Lets the owner of this view model, for example the edit page, pick up the new name
            // for the same Uuid.
            RenameScheduleNameAction?.Invoke(uuid, newName);

            TrackScheduleOperation(
                SuperProgramOperationType.Rename,
                newName,
                success: true
            );

            ResultBox.Instance.ShowResult(
                ResourceDictionaryManager.GetResource("Device_RenameSuccess"),
                ResultType.Success);
        }
        else
        {
            TrackScheduleOperation(
                SuperProgramOperationType.Rename,
                newName,
                success: false,
                reason: "重命名排期失败"
            );

            ResetPlayListName();
            ResultBox.Instance.ShowResult(
                ResourceDictionaryManager.GetResource("Device_RenameFailed"),
                ResultType.Warning);
        }
    }

    /// <summary>
    /// 复制排期数据
    /// </summary>
    /// <param name="uuid"></param>
    public void CopyScheduleData(string uuid, string name)
    {
        // Opens the name prompt in copy mode, with a suggested unused name built by
        // CreateCopyScheduleDataName.
        ShowRenameOrCopyWin(false, uuid, name);
    }

    /// <summary>
    /// 导出排期数据
    /// </summary>
    /// <param name="uuid"></param>
    public void ExportScheduleData(string uuid, string name)
    {
        // 使用CommonOpenFileDialog选择文件夹
        var dialog = new CommonOpenFileDialog
        {
            AllowNonFileSystemItems = true,
            IsFolderPicker = true,
            Multiselect = false,
            Title = ResourceDictionaryManager.GetResource("Program_EditExport")
        };

        // 设置初始目录为上次记录的位置
        dialog.InitialDirectory = GetLastExportPath();

        // 显示文件夹选择对话框
        if (dialog.ShowDialog() != CommonFileDialogResult.Ok) return;
        // 获取选择的完整路径（包含文件名）
        var selectedPath = dialog.FileName;
        // Same rule as the import picker: empty or non-disk selections are logged and dropped
        // before the path is remembered.
        if (string.IsNullOrEmpty(selectedPath) || !Directory.Exists(selectedPath))
        {
            NLogHelper.LogError("selectedPath unvalid");
            return;
        }

        // 保存用户选择的路径
        SaveLastExportPath(selectedPath);

        ExcuteExportScheduleData(uuid, selectedPath);
    }

    /// <summary>
    /// A Uuid with no stored record returns without any message or tracking.
    /// </summary>
    private void ExcuteExportScheduleData(string uuid, string selectedPath)
    {
        var scheduleData = NormalSingleton<ScheduleListService>.Instance.GetScheduleDataByUuid(uuid);
        if (scheduleData == null)
        {
            return;
        }

        var progressWindow = new ProgressWindow();
        progressWindow.WindowTitle = ResourceDictionaryManager.GetResource("Program_EditExport");
        progressWindow.StaticText =
            ResourceDictionaryManager.GetResource("Program_Export_Running");
        // Unlike the import, this window shows a cancel button whose token reaches ExportSchedule.
        progressWindow.IsCancelButtonVisible = true;

        // One source is shared by the cancel dialog, ExportSchedule and RunWithParam, so a
        // confirmed cancel reaches the running export.
        var cts = new CancellationTokenSource();
        // The cancel button only opens a warning dialog that names the schedule. The token is
        // cancelled only when that dialog is confirmed, and the progress window stays open until
        // the completion callback closes it.
        progressWindow.CancelCommand = new RelayCommand(_ =>
        {
            var dialog = new DialogWindow(true);
            if (dialog.DataContext is DialogBoxViewModel viewModel)
            {
                viewModel.SetDialogType(DialogType.Warning);
                viewModel.Content = string.Format(ResourceDictionaryManager.GetResource("Schedule_Export_CancelConfirmTip"),
                    scheduleData.Name);

                viewModel.ConfirmCallback = () =>
                {
                    cts.Cancel();
                };

                dialog.ShowDialog();
            }
        });

        // 定义进度更新回调
        Action<ProgressStatus, int, string> onProgressUpdate =
            (taskStatus, progress, errorMsg) =>
            {
                progressWindow.Dispatcher.Invoke(() =>
                {
                    if (taskStatus is ProgressStatus.Failed)
                    {
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            ResultBox.Instance.ShowResult(errorMsg, ResultType.Warning);
                        }
                        else
                        {
                            ResultBox.Instance.ShowResult(
                                ResourceDictionaryManager.GetResource("Program_Export_Failed"),
                                ResultType.Warning);
                        }
                    }
                    else
                    {
                        var overallProgress = ImportExportShared.CalculateOverallProgress(taskStatus, progress);

                        progressWindow.ProgressValue = (int)overallProgress;
                    }
                });
            };
        // The fourth argument is false here, while UDiskExportScheduleData passes true for the
        // same call.
        TaskAsyncHelper.RunWithParam(
            (param) => ScheduleExportBLL.ExportSchedule(scheduleData, DeviceModel, selectedPath, false, param, cts.Token), onProgressUpdate,
            result =>
            {
                // Closes the window and records the Export event with the result. Only success
                // shows a message here; failure text comes from the progress callback.
                progressWindow.Close();

                TrackScheduleOperation(
                    SuperProgramOperationType.Export,
                    scheduleData.Name,
                    success: result,
                    reason: result ? "" : "导出排期失败"
                );

                if (result)
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Program_Export_SuccessTip"),
                        ResultType.Success);
            },
            dispatcherPriority: DispatcherPriority.Normal, cancellationTokenSource: cts);

        progressWindow.ShowDialog();
    }

    /// <summary>
    /// 获取上次导出的路径，如果不存在则返回默认的桌面路径
    /// </summary>
    private string GetLastExportPath()
    {
        // 优先从配置管理器获取上次导出的路径
        var configExportPath = SharePreference.GetInstance("EvtavoSharePreference.json").GetValue(ConfigKey_LastProgramExportPath);
        // Falls back to the Desktop folder when nothing has been saved or the saved folder no
        // longer exists, so the pickers always open on a real folder.
        if (string.IsNullOrEmpty(configExportPath) || !Directory.Exists(configExportPath))
        {
            // 如果不存在或路径无效，使用默认的桌面路径
            configExportPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        }

        return configExportPath;
    }

    /// <summary>
    /// 保存用户选择的导出路径
    /// </summary>
    private void SaveLastExportPath(string path)
    {
        // 保存到配置管理器
        SharePreference.GetInstance("EvtavoSharePreference.json").SetValue(ConfigKey_LastProgramExportPath, path);
    }

    /// <summary>
    /// U盘播放选项 新窗口
    /// </summary>
    private void UDiskPlay(string uuid, string name)
    {
        // 保存右键点击的排期
        _uDiskPlayUuid = uuid;
        // The Uuid and name are kept in fields because the confirm command runs later, from the
        // window, without the row's data.
        _uDiskPlayName = name;
        // The password box starts with the device's password, or empty when no device or no
        // password is known.
        var window = new UDiskPlayWindow
        {
            WindowTitle = ResourceDictionaryManager.GetResource("Program_UDiskPlay"),
            ConfirmCommand = UDiskPlayConfirmCommand,
            PlayPassword = GetPlayPassword()
        };
        // Modal. The export starts from UDiskPlayConfirmCommand while this window is open.
        window.ShowDialog();
    }

    /// <summary>
    /// 获取播放密码
    /// </summary>
    /// <returns></returns>
    private string GetPlayPassword()
    {
        // Returns an empty string when no device is selected or the device has no password.
        if (DeviceModel == null || DeviceModel.Password == null)
            return string.Empty;
        else
        {
            return DeviceModel.Password;
        }
       
    }

    /// <summary>
    /// U盘确认
    /// </summary>
    public ICommand UDiskPlayConfirmCommand
    {
        get
        {
            // A new command object is built on each read. The window passes itself as the
            // parameter, and any other parameter is ignored.
            return new DelegateCommand<object>((res) =>
            {
                // 弹窗回调
                if (res is UDiskPlayWindow window)
                {
                    var playmode = window.PlayMode;
                    var copymode = window.CopyMode;
                    var password = window.PlayPassword;
                    var selectedPath = window.SelectedPath;


                    // 检测密码是否为空
                    if (string.IsNullOrEmpty(password))
                    {
                        ResultBox.Instance.ShowResult(
                            ResourceDictionaryManager.GetResource("UDiskPlay_PleaseInputDevicePwd"),
                            ResultType.Warning);
                        return;
                    }

                    // The dialog is closed before the export opens its own progress window.
                    window.Close();
                    // Exports the schedule that was right-clicked, whichever row is selected.
                    UDiskExportScheduleData(_uDiskPlayUuid, selectedPath, playmode, copymode, password, _uDiskPlayName);
                }
            }, (arg) => true);
        }
    }

    /// <summary>
    /// Same flow as ExcuteExportScheduleData, with cancel support. After a successful export it
    /// also writes a command.json with the play mode, copy mode and password into the export
    /// folder.
    /// </summary>
    private void UDiskExportScheduleData(string uuid, string selectedPath, bool playmode, bool copymode,
        string password, string scheduleName)
    {
        var scheduleData = NormalSingleton<ScheduleListService>.Instance.GetScheduleDataByUuid(uuid);
        if (scheduleData == null)
        {
            return;
        }

        var progressWindow = new ProgressWindow();
        progressWindow.WindowTitle = ResourceDictionaryManager.GetResource("Program_EditExport");
        progressWindow.StaticText =
            ResourceDictionaryManager.GetResource("Program_Export_Running");
        progressWindow.IsCancelButtonVisible = true;

        var cts = new CancellationTokenSource();
        progressWindow.CancelCommand = new RelayCommand(_ =>
        {
            var dialog = new DialogWindow(true);
            if (dialog.DataContext is DialogBoxViewModel viewModel)
            {
                viewModel.SetDialogType(DialogType.Warning);
                viewModel.Content = string.Format(ResourceDictionaryManager.GetResource("Schedule_Export_CancelConfirmTip"),
                    scheduleData.Name);

                viewModel.ConfirmCallback = () =>
                {
                    cts.Cancel();
                };

                dialog.ShowDialog();
            }
        });

        // 定义进度更新回调
        Action<ProgressStatus, int, string> onProgressUpdate =
            (taskStatus, progress, errorMsg) =>
            {
                progressWindow.Dispatcher.Invoke(() =>
                {
                    if (taskStatus is ProgressStatus.Failed)
                    {
                        if (!string.IsNullOrEmpty(errorMsg))
                            ResultBox.Instance.ShowResult(errorMsg, ResultType.Warning);
                        else
                            ResultBox.Instance.ShowResult(
                                ResourceDictionaryManager.GetResource("Program_Export_Failed"),
                                ResultType.Warning);
                    }
                    else
                    {
                        var overallProgress = ImportExportShared.CalculateOverallProgress(taskStatus, progress);

                        progressWindow.ProgressValue = (int)overallProgress;
                    }
                });
            };
        TaskAsyncHelper.RunWithParam(
            param =>
            {
                // The fourth argument is true here, where the plain export passes false.
                var success = ScheduleExportBLL.ExportSchedule(scheduleData, DeviceModel, selectedPath, true, param, cts.Token);
                // command.json is written on the background task and only when the export
                // succeeded, so a cancelled or failed export leaves no command file.
                if (success)
                {
                    ScheduleExportBLL.SetUDiskPlayCommandFile(
                        Path.Combine(ImportExportShared.GetExportPath(selectedPath), "command.json"), playmode,
                        copymode, password);
                }

                return success;
            }, onProgressUpdate,
            result =>
            {
                progressWindow.Close();
                // When both flags are true, play mode wins. When neither is set, the tracking
                // value is empty.
                var playModeText = playmode ? "即插即播" : copymode ? "拷贝播放" : "";
                TrackScheduleOperation(
                    SuperProgramOperationType.UDiskPlay,
                    scheduleName,
                    success: result,
                    reason: result ? "" : "U盘播放失败",
                    value: playModeText
                );

                if (result)
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Program_Export_SuccessTip"),
                        ResultType.Success);
            },
            dispatcherPriority: DispatcherPriority.Normal, cancellationTokenSource: cts);

        progressWindow.ShowDialog();
    }

    /// <summary>
    /// 删除选中的节目命令
    /// </summary>
    public ICommand DeleteCommand
    {
        get
        {
            // A new command object is built on each read. It needs a selected row, then deletes
            // every row marked IsSelected in _allScheduleModel, including rows hidden by search or
            // in other tabs.
            return new DelegateCommand<object>((res) =>
            {
                if (SelectedSchedule == null) return;
                DeleteSelectedProgramModels();
            }, (arg) => true);
        }
    }

    /// <summary>
    /// 删除选中的节目
    /// </summary>
    private void DeleteSelectedProgramModels()
    {
        var items = _allScheduleModel.Where(x => x.IsSelected).ToList();
        if (items.Count == 0) return;
        // If CheckScheduleIsNull is false for any chosen Uuid, the user must confirm first. When
        // it is true for every one, they are deleted at once.
        if (items.Exists(r => !NormalSingleton<ScheduleListService>.Instance.CheckScheduleIsNull(r.Uuid)))
        {
            var dialog = new DialogWindow(true);
            if (dialog.DataContext is DialogBoxViewModel viewModel)
            {
                viewModel.SetDialogType(DialogType.Confirm);
                viewModel.Content = ResourceDictionaryManager.GetResource("Schedule_DeleteTip3");
                // Several items get the general message. Exactly one item gets a message with its
                // quoted name. The ?? "" keeps string.Format from receiving a null format.
                if (items.Count == 1)
                {
                    viewModel.Content = string.Format(ResourceDictionaryManager.GetResource("Schedule_DeleteTip1") ?? "",
                        "\"" + items[0].Name + "\"");
                }

                viewModel.ContentTip = ResourceDictionaryManager.GetResource("Schedule_DeleteTip2");
                viewModel.TipsVisibility = Visibility.Visible;
                // Deletion runs only on confirm. Closing the dialog any other way deletes nothing.
                viewModel.ConfirmCallback = () => { DeleteNoCheck(items); };
                dialog.ShowDialog();
            }
        }
        else
        {
            DeleteNoCheck(items);
        }
    }

    /// <summary>
    /// 执行节目删除操作
    /// </summary>
    /// <param name="items"></param>
    private void DeleteNoCheck(List<ScheduleModel> items)
    {
        // Items are deleted one by one. A failure shows an error and moves on to the next item.
        // The success message appears only when every item was deleted.
        var allDeleted = true;
        foreach (var schedule in items)
        {
            var delResult = NormalSingleton<ScheduleListService>.Instance.DeleteScheduleData(schedule.Uuid);
            if (!delResult)
            {
                // A schedule that could not be deleted keeps its row.
                allDeleted = false;
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Common_DeleteFailed"),
                    ResultType.Error);
                continue;
            }

            // The tab lists are rebuilt before the row is removed;
            // PostDeletionProcessingOfSchedules rebuilds them again after removing it.
            FilterSchedules();
            // 删除本地数据
            PostDeletionProcessingOfSchedules(schedule.Uuid);
        }

        if (allDeleted)
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_DeleteSuccess"),
                ResultType.Success);
    }

    /// <summary>
    /// 删除排期
    /// </summary>
    /// <param name="uuid"></param>
    /// <param name="name"></param>
    public void DeleteScheduleData(string uuid, string name)
    {
        // Same confirm rule as DeleteSelectedProgramModels for one Uuid. Both branches record a
        // Delete tracking event with the result before any UI update.
        if (NormalSingleton<ScheduleListService>.Instance.CheckScheduleIsNull(uuid))
        {
            var isDeleteSuccess = NormalSingleton<ScheduleListService>.Instance.DeleteScheduleData(uuid);

            // 打点
            var terminalType = OperationTypeConverter.ToTerminalTypeString(TerminalType.Device);
            TrackingPointManager.Instance.TryTrackSuperProgram(
                SuperProgramOperationType.Delete,
                () => TrackingPointBuilder.BuildDeleteScheduleProperties(
                    terminalType,
                    DeviceModel?.Sn ?? "", // Sn判空处理
                    name,
                    success: isDeleteSuccess,
                    reason: isDeleteSuccess ? "" : "删除排期失败",
                    value: "")
            );

            // 打点结束
            if (isDeleteSuccess)
            {
                // On success the row leaves every list, and a new selection is made if the deleted
                // row was selected.
                FilterSchedules();
                // 删除本地数据
                PostDeletionProcessingOfSchedules(uuid);
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Common_DeleteSuccess"),
                    ResultType.Success);
            }
            else
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_DeleteFailed"),
                    ResultType.Warning);
            }
        }
        else
        {
            var dialog = new DialogWindow(true);
            if (dialog.DataContext is DialogBoxViewModel viewModel)
            {
                viewModel.SetDialogType(DialogType.Confirm);
                viewModel.Content =
                    string.Format(ResourceDictionaryManager.GetResource("Schedule_DeleteTip1") ?? "",
                        "\"" + name + "\"");
                viewModel.ContentTip = ResourceDictionaryManager.GetResource("Schedule_DeleteTip2");
                viewModel.TipsVisibility = Visibility.Visible;
                viewModel.ConfirmCallback = () =>
                {
                    var isDeleteSuccess = NormalSingleton<ScheduleListService>.Instance.DeleteScheduleData(uuid);

                    var terminalType = OperationTypeConverter.ToTerminalTypeString(TerminalType.Device);
                    TrackingPointManager.Instance.TryTrackSuperProgram(
                        SuperProgramOperationType.Delete,
                        () => TrackingPointBuilder.BuildDeleteScheduleProperties(
                            terminalType,
                            DeviceModel?.Sn ?? "", // Sn判空处理
                            name,
                            success: isDeleteSuccess,
                            reason: isDeleteSuccess ? "" : "删除排期失败",
                            value: "")
                    );

                    if (isDeleteSuccess)
                    {
                        FilterSchedules();
                        // 删除本地数据
                        PostDeletionProcessingOfSchedules(uuid);
                        ResultBox.Instance.ShowResult(
                            ResourceDictionaryManager.GetResource("Common_DeleteSuccess"),
                            ResultType.Success);
                    }
                    else
                    {
                        ResultBox.Instance.ShowResult(
                            ResourceDictionaryManager.GetResource("Common_DeleteFailed"),
                            ResultType.Warning);
                    }
                };
                dialog.ShowDialog();
            }
        }
    }

    /// <summary>
    /// 节目删除方法
    /// </summary>
    public void DeleteSchedules()
    {
        // Works on selected rows of ScheduleLists, the active tab, including rows hidden by
        // search. It always asks for confirmation. The Uuids are captured before the dialog, so
        // later changes to the selection do not change what is deleted.
        if ((ScheduleLists == null) || (ScheduleLists.Count == 0)) return;
        var selectedSchedules = ScheduleLists.ToList().FindAll(r => r.IsSelected).ToList();
        if ((selectedSchedules == null) || (selectedSchedules.Count == 0)) return;
        var uuidList = selectedSchedules.Select(r => r.Uuid).ToList();
        var dialog = new DialogWindow(true);
        if (dialog.DataContext is DialogBoxViewModel viewModel)
        {
            viewModel.SetDialogType(DialogType.Confirm);
            viewModel.Content =
                ResourceDictionaryManager.GetResource("Program_DeleteTip3");

            viewModel.ContentTip = ResourceDictionaryManager.GetResource("Program_DeleteTip2");
            viewModel.TipsVisibility = Visibility.Visible;
            viewModel.ConfirmCallback = () =>
            {
                var allDeleted = true;
                // Every Uuid is attempted even after a failure. Rows that fail stay in the lists.
                foreach (var uuid in uuidList)
                {
                    var result = NormalSingleton<ScheduleListService>.Instance.DeleteScheduleData(uuid);
                    if (result)
                    {
                        PostDeletionProcessingOfSchedules(uuid);
                    }
                    else
                    {
                        allDeleted = false;
                    }
                }

                FilterSchedules();
                // A new row is selected when nothing was selected or the selected row no longer
                // exists in the master list.
                RefreshInterfaceDisplay(SelectedSchedule == null ||
                                        !_allScheduleModel.Exists(x => x.Uuid == SelectedSchedule?.Uuid));
                // A null ScheduleLists gives a null count, and null == 0 is false, so the
                // no-result text stays hidden in that case.
                IsShowSearchNoneText = ScheduleLists?.Count(x => x.Visibility == Visibility.Visible) == 0 &&
                                       !string.IsNullOrEmpty(SearchText);

                // A single summary message: success only when every Uuid was deleted.
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource(allDeleted ? "Common_DeleteSuccess" : "Common_DeleteFailed"),
                    allDeleted ? ResultType.Success : ResultType.Warning);
            };
            dialog.ShowDialog();
        }
    }

    /// <summary>
    /// 判断选中的数据是否存在
    /// </summary>
    /// <returns></returns>
    public bool CheckIsMultiSelected(string uuid)
    {
        // True only when the row with this Uuid is among the selected rows of ScheduleLists. A
        // null or empty list, or no selection, gives false.
        if ((ScheduleLists == null) || (ScheduleLists.Count == 0)) return false;
        var selectedSchedules = ScheduleLists.ToList().FindAll(r => r.IsSelected).ToList();
        if ((selectedSchedules == null) || (selectedSchedules.Count == 0)) return false;
        return selectedSchedules.Exists(r => r.Uuid == uuid);
    }

    /// <summary>
    /// 删除后的处理
    /// </summary>
    /// <param name="uuid"></param>
    private void PostDeletionProcessingOfSchedules(string uuid)
    {
        // A row a rename hid under an active search is no longer in ScheduleLists.
        ScheduleLists?.Remove(ScheduleLists.FirstOrDefault(x => x.Uuid == uuid));
        // Removing from the master list and rebuilding the tab lists keeps all four collections
        // free of the deleted Uuid.
        _allScheduleModel.RemoveAll(x => x.Uuid == uuid);
        FilterSchedules();
        // A new selection is made when none exists or the deleted row was the selected one.
        // Otherwise the current selection stays.
        RefreshInterfaceDisplay(SelectedSchedule == null || SelectedSchedule.Uuid == uuid);
    }

    #endregion

    #region 命令

    /// <summary>
    /// Loaded命令
    /// </summary>
    private ICommand _loadedCommand;

    /// <summary>
    /// Loaded命令
    /// </summary>
    public ICommand LoadedCommand => _loadedCommand ??= new DelegateCommand<object>(Loaded, (arg) => true);

    /// <summary>
    /// Loaded
    /// </summary>
    public void Loaded(object obj)
    {
        // Reloads rows from the service and then sends the selected schedule's stored record to
        // the edit page. Nothing is sent when no row is selected after the reload.
        LoadScheduleListFromDB();
        if (SelectedSchedule == null) return;
        LoadEditPageAction?.Invoke(NormalSingleton<ScheduleListService>.Instance
            .GetScheduleDataByUuid(SelectedSchedule.Uuid));
    }

    /// <summary>
    /// 添加命令
    /// </summary>
    private ICommand _addScheduleDataCommand;

    /// <summary>
    /// 添加命令
    /// </summary>
    public ICommand AddScheduleDataCommand =>
        _addScheduleDataCommand ??= new DelegateCommand<object>(AddScheduleData, (arg) => true);

    /// <summary>
    /// 添加数据
    /// </summary>
    public void AddScheduleData(object obj)
    {
        // The button is disabled before any check, so even a click that fails, for example with no
        // device, blocks clicks for about one second.
        AddButtonIsEnable = false;
        Task.Run(() =>
        {
            Thread.Sleep(TimeSpan.FromSeconds(1));
            // The delay runs on a pool thread. Re-enabling is marshalled back to the UI thread
            // because the property is bound.
            TaskAsyncHelper.ToUiDispatcher(() =>
            {
                AddButtonIsEnable = true;
            });
        });

        // Without a device there is no width and height for the default schedule, so nothing is
        // created.
        if (_deviceModel == null)
        {
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_AddFail"),
               ResultType.Warning);
            return;
        }
        if (NormalSingleton<ScheduleListService>.Instance
            .CreateDefaultScheduleData(_deviceModel.Width, _deviceModel.Height, out var scheduleData))
        {
            var terminalType = OperationTypeConverter.ToTerminalTypeString(TerminalType.Device);
            TrackingPointManager.Instance.TryTrackSuperProgram(
                SuperProgramOperationType.New,
                () => TrackingPointBuilder.BuildNewScheduleProperties(
                    terminalType,
                    DeviceModel?.Sn ?? "",
                    scheduleData.Name,
                    true,
                    "",
                    "")
            );
            // The row is built from the stored record. IsOther compares the record's size with the
            // device's, and IsEdit opens the inline rename right away.
            var item = new ScheduleModel(scheduleData.Uuid, scheduleData.Name, scheduleData.Width,
                scheduleData.Height, scheduleData.DesktopCreateTime,
                scheduleData.DesktopUpdateTime)
            {
                DesktopUpdateTime = scheduleData.DesktopUpdateTime,
                RightButtonAction = RightButton,
                RenameSaveAction = RenameScheduleName,
                IsOther = scheduleData.Width != _deviceModel.Width || scheduleData.Height != _deviceModel.Height,
                IsEdit = true
            };

            // 保存状态
            _renamePlayListName = item.Name;
            // The default name is saved so that a rejected inline rename falls back to it.
            _renameProgramModel = item;

            // The new row goes to the top of both lists. ClearSearch makes every row visible, and
            // RefreshInterfaceDisplay then selects index 0, the new row, which loads it into the
            // edit page.
            ScheduleLists?.Insert(0, item);
            _allScheduleModel.Insert(0, item);
            FilterSchedules();
            ClearSearch();
            IsShowCurrentSchedule = true;
            RefreshInterfaceDisplay();
        }
        else
        {
            // 打点
            var terminalType = OperationTypeConverter.ToTerminalTypeString(TerminalType.Device);
            // No schedule exists on failure, so the tracking event uses a name built from a
            // resource text and the current time, and nothing is stored under it.
            var scheduleName = ResourceDictionaryManager.GetResource("Schedule_New") +
                               DateTime.Now.ToString("yyyyMMddHHmmss");
            TrackingPointManager.Instance.TryTrackSuperProgram(
                SuperProgramOperationType.New,
                () => TrackingPointBuilder.BuildNewScheduleProperties(
                    terminalType,
                    DeviceModel?.Sn ?? "", // 添加判空处理
                    scheduleName,
                    false,
                    "创建排期失败", // 失败原因
                    "")
            );

            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_AddFail"),
                ResultType.Warning);
        }
    }

    /// <summary>
    /// 选中ScheduleModel
    /// </summary>
    public void SelectedScheduleModel(ScheduleModel scheduleModel)
    {
        // Single-select by Uuid in both ScheduleLists and _allScheduleModel, so rows that only the
        // master list holds are also cleared. A null model changes nothing.
        if (scheduleModel != null)
        {
            if (ScheduleLists != null)
                foreach (var schedule in ScheduleLists)
                    schedule.IsSelected = schedule.Uuid == scheduleModel.Uuid;

            foreach (var schedule in _allScheduleModel)
                schedule.IsSelected = schedule.Uuid == scheduleModel.Uuid;
        }
    }

    #endregion

    #region 方法

    /// <summary>
    /// 获取数据库的数据
    /// </summary>
    protected void LoadScheduleListFromDB()
    {
        // The order matters. The old selection's Uuid is read before ScheduleLists is replaced,
        // because it is restored at the end.
        var scheduleDatas = NormalSingleton<ScheduleListService>.Instance.GetScheduleDatas();
        string? oldSelectedScheduleUuid = SelectedSchedule?.Uuid;
        ScheduleLists = ScheduleModelsByDB(scheduleDatas);
        // The master list is a new List that holds the same row instances as the new
        // ScheduleLists.
        _allScheduleModel = new List<ScheduleModel>(ScheduleLists ?? new ObservableCollection<ScheduleModel>());
        FilterSchedules();
        // The search is cleared through the field so that SearchTextChanged does not run yet. The
        // view is still told the text changed.
        _searchText = "";
        RaisePropertyChanged(nameof(SearchText));
        // If another tab was active, switching to All rebuilds ScheduleLists from the master list
        // and applies the empty search.
        IsAll = true;
        // Selects the row with the old Uuid. If that Uuid is gone, SelectedSchedule becomes null
        // and the edit page is not reloaded.
        RefreshInterfaceDisplay(oldSelectedScheduleUuid: oldSelectedScheduleUuid);
    }

    /// <summary>
    /// 设备选择状态改变
    /// </summary>
    /// <param name="model"></param>
    protected override void OnTreeItemSelectChanged(TreeItemModel model)
    {
        // Tree items that are not devices are ignored, so the current device and list remain.
        if (model is not TreeDeviceItemModel deviceItem) return;
        _deviceModel = deviceItem.DeviceModel;
        _onTreeItemSelectChangedAction?.Invoke();
    }

    /// <summary>
    /// 加载编辑界面
    /// </summary>
    public Action<ScheduleData> LoadEditPageAction { get; set; }

    /// <summary>
    /// 重命名完成后的回调
    /// </summary>
    public Action<string, string> RenameScheduleNameAction { get; set; }

    /// <summary>
    /// 刷新界面展示
    /// </summary>
    /// <param name="isSelected">是否需要重新选择一个排期</param>
    protected void RefreshInterfaceDisplay(bool isSelected = true, string? oldSelectedScheduleUuid = null)
    {
        // false skips everything. true means a selection is needed: a row is chosen, the no-data
        // state is shown, or the no-result text is shown.
        if (isSelected)
        {
            if (ScheduleLists?.Count > 0)
            {
                IsShowScheduleNone = false;
                _suppressScheduleEditTracking = true;
                try
                {
                    // Without an old Uuid the first row of ScheduleLists is chosen. It may be
                    // hidden by search, since hiding does not remove rows.
                    if (string.IsNullOrWhiteSpace(oldSelectedScheduleUuid))
                    {
                        SelectedSchedule = ScheduleLists[0]; // 通过设置SelectSchedule触发刷新编辑界面
                    }
                    else
                    {
                        SelectedSchedule = ScheduleLists.FirstOrDefault(x => x.Uuid == oldSelectedScheduleUuid);
                    }
                }
                finally
                {
                    _suppressScheduleEditTracking = false;
                }
            }
            else
            {
                // No rows anywhere: the edit page gets null and the empty state is shown. Rows in
                // the master list while ScheduleLists is empty, for example in another tab, show
                // the no-result text instead.
                if (_allScheduleModel.Count == 0)
                {
                    LoadEditPageAction?.Invoke(null);
                    IsShowScheduleNone = true;
                    return;
                }

                IsShowSearchNoneText = true;
            }
        }
    }

    /// <summary>
    /// 显示重命名或者复制窗口
    /// </summary>
    /// <param name="isRename">是否是重命名</param>
    /// <param name="uuid">节目Uuid</param>
    /// <param name="scheduleName">节目名称</param>
    private void ShowRenameOrCopyWin(bool isRename = true, string uuid = "", string scheduleName = "")
    {
        // The prompt is owned by the main window and takes its current size.
        var win = new GeneralPromptBox
        {
            Owner = Application.Current.MainWindow,
            ResizeMode = ResizeMode.CanResize,
            Width = Application.Current.MainWindow.ActualWidth,
            Height = Application.Current.MainWindow.ActualHeight
        };
        if (win.DataContext is GeneralPromptBoxViewModel viewModel)
        {
            // One result object is reused for every check; only IsVerificationPassed changes
            // between calls.
            var customVerificationResult = new CustomVerificationResult
            {
                ReminderInformation = ResourceDictionaryManager.GetResource("Program_NameExists")
            };
            // 根据传入的参数设置窗口属性
            if (isRename)
            {
                viewModel.Title = ResourceDictionaryManager.GetResource("Text_Device_Rename");
                viewModel.TextBoxText = scheduleName;
                // In rename mode the current name is allowed, so leaving it unchanged passes the
                // check.
                viewModel.TextBoxCustomVerification = (res) =>
                {
                    customVerificationResult.IsVerificationPassed = !ScheduleNameIsExist(res, scheduleName);
                    return customVerificationResult;
                };
            }
            else
            {
                viewModel.Title = ResourceDictionaryManager.GetResource("Common_Copy_Text");
                viewModel.SecondTitle = ResourceDictionaryManager.GetResource("Scheduling_Name");
                viewModel.SecondHeadVisibility = true;
                // Copy mode has no exception, so any name already in _allScheduleModel fails the
                // check.
                viewModel.TextBoxText = CreateCopyScheduleDataName(scheduleName);
                viewModel.TextBoxCustomVerification = (res) =>
                {
                    customVerificationResult.IsVerificationPassed = !ScheduleNameIsExist(res);
                    return customVerificationResult;
                };
            }

            // Only Confirm acts, with the text in the box at that moment. Other results close
            // without changes.
            viewModel.CallBack = (res) =>
            {
                if (res is GeneralPromptBoxResultType.Confirm)
                {
                    ShowRenameOrCopyWinConfirm(uuid, viewModel.TextBoxText, isRename);
                }
            };
        }

        win.ShowDialog();
    }

    /// <summary>
    /// 当前名称是否已存在， 看当前界面的列表中是否已经包含这个名称
    /// </summary>
    /// <param name="name"></param>
    /// <param name="rename"></param>
    /// <returns></returns>
    private bool ScheduleNameIsExist(string name, string rename = "")
    {
        // Exact, case-sensitive match across every tab, not just the shown one. Example: with
        // "Hall" in the list, "Hall" fails for a copy and passes for renaming "Hall", while "hall"
        // passes in both modes.
        return _allScheduleModel.Any(x => x.Name == name) && name != rename;
    }

    /// <summary>
    /// 显示重命名或者复制窗口中的确定按钮功能
    /// </summary>
    /// <param name="uuid"></param>
    /// <param name="newName"></param>
    /// <param name="isRename"></param>
    private void ShowRenameOrCopyWinConfirm(string uuid, string newName, bool isRename = true)
    {
        // An empty Uuid, or a rename or copy that returns false, shows the rename-failed warning.
        // The called methods may already have shown their own message.
        if (!string.IsNullOrEmpty(uuid) && RenameOrCopyScheduleData(uuid, newName, isRename))
            return;
        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"),
            ResultType.Warning);
    }

    /// <summary>
    /// 重命名或者复制
    /// </summary>
    /// <param name="uuid"></param>
    /// <param name="newName"></param>
    /// <param name="isRename"></param>
    private bool RenameOrCopyScheduleData(string uuid, string newName, bool isRename)
    {
        // The source row is looked up in ScheduleLists. A missing row, an empty name or a missing
        // stored record returns false.
        var scheduleModel = ScheduleLists?.FirstOrDefault(x => x.Uuid == uuid);
        if (scheduleModel != null && !string.IsNullOrEmpty(newName))
        {
            var scheduleData = NormalSingleton<ScheduleListService>.Instance.GetScheduleDataByUuid(scheduleModel.Uuid);
            if (scheduleData != null)
            {
                // Both paths start from the stored record with its Name set to the new name. For a
                // copy, that becomes the name sent to CopyScheduleData.
                scheduleData.Name = newName;
                if (isRename)
                {
                    return RenameScheduleData(scheduleData, scheduleModel, newName);
                }

                return CopyPlayListData(scheduleData, scheduleModel);
            }
        }

        return false;
    }

    /// <summary>
    /// 重命名
    /// </summary>
    /// <param name="scheduleData"></param>
    /// <param name="scheduleModel"></param>
    /// <param name="newName"></param>
    private bool RenameScheduleData(ScheduleData scheduleData, ScheduleModel scheduleModel, string newName)
    {
        // The row is renamed only after the store accepts the update, so a failure leaves the
        // row's name unchanged.
        if (NormalSingleton<ScheduleListService>.Instance.UpdateScheduleData(scheduleData))
        {
            scheduleModel.Name = newName;
            // When a search is active and the new name, like the row's size string, no longer
            // matches it, the row is taken out of ScheduleLists instead of being hidden. It stays
            // in _allScheduleModel.
            if (!string.IsNullOrWhiteSpace(SearchText) && !scheduleModel.Name.Contains(SearchText, StringComparison.CurrentCultureIgnoreCase) && !$"{scheduleModel.Width}*{scheduleModel.Height}".Contains(SearchText))
            {
                ScheduleLists?.Remove(scheduleModel);
            }
            TrackScheduleOperation(
                SuperProgramOperationType.Rename,
                newName,
                success: true
            );
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameSuccess"),
                ResultType.Success);
            return true;
        }
        TrackScheduleOperation(
            SuperProgramOperationType.Rename,
            newName,
            success: false,
            reason: "重命名排期失败"
        );
        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"),
            ResultType.Warning);
        return false;
    }

    /// <summary>
    /// 复制
    /// </summary>
    /// <param name="scheduleData"></param>
    /// <param name="scheduleModel"></param>
    private bool CopyPlayListData(ScheduleData scheduleData, ScheduleModel scheduleModel)
    {
        // scheduleData is passed by ref. The Uuid it holds after the call is the one read back
        // from the store for the new row.
        if (NormalSingleton<ScheduleListService>.Instance.CopyScheduleData(ref scheduleData))
        {
            var scheduleDataDB =
                NormalSingleton<ScheduleListService>.Instance.GetScheduleDataByUuid(scheduleData.Uuid);
            if (scheduleDataDB != null)
            {
                // The new row takes the source row's size, total duration and IsOther flag, and
                // its name and times from the stored copy.
                var newScheduleModel = new ScheduleModel(scheduleDataDB.Uuid, scheduleDataDB.Name, scheduleModel.Width,
                    scheduleModel.Height, scheduleDataDB.DesktopCreateTime,
                    scheduleDataDB.DesktopUpdateTime)
                {
                    TotalDuration = scheduleModel.TotalDuration,
                    DesktopUpdateTime = scheduleDataDB.DesktopUpdateTime,
                    RightButtonAction = RightButton,
                    RenameSaveAction = RenameScheduleName,
                    IsOther = scheduleModel.IsOther
                };
                // Inserted at the top, then the search is cleared. RefreshInterfaceDisplay selects
                // index 0, the copy, which opens it in the edit page.
                ScheduleLists?.Insert(0, newScheduleModel);
                _allScheduleModel.Insert(0, newScheduleModel);
                FilterSchedules();
                ClearSearch();
                RefreshInterfaceDisplay();

                TrackScheduleOperation(
                    SuperProgramOperationType.Copy,
                    scheduleDataDB.Name,
                    success: true
                );

                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameSuccess"),
                    ResultType.Success);
                return true;
            }
        }

        // Reached when the copy fails or cannot be read back. The event uses the source row's
        // name.
        TrackScheduleOperation(
            SuperProgramOperationType.Copy,
            scheduleModel.Name,
            success: false,
            reason: "复制排期失败"
        );

        return false;
    }

    /// <summary>
    /// 创建复制的名称
    /// </summary>
    /// <returns></returns>
    private string CreateCopyScheduleDataName(string name)
    {
        // Adds an underscore and the localized duplicate text to the name, then appends one more
        // than the largest positive number found after that prefix among all names. Example: with
        // prefix P, existing names P1 and P3 give P4, and with no numbered matches the result is
        // P1. When ScheduleLists is null, the name comes back unchanged.
        if (ScheduleLists != null)
        {
            name = name + "_" + ResourceDictionaryManager.GetResource("Program_DuplicateText");
            var numbers = new List<int>();
            foreach (var schedule in _allScheduleModel)
            {
                string suffix = GetSuffixAfterPrefix(schedule.Name, name);
                // int.TryParse skips suffixes that are not whole numbers, or that are too large
                // for an int, and zero or negative values are left out.
                if (int.TryParse(suffix, out var number) && number > 0)
                    numbers.Add(number);
            }

            if (numbers.Count > 0)
            {
                var maxNumber = numbers.Max();
                name += (maxNumber + 1).ToString();
            }
            else
            {
                name += 1.ToString();
            }
        }

        return name;
    }
    
    /// <summary>
    /// Sends an event with the device's serial number and model id, or empty strings when no device
    /// is selected. DeviceModel is read when the builder delegate runs.
    /// </summary>
    private void TrackScheduleOperation(
        SuperProgramOperationType operationType,
       string programName,
       bool success,
       string reason = "",
       string value = "")
    {
        var terminalType = OperationTypeConverter.ToTerminalTypeString(TerminalType.Device);

        TrackingPointManager.Instance.TryTrackSuperProgram(
            operationType,
            () => TrackingPointBuilder.BuildSuperProgramProperties(
                terminalType,
                DeviceModel?.Sn ?? "",
                programName,
                success,
                reason,
                DeviceModel?.ModelId.ToString() ?? "",
                value)
        );
    }

    /// <summary>
    ///  根据集合返回一个排期模型集合
    /// </summary>
    /// <param name="scheduleDatas"></param>
    /// <returns></returns>
    protected ObservableCollection<ScheduleModel>? ScheduleModelsByDB(List<ScheduleData> scheduleDatas)
    {
        // A null or empty input, or no selected device, gives an empty collection rather than
        // null.
        if (scheduleDatas != null && scheduleDatas.Count > 0 && _deviceModel != null)
        {
            var scheduleModels = new ObservableCollection<ScheduleModel>();
            foreach (var s in scheduleDatas)
            {
                // IsOther is true when either side differs from the device. Example: on a 1920 by
                // 1080 device, a 1080 by 1920 schedule goes to the other tab.
                var item = new ScheduleModel(s.Uuid, s.Name, s.Width, s.Height, s.DesktopCreateTime,
                    s.DesktopUpdateTime)
                {
                    IsOther = s.Width != DeviceModel?.Width || s.Height != DeviceModel?.Height,
                    RightButtonAction = RightButton,
                    RenameSaveAction = RenameScheduleName,
                    DesktopCreateTime = s.DesktopCreateTime,
                    DesktopUpdateTime = s.DesktopUpdateTime,
                    Size = s.FileSize
                };
                scheduleModels.Add(item);
            }

            // The newest update time comes first, so the first row is the most recently changed
            // schedule.
            var dataByModifyTime = scheduleModels?.OrderByDescending(x => x.DesktopUpdateTime);
            if (dataByModifyTime != null) return new ObservableCollection<ScheduleModel>(dataByModifyTime);
        }

        return new ObservableCollection<ScheduleModel>();
    }

    /// <summary>
    /// 获取指定前缀之后的后缀
    /// </summary>
    /// <param name="input"></param>
    /// <param name="prefix"></param>
    /// <returns></returns>
    public static string GetSuffixAfterPrefix(string input, string prefix)
    {
        // 构建正则表达式，确保只匹配前缀的整体部分
        var pattern = $@"^{Regex.Escape(prefix)}(.*)";
        // Regex.Escape keeps the prefix literal, so the pattern checks that the input starts with
        // it and returns the rest. Example: input "Plan_A12" with prefix "Plan_A" gives "12", and
        // an input equal to the prefix gives an empty string. A failed match, the one-second
        // timeout, or any other exception gives string.Empty, and the exception is logged.
        try
        {
            // 匹配并设置超时时间
            var match = Regex.Match(
                input,
                pattern,
                RegexOptions.None,
                TimeSpan.FromSeconds(1)); // 设置超时时间

            // 如果匹配成功，返回后缀部分
            if (match.Success && match.Groups.Count > 1)
            {
                return match.Groups[1].Value;
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.Schedule, "GetSuffixAfterPrefix Exception", ex);
        }

        // 如果匹配失败或者超时，返回string.Empty
        return string.Empty;
    }

    /// <summary>
    /// 清空搜索
    /// </summary>
    private void ClearSearch()
    {
        // Goes through the SearchText setter, so every row of the active tab becomes visible and
        // the selection is applied again.
        SearchText = string.Empty;
    }
    #endregion
}
