using LanteRex.Core.Models;

namespace LanteRex.ViewModels
{
    /// <summary>Opens the assign-to page: the user or group to pick from, and the current choice.</summary>
    public class AssignToWorkerRequest
    {
        public AssignToWorker UsersOrGroupToAssignTo { get; set; }
        public AssignToWorker CurrentWorker { get; set; }
    }
}
