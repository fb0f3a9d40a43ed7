/*
 * Describes one action the user can take on a task, as listed in
 * GetMyTaskInstanceResponse.TaskActions. Its id goes back in TaskActionRequest.TaskActionId. The
 * other fields tell the client whether the action is supported, whether a reason is needed, what
 * prompt to show, and the defaults for any task it starts.
 */
namespace LanteRex.MobileService.Shared.Model
{
    using System;
    using Response;
    using Newtonsoft.Json;

    [JsonObject]
    public class TaskActionsDto
    {
        [JsonProperty("taskActionId")]
        public int TaskActionId { get; set; }

        /// <summary>
        /// The C# name Name maps to the JSON key taskActionName.
        /// </summary>
        [JsonProperty("taskActionName")]
        public string Name { get; set; }

        [JsonProperty("taskToStartId")]
        public int TaskToStartId { get; set; }

        /// <summary>
        /// Nullable, so a missing or null due date stays null instead of becoming
        /// DateTime.MinValue; the same holds for NewTaskDueBy.
        /// </summary>
        [JsonProperty("dueBy")]
        public DateTime? DueBy { get; set; }

        [JsonProperty("assignTo")]
        public AssignToWorkerDto AssignTo { get; set; }

        [JsonProperty("priority")]
        public string Priority { get; set; }

        [JsonProperty("isActionSupported")]
        public bool IsActionSupported { get; set; }
        
        [JsonProperty("reasons")]
        public string[] Reasons { get; set; }

        [JsonProperty("isReasonRequired")]
        public bool IsReasonRequired { get; set; }

        [JsonProperty("promptMessage")]
        public string PromptMessage { get; set; }

        [JsonProperty("promptKindEnum")]
        public int PromptKindEnum { get; set; }

        [JsonProperty("showStartTaskInstanceWindow")]
        public bool ShowStartTaskInstanceWindow { get; set; }

        [JsonProperty("newTaskPriority")]
        public string NewTaskPriority { get; set; }

        [JsonProperty("newTaskDueBy")]
        public DateTime? NewTaskDueBy { get; set; }

        /// <summary>
        /// The C# name carries a NewTask prefix that the JSON key workerMustBeChosenFromGroup
        /// lacks.
        /// </summary>
        [JsonProperty("workerMustBeChosenFromGroup")]
        public bool NewTaskWorkerMustBeChosenFromGroup { get; set; }
    }

}
