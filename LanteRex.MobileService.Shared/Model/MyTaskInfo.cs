/*
 * Identifies one task given to the user. It holds the ids that later task requests take:
 * TaskInstanceId for details and actions, and TaskProcessInstanceId for comments.
 */
namespace LanteRex.MobileService.Shared.Model
{
    using Newtonsoft.Json;

    [JsonObject]
    public class MyTaskInfo
    {
        [JsonProperty("taskInstanceId")]
        public int TaskInstanceId { get; set; }

        [JsonProperty("taskProcessInstanceId")]
        public int TaskProcessInstanceId { get; set; }

        [JsonProperty("taskId")]
        public int TaskId { get; set; }

        [JsonProperty("taskName")]
        public string TaskName { get; set; }

        [JsonProperty("workerName")]
        public string WorkerName { get; set; }
    }
}
