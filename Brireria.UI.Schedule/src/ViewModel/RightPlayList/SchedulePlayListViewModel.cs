/*
 * Lists the stored programs for the schedule editor and forwards the chosen program's PlayListData
 * to the callback given at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BLL.Program;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Models;
using Brireria.Core.Program.Model.Data;
using Brireria.UI.Schedule.PlayList.Models;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Brireria.UI.Schedule.ViewModel.RightPlayList
{
    /// <summary>
    /// The stored programs beside the schedule editor; AddCommand puts one into the schedule.
    /// </summary>
    public class SchedulePlayListViewModel : ViewModelBase
    {
        private readonly Action<PlayListData> _addAction;
        private List<PlayListItemModel> _playLists = new();

        public SchedulePlayListViewModel(Action<PlayListData> addAction)
        {
            _addAction = addAction;
            AddCommand = new DelegateCommand<object>(p =>
            {
                // Parameters other than a PlayListItemModel are ignored.
                if (p is PlayListItemModel item)
                {
                    _addAction(item.Data);
                }
            });
        }

        public List<PlayListItemModel> PlayLists
        {
            get => _playLists;
            // The list is a plain List, so the view sees changes only when the whole list is
            // replaced, as Load does.
            private set { _playLists = value; RaisePropertyChanged(); }
        }

        public ICommand AddCommand { get; }

        public void Load()
        {
            // Each call rebuilds the list from the service; a null result shows an empty list.
            PlayLists = (NormalSingleton<PlayListService>.Instance.GetPlayListDatas() ?? new List<PlayListData>())
                .Select(p => new PlayListItemModel(p)).ToList();
        }
    }
}
