// Part of the stand-in service: the routes of the Mobile Cabinet Service over its data. Business
// errors go back inside the reply DTOs, as the client reads them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LanteRex.MobileService.Shared.Model;
using LanteRex.MobileService.Shared.Request;
using LanteRex.MobileService.Shared.Response;
using Newtonsoft.Json.Linq;

namespace LanteRex.MobileService
{
    public partial class CabinetData
    {
        public const string ServerVersion = "4.4.1.238";
        private const int MaxSearchResults = 100, MaxRecentDocuments = 50, MaxComments = 50, MaxTasks = 100;

        private ObjectStore _store;

        /// <summary>The SEARCH arguments: the client's search request, read case-insensitively.</summary>
        public class SearchArgs
        {
            public Cabinet Cabinet { get; set; }
            public string Keyword { get; set; }
            public int IndexNn { get; set; }
            public string IndexValue { get; set; }
            public string SearchTermOperator { get; set; }
            public string FromDate { get; set; }
            public string ToDate { get; set; }
        }

        public SessionInfo SessionInfo(Person user) => new SessionInfo
        {
            ServerVersion = ServerVersion, FirstName = user.FirstName, LastName = user.LastName, UserName = user.UserName,
            UserId = user.Id, SiteId = 1, IsTasksLicensed = 1
        };

        /// <summary>The reply payload of "METHOD ROUTE", or null for a route the service does not have or a call it refuses.</summary>
        public object Handle(string call, JObject args, Caller caller)
        {
            var user = caller.User;
            switch (call)
            {
                case "GET DOCUMENT": return Document(args.ToObject<GetDocumentRequest>(), caller);
                case "GET RECENTDOCUMENTS": return new GetFileItemsResponse { Files = RecentDocuments(user) };
                case "GET INTRAYDOCUMENTS": return IntrayDocuments(args.ToObject<GetIntrayContentRequest>(), user);
                case "GET GROUPINTRAYS": return new GetOtherIntraysResponse { IntraysProfiles = OtherIntrays(user) };
                case "GET FOLDERS": return new GetFoldersRequest { Cabinets = Cabinets, FolderIndexes = Indexes };
                case "GET SEARCH": return new GetSearchResultsResponse { SearchResults = Search(args.ToObject<SearchArgs>(), user) };
                case "GET RECENTINDEXES": return RecentIndexes(args.ToObject<GetRecentIndexesRequest>(), user);
                case "GET TASKS":
                    return args.GetValue("taskInstanceId", StringComparison.OrdinalIgnoreCase) == null
                        ? Tasks(user) : (object)TaskDetails(args.ToObject<GetTaskDetailsRequest>().TaskInstanceId, user);
                case "GET TASKCOMMENTS": return Comments(args.ToObject<GetTaskCommentsRequest>().TaskProcessInstanceId);
                case "GET UPLOADSTATUS": return UploadStatus(args.ToObject<DocumentUploadStatusRequest>().UploadId, caller);
                case "PUT DEVICEINFO":
                    Devices[caller.MobileUser] = args.ToObject<PutDeviceInfoRequest>();
                    return new ApiResponseResult { Success = true };
                case "PUT SIGNOUT": return new ApiResponseResult { Success = Devices.Remove(caller.MobileUser) };
                case "PUT MOVETOINTRAY": return Move(args.ToObject<PutMoveToIntrayRequest>(), user);
                case "PUT TASKACTION": return TaskAction(args.ToObject<TaskActionRequest>(), user);
                case "POST UPLOADS": return NewUpload(caller);
                default: return null;
            }
        }

        public Document Find(int fileId) => Documents.FirstOrDefault(d => d.FileId == fileId);

        private bool CanView(Person user, Document d) =>
            d.Version > 0 || Intrays.Any(i => i.FolderId == d.FolderId && i.Viewers.Contains(user.Id));

        public string WorkerName(int workerType, int workerId) => workerType == 1
            ? Users.FirstOrDefault(u => u.Id == workerId)?.Name
            : workerType == 2 ? Groups.FirstOrDefault(g => g.Id == workerId)?.Name : null;

        /// <summary>Stages the document under a one-shot key of the caller's identity and records the view.</summary>
        private object Document(GetDocumentRequest request, Caller caller)
        {
            var d = Documents.FirstOrDefault(x => x.FileId == request.FileId && x.Version == request.Version);
            string error = null;
            if (d == null) error = "Empty dataset";
            else if (!CanView(caller.User, d)) error = "You do not have permission to view this document.";
            else if (request.CognitoIdentitySub != caller.IdentityId) error = "The document cannot be sent to this identity.";
            if (error != null) return new { s3BucketName = (string)null, fileTitle = (string)null, errorMessage = error };

