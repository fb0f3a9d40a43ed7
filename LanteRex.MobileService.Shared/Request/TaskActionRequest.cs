/*
 * Sends an action chosen for one task instance. TaskActionId comes from TaskActionsDto, and
 * WorkerType and WorkerId have the same shape as the fields of AssignToWorkerDto.
 */
namespace LanteRex.MobileService.Shared.Request
{
    using System;
    using Newtonsoft.Json;

    [JsonObject]
    public class TaskActionRequest
    {
        [JsonProperty("taskInstanceId")]
        public int TaskInstanceId { get; set; }

        [JsonProperty("taskActionId")]
        public int TaskActionId { get; set; }

        [JsonProperty("workerType")]
        public int WorkerType { get; set; }

        [JsonProperty("workerId")]
        public int WorkerId { get; set; }

        /// <summary>
        /// Plain text, matching the string priorities in TaskActionsDto.
        /// </summary>
        [JsonProperty("priority")]
        public string Priority { get; set; }

        /// <summary>
        /// Nullable, so leaving it unset sends a JSON null instead of DateTime.MinValue.
        /// </summary>
        [JsonProperty("dueBy")]
        public DateTime? DueBy { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }
    }
}
