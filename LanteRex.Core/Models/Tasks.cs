/*
 * Models task data for display: comments, the assigned worker, full task details with their
 * actions, and plain records for instances, definitions, notes and processes. TaskDetails is built
 * from a service response. It turns the response's dates into text, its worker and creator names
 * into display names, and each response action into a TaskAction. TaskComment, TaskInfo and
 * AssignToWorker share one rule for deriving up to two initials from a name and mapping the first
 * initial to one of seven letter groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanteRex.Core.Helpers;

namespace LanteRex.Core.Models
{

    public class TaskComment
    {
        public int Id { get; set; }
        public int TaskInstanceId { get; set; }
        public string TaskTitle { get; set; }
        public string Text { get; set; }
        public string CreatorDisplayName { get; set; }
        public DateTime Created { get; set; }

        /// <summary>
        /// Takes the first letter of each of the first two space-separated words, upper-cased.
        /// Example: " mary ann smith " gives "MA", "cher" gives "C", and a blank or null name gives
        /// "X". The char from the first word joins the second word's string by string
        /// concatenation.
        /// </summary>
        public string Initials
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(CreatorDisplayName))
                {
                    var names = CreatorDisplayName.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    return (names.Length == 1) ? names[0].ToUpper().Substring(0, 1) : names[0].ToUpper()[0] + names[1].ToUpper().Substring(0, 1);
                }
                return "X";
            }
        }

        /// <summary>
        /// The 26 letters fall into seven groups by position modulo seven. For example, K is letter
        /// 10 counting A as 0, and 10 mod 7 = 3, which is the DKRY group. The fallback "X" lands in
        /// CJQX, while an initial outside A to Z, such as a digit, matches no group and yields
        /// null.
        /// </summary>
        public string ColorGroup
        {
            get
            {
                var firstLetter = Initials.Substring(0, 1);

                return new[] { "AHOV", "BIPW", "CJQX", "DKRY", "ELSZ", "FMT", "GNU" }.FirstOrDefault(g => g.Contains(firstLetter));
            }
        }

        public string DateAndTaskTitle => $"{Created:d MMM yyyy HH:mm} ({TaskTitle})";
    }
    public class TaskInfo
    {
        public int Id { get; set; }
        public string Worker { get; set; }
        public int TaskProcessInstanceId { get; set; }
        public string TaskName { get; set; }
        /// <summary>
        /// Removes the [Group] and [User] tags wherever they occur before trimming. Worker must not
        /// be null for this property or for WorkerType.
        /// </summary>
        public string WorkerName => Worker.Replace("[Group]", "").Replace("[User]", "").Trim().ToDisplayName();
        /// <summary>
        /// Checks the raw Worker prefix, so leading spaces before a tag give None.
        /// </summary>
        public TaskMemberTypeEnum WorkerType
        {
            get
            {
                if (Worker.StartsWith("[Group]")) return TaskMemberTypeEnum.Group;
                if (Worker.StartsWith("[User]")) return TaskMemberTypeEnum.User;
                else return TaskMemberTypeEnum.None;
            }
        }
        /// <summary>
        /// Uses WorkerName, so the tags are already stripped; it follows the same initials rule as
        /// TaskComment.
        /// </summary>
        public string Initials
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(WorkerName))
                {
                    var names = WorkerName.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    return (names.Length == 1) ? names[0].ToUpper().Substring(0, 1) : names[0].ToUpper()[0] + names[1].ToUpper().Substring(0, 1);
                }
                return "X";
            }
        }

        /// <summary>
        /// Uses the same seven letter groups as TaskComment.ColorGroup.
        /// </summary>
        public string ColorGroup
        {
            get
            {
                var firstLetter = Initials.Substring(0,1);

                return new[] { "AHOV", "BIPW", "CJQX", "DKRY", "ELSZ", "FMT", "GNU" }.FirstOrDefault(g => g.Contains(firstLetter));
            }
        }
    }

    public class TaskDetails
    {

        public TaskInfo TaskInfo { get; set; }
        public string Description { get; set; }
        public string Created { get; set; }
        public string DueBy { get; set; }
        public string Priority { get; set; }

        public string Creator { get; set; }
        public string ProcessName { get; set; }
        public string SupervisorName { get; set; }
        public string ErrorMessage { get; set; }
        public bool HasErrors => !string.IsNullOrWhiteSpace(ErrorMessage);
        public TaskAction[] TaskAction { get; set; }
        public List<FileItem> FileItems { get; set; }
        /// <summary>
        /// The count is 0 when FileItems is null, as it is after an error or when the response has
        /// no documents.
        /// </summary>
        public int FileItemsCount => FileItems?.Count ?? 0;

        /// <summary>
        /// Shows the first file's icon, or empty text when there are no files or the first file has
        /// no icon.
        /// </summary>
        public string FileItemsIcon => FileItems?.FirstOrDefault()?.Icon ?? string.Empty;
        public string DueByHeader { get; set; }

        public TaskDetails(LanteRex.MobileService.Shared.Response.GetMyTaskInstanceResponse response)
        {
            //Manage Errors
            ErrorMessage = response.ErrorMessage;
            // With an error, the constructor stops here and every other member keeps its default,
            // so FileItems and TaskAction are both null.
            if (HasErrors) return;

            this.TaskInfo = response.TaskInfo.ConvertToTaskInfo();
            Description = string.IsNullOrWhiteSpace(response.Description) ? string.Empty : response.Description.Trim();
            // The pattern d MMM yyyy gives the day without a leading zero, the short month name
            // and a four-digit year, using the current culture.
            Created = response.Created.ToString("d MMM yyyy");
            Creator = response.Creator.ToDisplayName();
            SupervisorName = response.Supervisor.ToDisplayName();
            // A missing due date becomes empty text, which also leaves DueByHeader empty.
            // Otherwise the header is "Due - " followed by the same text.
            DueBy = response.DueBy?.ToString("d MMM yyyy") ?? string.Empty;
            ProcessName = response.ProcessName;
            Priority = response.Priority;
            DueByHeader = string.IsNullOrWhiteSpace(DueBy) ? string.Empty : "Due - " + DueBy;
            FileItems = response.Documents?.ConvertToFileItems().ToList();
            
            // TaskActions must be non-null. Each action takes its TaskInstanceId from the
            // response's TaskInfo, starts with empty Comments, and casts its numeric prompt kind
            // to PromptKindEnum.
            TaskAction = response.TaskActions.Select(a => new TaskAction
            {
                AssignTo = new AssignToWorker { WorkerId = a.AssignTo.WorkerId, WorkerName = a.AssignTo.WorkerName, WorkerType = a.AssignTo.WorkerType },
                Comments = string.Empty,
                DueBy = a.DueBy,
                IsActionSupported = a.IsActionSupported,
                IsReasonRequired = a.IsReasonRequired,
                Reasons = a.Reasons,
                PromptKindEnum = (PromptKindEnum)a.PromptKindEnum,
                PromptMessage = a.PromptMessage,
                ShowStartTaskInstanceWindow = a.ShowStartTaskInstanceWindow,
                NewTaskDueBy = a.NewTaskDueBy,
                NewTaskPriority = a.NewTaskPriority,
                Name = a.Name,
                Priority = a.Priority,
                TaskActionId = a.TaskActionId,
                TaskInstanceId = response.TaskInfo.TaskInstanceId,
                TaskToStartId = a.TaskToStartId,
                NewTaskWorkerMustBeChosenFromGroup = a.NewTaskWorkerMustBeChosenFromGroup
            }).ToArray();
        }
    }

    /// <summary>
    /// One choice a user can take on a task, with its prompt, its reasons and the settings for
    /// starting a follow-up task.
    /// </summary>
    public class TaskAction
    {
        public int TaskInstanceId { get; set; }
        public int TaskActionId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// True only for a positive TaskToStartId; zero or a negative value means no new task.
        /// </summary>
        public bool StartANewTask => TaskToStartId > 0;
        public int TaskToStartId { get; set; }
        public DateTime? DueBy { get; set; }
        public AssignToWorker AssignTo { get; set; }

        public string Priority { get; set; }

        public string Comments { get; set; }

        public bool IsActionSupported { get; set; }

        public PromptKindEnum PromptKindEnum { get; set; }

        public string PromptMessage { get; set; }

        public bool IsReasonRequired { get; set; }

        public string[] Reasons { get; set; }

        /// <summary>
        /// The TaskDetails constructor does not set this, so it starts null.
        /// </summary>
        public string SelectedReason { get; set; }

        //Task Start Info

        public bool ShowStartTaskInstanceWindow { get; set; }
        public string NewTaskPriority { get; set; }
        public DateTime? NewTaskDueBy { get; set; }
        public bool NewTaskWorkerMustBeChosenFromGroup { get; set; }

    }

    public class AssignToWorker
    {
        public int WorkerType { get; set; }

        public string WorkerName { get; set; }

        public int WorkerId { get; set; }

        public bool IsSelected { get; set; }
        /// <summary>
        /// Uses the same initials rule as TaskComment, applied to WorkerName.
        /// </summary>
        public string Initials
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(WorkerName))
                {
                    var names = WorkerName.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    return (names.Length == 1) ? names[0].ToUpper().Substring(0, 1) : names[0].ToUpper()[0] + names[1].ToUpper().Substring(0, 1);
                }
                return "X";
            }
        }
        /// <summary>
        /// Uses the same grouping as TaskComment.ColorGroup.
        /// </summary>
        public string ColorGroup
        {
            get
            {
                var firstLetter = Initials.Substring(0, 1);

                return new[] { "AHOV", "BIPW", "CJQX", "DKRY", "ELSZ", "FMT", "GNU" }.FirstOrDefault(g => g.Contains(firstLetter));
            }
        }
    }

    /// <summary>
    /// Plain record linking a task instance to its process instances, its notes and its document
    /// ids with their display order.
    /// </summary>
    public class TaskInstance
    {

        public int TaskInstanceId { get; set; }

        public int TaskId { get; set; }

        public TaskProcessInstance[] TaskProcessInstances { get; set; }

        public TaskInstanceNote[] TaskInstanceNotes { get; set; }

        public TaskInstanceDocuments[] TaskInstanceDocuments { get; set; }
    }

    public class TaskInstanceDocuments
    {
        public int FileId { get; set; }

        public int DisplayOrder { get; set; }

    }

    public class TaskDefinition
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public TaskProcess TaskProcess { get; set; }
    }

    public class TaskInstanceNote
    {

        public int Id { get; set; }

        public string Text { get; set; }

        public int CreatorId { get; set; }

        public DateTime Created { get; set; }
    }

    public class TaskProcess
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool IsDeleted { get; set; }

        public int Warning { get; set; }

        public int AlertAge { get; set; }

        public TaskProcessInstance[] TaskProcessInstance { get; set; }
    }

    public class TaskProcessInstance
    {
        public int Id { get; set; }

        public DateTime Started { get; set; }

        public int CompletedTaskInstanceId { get; set; }
    }
}