            var key = $"{caller.IdentityId}/{Guid.NewGuid():N}/{d.FileName}";
            _store.Put(ObjectStore.DownloadsBucket, key, d.Content, null);
            Views.Add(new View { UserId = caller.User.Id, FileId = d.FileId, When = DateTime.Now });
            foreach (var index in Indexes.Where(i => i.FolderId == d.Level01Id && d.Indices.ContainsKey(i.IndexNn)))
                UseIndex(caller.User, d.Level01Id, index.Index, d.Indices[index.IndexNn]);
            return new { s3BucketName = ObjectStore.DownloadsBucket, fileTitle = key, errorMessage = (string)null };
        }

        private FileItemDto[] RecentDocuments(Person user) => Views.Where(v => v.UserId == user.Id)
            .OrderByDescending(v => v.When).Select(v => Find(v.FileId))
            .Where(d => d != null && CanView(user, d)).Distinct().Take(MaxRecentDocuments).ToArray<FileItemDto>();

        private GetFileItemsResponse IntrayDocuments(GetIntrayContentRequest request, Person user)
        {
            var intray = request.IntrayId == -1 || request.IntrayType == "MYINTRAY"
                ? Intrays.FirstOrDefault(i => i.Type == IntrayType.UserIntray && i.OwnerId == user.Id)
                : Intrays.FirstOrDefault(i => i.OwnerId == request.IntrayId &&
                                              i.Type == (request.IntrayType == "GROUPINTRAY" ? IntrayType.GroupIntray : IntrayType.UserIntray));
            var files = intray == null || !intray.Viewers.Contains(user.Id)
                ? new FileItemDto[0]
                : Documents.Where(d => d.Version == 0 && d.FolderId == intray.FolderId).OrderByDescending(d => d.Date).ToArray<FileItemDto>();
            return new GetFileItemsResponse { IntrayName = intray?.Name, Files = files };
        }

        private OtherIntray[] OtherIntrays(Person user) => Intrays
            .Where(i => i.Viewers.Contains(user.Id) || i.Contributors.Contains(user.Id))
            .Select(i => new OtherIntray
            {
                Id = i.OwnerId, Name = i.Name, IntrayType = i.Type, IntrayFolderId = i.FolderId, CanView = i.Viewers.Contains(user.Id)
            }).ToArray();

        private FileItemDto[] Search(SearchArgs args, Person user)
        {
            var found = Documents.Where(d => d.Version > 0 && d.Level01Id == args.Cabinet?.Id);
            if (args.IndexNn > 0 && !string.IsNullOrWhiteSpace(args.IndexValue))
            {
                found = found.Where(d => Matches(d.Indices.GetValueOrDefault($"Index{args.IndexNn:00}"), args.IndexValue, args.SearchTermOperator));
                if (args.SearchTermOperator == null || args.SearchTermOperator == "eq") UseIndex(user, args.Cabinet.Id, args.IndexNn, args.IndexValue);
            }
            if (!string.IsNullOrWhiteSpace(args.Keyword))
                found = found.Where(d => d.Indices.Values.Append(d.Value).Append(d.OriginalFileName).Any(v => Matches(v, args.Keyword.Trim(), "cn")));
            var from = ParseDate(args.FromDate);
            var to = ParseDate(args.ToDate);
            if (from != null) found = found.Where(d => d.Date.Date >= from);
            if (to != null) found = found.Where(d => d.Date.Date <= to);
            return found.OrderByDescending(d => d.Date).Take(MaxSearchResults).ToArray<FileItemDto>();
        }

