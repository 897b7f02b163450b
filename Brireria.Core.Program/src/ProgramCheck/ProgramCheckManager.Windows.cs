using System.Collections.ObjectModel;
using Base.MessageCenter;
using Brireria.Core.Program.ProgramCheck.Models;

namespace Brireria.Core.Program.ProgramCheck
{
    public partial class ProgramCheckManager
    {
        /// <summary>
        /// Publishes the whole error set, which the schedule editor reads to flag its relations.
        /// </summary>
        partial void Publish(ObservableCollection<ScheduleErrorData> errors)
        {
            MessageCenter.Instance.Publish(this, new MessageEventArgs("ScheduleCheckMessage", errors));
        }
    }
}
