/*
 * Lists the users and groups a task can be assigned to and, through GroupUsers, the user ids in
 * each group; GetTasksResponse carries this as WorkersMetaData.
 */
using Newtonsoft.Json;

namespace LanteRex.MobileService.Shared.Response
{
    using Newtonsoft.Json;

    [JsonObject]
    public class WorkersMetaData
    {
        [JsonProperty("users")]
        public AssignToWorkerDto[] Users { get; set; }

        [JsonProperty("groups")]
        public AssignToWorkerDto[] Groups { get; set; }

        [JsonProperty("groupUsers")]
        public GroupUsers[] GroupUsers { get; set; }
    }

    [JsonObject]
    public class GroupUsers
    {
        [JsonProperty("groupId")]
        public int GroupId { get; set; }

        /// <summary>
        /// The JSON key is userId, though it holds an array of ids.
        /// </summary>
        [JsonProperty("userId")]
        public int[] UserIds { get; set; }
    }
}
