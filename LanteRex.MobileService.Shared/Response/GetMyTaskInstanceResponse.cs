/*
 * The full view of one task instance: its MyTaskInfo, available actions, attached documents and
 * dates. Several C# names differ from their JSON keys: Created is started, Creator is startedBy
 * and DueBy is dueByDate. DueBy is nullable, while a missing started date leaves Created at
 * DateTime.MinValue.
 */
using System;
using Newtonsoft.Json;
using LanteRex.MobileService.Shared.Model;

namespace LanteRex.MobileService.Shared.Response
{
    [JsonObject]
    public class GetMyTaskInstanceResponse
    {
        [JsonProperty("taskInfo")]
        public MyTaskInfo TaskInfo { get; set; }

        [JsonProperty("taskActions")]
        public TaskActionsDto[] TaskActions { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("dueByDate")]
        public DateTime? DueBy { get; set; }

        [JsonProperty("started")]
        public DateTime Created { get; set; }

        [JsonProperty("processName")]
        public string ProcessName { get; set; }

        [JsonProperty("priority")]
        public string Priority { get; set; }

        [JsonProperty("startedBy")]
        public string Creator { get; set; }

        [JsonProperty("supervisor")]
        public string Supervisor { get; set; }

        [JsonProperty("documents")]
        public FileItemDto[] Documents { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
