/*
 * Names a worker, either a user or a group told apart by WorkerType, as listed in WorkersMetaData
 * and in TaskActionsDto.AssignTo.
 */
using Newtonsoft.Json;

namespace LanteRex.MobileService.Shared.Response
{
    [JsonObject]
    public class AssignToWorkerDto
    {
        [JsonProperty("workerType")]
        public int WorkerType { get; set; }

        [JsonProperty("workerName")]
        public string WorkerName { get; set; }

        [JsonProperty("workerId")]
        public int WorkerId { get; set; }
    }
}
