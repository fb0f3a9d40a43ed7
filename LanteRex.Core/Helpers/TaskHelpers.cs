using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LanteRex.Core.Models;
using LanteRex.MobileService.Shared.Model;
using LanteRex.MobileService.Shared.Response;

namespace LanteRex.Core.Helpers
{
    /// <summary>
    /// Task conversions, the workers directory that came with the task list (for the assign-to and
    /// new-task screens), and the navigation state the task pages share.
    /// </summary>
    public static class TaskHelpers
    {
        /// <summary>The most tasks the service returns in one list.</summary>
        public const int MaxResults = 100;

        private static WorkersMetaData _workers = new WorkersMetaData();

        public static string[] PriorityList { get; } = { "Low", "Normal", "High" };
        public static bool IsNavigatingBackToTasksPage { get; set; }
        public static bool IsNavigatingBackToTaskActionList { get; set; }
        public static AssignToWorker SelectedWorker { get; set; }

        public static void LoadWorkersMetaData(WorkersMetaData workers) => _workers = workers ?? new WorkersMetaData();

        /// <summary>
        /// The workers a task can go to: a group and its members when the action names a group,
        /// otherwise every user and group.
        /// </summary>
        public static IEnumerable<AssignToWorker> GetWorkerDetails(AssignToWorker userOrGroup)
        {
            var users = _workers.Users ?? new AssignToWorkerDto[0];
            var groups = _workers.Groups ?? new AssignToWorkerDto[0];
            IEnumerable<AssignToWorkerDto> workers = users.Concat(groups);

            if (userOrGroup?.WorkerType == (int)TaskMemberTypeEnum.Group)
            {
                var members = _workers.GroupUsers?.FirstOrDefault(g => g.GroupId == userOrGroup.WorkerId)?.UserIds ?? new int[0];
                workers = groups.Where(g => g.WorkerId == userOrGroup.WorkerId).Concat(users.Where(u => members.Contains(u.WorkerId)));
            }

            return workers.Select(w => new AssignToWorker { WorkerId = w.WorkerId, WorkerName = w.WorkerName, WorkerType = w.WorkerType }).ToList();
        }

        public static bool IsOverDue(TaskDetails task) =>
            DateTime.TryParseExact(task?.DueBy, "d MMM yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out var dueBy) && dueBy < DateTime.Today;

        public static bool IsMaxResultsReached(int count) => count >= MaxResults;

        public static string GetTaskCountText(int count) => $"{count} {(count == 1 ? "task" : "tasks")}";

        /// <summary>A name as the service sends it ("Smith, Jane" or "Jane Smith") for display ("Jane Smith").</summary>
        public static string ToDisplayName(this string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return string.Empty;
            var parts = name.Split(',');
            return parts.Length == 2 ? $"{parts[1].Trim()} {parts[0].Trim()}" : name.Trim();
        }

        public static TaskInfo ConvertToTaskInfo(this MyTaskInfo task) => new TaskInfo
        {
            Id = task.TaskInstanceId,
            Worker = task.WorkerName,
            TaskProcessInstanceId = task.TaskProcessInstanceId,
            TaskName = task.TaskName
        };

        public static IEnumerable<TaskInfo> ConvertToTaskInfoList(this MyTaskInfo[] tasks) => tasks.Select(ConvertToTaskInfo).ToList();

        public static TaskDetails ConvertToTaskDetails(this GetMyTaskInstanceResponse response) => new TaskDetails(response);

        /// <summary>The comment's author is named from the users directory.</summary>
        public static TaskComment ToTaskComment(this TaskInstanceComment comment) => new TaskComment
        {
            Id = comment.Id,
            TaskInstanceId = comment.TaskInstanceId,
            TaskTitle = comment.TaskTitle,
            Text = comment.Text,
            Created = comment.Created,
            CreatorDisplayName = _workers.Users?.FirstOrDefault(u => u.WorkerId == comment.CreatorUserId)?.WorkerName.ToDisplayName()
        };
    }

    /// <summary>Whether the task list in memory is still fresh (30 minutes from its load).</summary>
    public static class TemporaryCachedTasks
    {
        private static DateTime _expires = DateTime.MinValue;

        public static bool IsCacheValid => _expires >= DateTime.Now;

        public static void FlagAsCached(int taskCount) => _expires = DateTime.Now.AddMinutes(30);

        public static void InvalidateCache() => _expires = DateTime.MinValue;
    }
}