        private static bool Matches(string value, string term, string op)
        {
            if (value == null) return false;
            switch (op)
            {
                case "cn": return value.Contains(term, StringComparison.OrdinalIgnoreCase);
                case "sw": return value.StartsWith(term, StringComparison.OrdinalIgnoreCase);
                case "ew": return value.EndsWith(term, StringComparison.OrdinalIgnoreCase);
                default: return value.Equals(term, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>A date "yyyy-MM-dd" (or any invariant date); blank or unreadable means no bound.</summary>
        private static DateTime? ParseDate(string text) =>
            DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ||
            DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                ? date.Date : (DateTime?)null;

        private void UseIndex(Person user, int folderId, int index, string value)
        {
            IndexUses.RemoveAll(u => u.UserId == user.Id && u.FolderId == folderId && u.IndexNumber == index && u.IndexValue == value);
            IndexUses.Add(new IndexUse { UserId = user.Id, FolderId = folderId, IndexNumber = index, IndexValue = value, LastUsedDate = DateTime.Now });
        }

        private GetRecentIndexesResponse RecentIndexes(GetRecentIndexesRequest request, Person user) => new GetRecentIndexesResponse
        {
            KeyIndexValues = IndexUses.Where(u => u.UserId == user.Id && u.FolderId == request.FolderId && u.IndexNumber == request.IndexNn)
                .OrderByDescending(u => u.LastUsedDate)
                .Select(u => new KeyIndexValue { FolderId = u.FolderId, IndexNumber = u.IndexNumber, IndexValue = u.IndexValue, LastUsedDate = u.LastUsedDate })
                .ToArray()
        };

        private ApiResponseResult Move(PutMoveToIntrayRequest request, Person user)
        {
            var d = Documents.FirstOrDefault(x => x.FileId == request.FileId && x.Version == 0);
            var target = Intrays.FirstOrDefault(i => i.FolderId == request.IntrayFolderId);
            if (d == null || !CanView(user, d))
                return new ApiResponseResult { ErrorMessage = "The document is no longer in an intray you can see." };
            if (target == null || !target.Contributors.Contains(user.Id))
                return new ApiResponseResult { ErrorMessage = "You cannot add documents to that intray." };
            d.FolderId = target.FolderId;
            d.Date = DateTime.Now;
            return new ApiResponseResult { Success = true };
        }

        /// <summary>An upload slot, refused (no reply) to a caller who may add to no intray.</summary>
        private object NewUpload(Caller caller)
        {
            if (!Intrays.Any(i => i.Contributors.Contains(caller.User.Id))) return null;
            var id = Guid.NewGuid().ToString("N");
            var upload = Uploads[id] = new Upload { UserId = caller.User.Id, Prefix = $"{caller.IdentityId}/{id}/" };
            return new { s3KeyPrefix = upload.Prefix, s3BucketName = ObjectStore.UploadsBucket, uploadId = id };
        }

        /// <summary>
        /// Ingests the uploaded object into the intray its tag names, once, when its cognitoUserId tag names
        /// the caller's mobile user; later calls answer the same.
        /// </summary>
        private DocumentUploadResponse UploadStatus(string uploadId, Caller caller)
        {
            var user = caller.User;
            var reply = new DocumentUploadResponse { UploadId = uploadId };
            if (uploadId == null || !Uploads.TryGetValue(uploadId, out var upload) || upload.UserId != user.Id) return reply;
            if (upload.FileId == 0)
            {
                var (key, stored) = _store.First(ObjectStore.UploadsBucket, upload.Prefix);
                if (stored == null || stored.Tags.GetValueOrDefault("cognitoUserId") != caller.MobileUser) return reply;
                var intray = Intrays.FirstOrDefault(i => stored.Tags.TryGetValue("intray", out var folder) && folder == i.FolderId.ToString());
                if (intray == null || !intray.Contributors.Contains(user.Id))
                {
                    reply.UploadStatus = DocumentUploadStatus.FailedToAddToIntray;
                    reply.ErrorMessage = "The selected Intray is unavailable.";
                    return reply;
                }
                var name = key.Substring(upload.Prefix.Length);
                upload.FileId = Documents.Max(d => d.FileId) + 1;
                Documents.Add(new Document
                {
                    FileId = upload.FileId, Extension = Path.GetExtension(name), Value = Path.GetFileNameWithoutExtension(name),
                    OriginalFileName = name, Date = DateTime.Now, EntryDate = DateTime.Now, FolderId = intray.FolderId,
                    Content = stored.Content, FileSize = stored.Content.Length
                });
                _store.Delete(ObjectStore.UploadsBucket, key);
            }
            reply.FileId = upload.FileId;
            reply.UploadStatus = DocumentUploadStatus.SuccessfullyAdded;
            return reply;
        }

        private bool IsAssignedTo(TaskInstance task, Person user) => !task.Done &&
            (task.WorkerType == 1 ? task.WorkerId == user.Id
                : task.WorkerType == 2 && Groups.Any(g => g.Id == task.WorkerId && g.Members.Contains(user.Id)));

        private TaskStep Step(int taskId) => Processes.SelectMany(p => p.Tasks).First(t => t.Id == taskId);

        private MyTaskInfo Info(TaskInstance task) => new MyTaskInfo
        {
            TaskInstanceId = task.Id, TaskProcessInstanceId = task.ProcessInstanceId, TaskId = task.TaskId, TaskName = Step(task.TaskId).Name,
            WorkerName = $"[{(task.WorkerType == 1 ? "User" : "Group")}] {WorkerName(task.WorkerType, task.WorkerId)}"
        };

        private GetTasksResponse Tasks(Person user) => new GetTasksResponse
        {
            MyTasks = TaskInstances.Where(t => IsAssignedTo(t, user)).Take(MaxTasks).Select(Info).ToArray(),
            WorkersMetaData = new WorkersMetaData
            {
                Users = Users.Select(u => new AssignToWorkerDto { WorkerType = 1, WorkerId = u.Id, WorkerName = u.Name }).ToArray(),
                Groups = Groups.Select(g => new AssignToWorkerDto { WorkerType = 2, WorkerId = g.Id, WorkerName = g.Name }).ToArray(),
                GroupUsers = Groups.Select(g => new GroupUsers { GroupId = g.Id, UserIds = g.Members }).ToArray()
            }
        };

        private GetMyTaskInstanceResponse TaskDetails(int taskInstanceId, Person user)
        {
            var task = TaskInstances.FirstOrDefault(t => t.Id == taskInstanceId);
            if (task == null || !IsAssignedTo(task, user))
                return new GetMyTaskInstanceResponse { ErrorMessage = "This task is no longer assigned to you." };
            var instance = ProcessInstances.First(p => p.Id == task.ProcessInstanceId);
            var process = Processes.First(p => p.Id == instance.ProcessId);
            return new GetMyTaskInstanceResponse
            {
                TaskInfo = Info(task), TaskActions = Step(task.TaskId).Actions.ToArray<TaskActionsDto>(), Description = task.Description,
                DueBy = task.DueBy, Created = task.Started, ProcessName = process.Name, Priority = task.Priority,
                Creator = WorkerName(1, task.StartedById), Supervisor = WorkerName(1, process.SupervisorId),
                Documents = instance.Documents.Select(Find).Where(d => d != null).ToArray<FileItemDto>()
            };
        }

        private TaskInstanceCommentsResponse Comments(int processInstanceId)
        {
            var comments = ProcessInstances.FirstOrDefault(p => p.Id == processInstanceId)?.Comments;
            if (comments == null)
                return new TaskInstanceCommentsResponse { ErrorMessage = "Failed to retrieve comments", TaskInstanceComments = new TaskInstanceComment[0] };
            return new TaskInstanceCommentsResponse
            {
                IsSuccessful = true, IsMaxReached = comments.Count > MaxComments,
                TaskInstanceComments = comments.OrderByDescending(c => c.Created).Take(MaxComments).ToArray<TaskInstanceComment>()
            };
        }

        /// <summary>Completes the task, keeps the reason and comment, and starts the follow-on task for the chosen worker.</summary>
        private TaskActionResponse TaskAction(TaskActionRequest request, Person user)
        {
            var task = TaskInstances.FirstOrDefault(t => t.Id == request.TaskInstanceId);
            if (task == null || !IsAssignedTo(task, user))
                return Refuse("This task has already been actioned or is no longer assigned to you.", true);
            var step = Step(task.TaskId);
            var action = step.Actions.FirstOrDefault(a => a.TaskActionId == request.TaskActionId);
            if (action == null || !action.IsActionSupported) return Refuse("This action cannot be taken on this task.");
            if (action.IsReasonRequired && action.Reasons.Length > 0 && !action.Reasons.Contains(request.Reason))
                return Refuse("Please choose one of the reasons for this action.");

            var chosen = request.WorkerId > 0;
            var workerType = chosen ? request.WorkerType : action.AssignTo.WorkerType;
            var workerId = chosen ? request.WorkerId : action.AssignTo.WorkerId;
            if (action.TaskToStartId > 0)
            {
                if (WorkerName(workerType, workerId) == null) return Refuse("Please choose who the new task is for.");
                var group = action.AssignTo;
                if (action.NewTaskWorkerMustBeChosenFromGroup && !(workerType == group.WorkerType && workerId == group.WorkerId) &&
                    !(workerType == 1 && Groups.Any(g => g.Id == group.WorkerId && g.Members.Contains(workerId))))
                    return Refuse($"Please choose a worker from {group.WorkerName}.");
            }

            task.Done = true;
            var text = string.Join(" - ", new[] { request.Reason, request.Comment }.Where(s => !string.IsNullOrWhiteSpace(s)));
            if (text.Length > 0)
                ProcessInstances.First(p => p.Id == task.ProcessInstanceId).Comments.Add(new Comment
                {
                    Id = ProcessInstances.SelectMany(p => p.Comments).Select(c => c.Id).DefaultIfEmpty().Max() + 1,
                    TaskInstanceId = task.Id, TaskTitle = step.Name, Text = text, CreatorUserId = user.Id, Created = DateTime.Now
                });
            if (action.TaskToStartId > 0)
                TaskInstances.Add(new TaskInstance
                {
                    Id = TaskInstances.Max(t => t.Id) + 1, ProcessInstanceId = task.ProcessInstanceId, TaskId = action.TaskToStartId,
                    WorkerType = workerType, WorkerId = workerId, Priority = request.Priority ?? action.NewTaskPriority,
                    DueBy = request.DueBy ?? action.NewTaskDueBy, Description = request.Comment, StartedById = user.Id, Started = DateTime.Now
                });
            return new TaskActionResponse { IsSuccessful = true, RequiresListRefresh = true };
        }

        private static TaskActionResponse Refuse(string message, bool listIsStale = false) =>
            new TaskActionResponse { ErrorMessage = message, RequiresListRefresh = listIsStale };
    }
}
