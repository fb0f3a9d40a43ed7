/*
 * The comments on a task together with status fields. IsSuccessful and ErrorMessage report the
 * outcome, and missing flags read as false.
 */
namespace LanteRex.MobileService.Shared.Response
{
    using System;
    using Newtonsoft.Json;

    public class TaskInstanceCommentsResponse
    {
        [JsonProperty("taskInstanceComments")]
        public TaskInstanceComment[] TaskInstanceComments { get; set; }

        [JsonProperty("isMaxReached")]
        public bool IsMaxReached { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("isSuccessful")]
        public bool IsSuccessful { get; set; }
    }

    /// <summary>
    /// Each comment carries its own TaskInstanceId, while the request names a process instance id.
    /// CreatorUserId is a number, not a name.
    /// </summary>
    public class TaskInstanceComment
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("taskInstanceId")]
        public int TaskInstanceId { get; set; }

        [JsonProperty("taskTitle")]
        public string TaskTitle { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("creatorUserId")]
        public int CreatorUserId { get; set; }

        [JsonProperty("created")]
        public DateTime Created { get; set; }
    }
}
