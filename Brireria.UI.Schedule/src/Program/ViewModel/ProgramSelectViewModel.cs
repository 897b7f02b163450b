using System.Collections.Generic;
using System.Linq;
using Brireria.Core.Program.Model.Data;
using Brireria.UI.Schedule.PlayList.Models;

namespace Brireria.UI.Program.ViewModel
{
    /// <summary>
    /// The program picker: the programs to choose from and the chosen one.
    /// </summary>
    public class ProgramSelectViewModel
    {
        public ProgramSelectViewModel(IEnumerable<PlayListData> programs)
        {
            PlayLists = programs.Select(p => new PlayListItemModel(p)).ToList();
        }

        public List<PlayListItemModel> PlayLists { get; }

        public PlayListItemModel? SelectedItem { get; set; }
    }
}
