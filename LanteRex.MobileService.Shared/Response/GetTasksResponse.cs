namespace LanteRex.MobileService.Shared.Response
{
    using Model;
    using Newtonsoft.Json;

    /// <summary>
    /// GetTasksResponse.
    /// </summary>
    [JsonObject]
    public class GetTasksResponse
    {
        /// <summary>
        /// Gets or sets MyTasks.
        /// </summary>
        [JsonProperty("myTasks")]
        public MyTaskInfo[] MyTasks { get; set; }

        /// <summary>
        /// Gets or sets WorkersMetaData.
        /// </summary>
        [JsonProperty("workersMetaData")]
        public WorkersMetaData WorkersMetaData { get; set; }
    }
}
