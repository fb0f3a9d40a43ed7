// Part of the stand-in service: its data, read from Seed/seed.json beside the program. Dates in the
// seed are days before now, so every modified-date option of the search narrows differently.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanteRex.MobileService.Shared.Model;
using LanteRex.MobileService.Shared.Request;
using LanteRex.MobileService.Shared.Response;
using Newtonsoft.Json;

namespace LanteRex.MobileService
{
    public class Person
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        /// <summary>The name as the service shows it: "Smith, Jane".</summary>
        public string Name => $"{LastName}, {FirstName}";
    }

    public class Group
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int[] Members { get; set; }
    }

    /// <summary>A user's or a group's intray folder, with who may open it and who may add to it.</summary>
    public class Intray
    {
        public int FolderId { get; set; }
        public IntrayType Type { get; set; }
        public int OwnerId { get; set; }
        public string Name { get; set; }
        public int[] Viewers { get; set; }
        public int[] Contributors { get; set; }
    }

    /// <summary>A document as listed, with its bytes; version 0 is an unfiled intray document.</summary>
    public class Document : FileItemDto
    {
        [JsonIgnore] public byte[] Content { get; set; }
        public string File { get; set; }
        public bool ShouldSerializeFile() => false;
        [JsonProperty("daysAgo")] public double DaysAgo { set => Date = DateTime.Now.AddDays(-value); }
        [JsonProperty("enteredDaysAgo")] public double EnteredDaysAgo { set => EntryDate = DateTime.Now.AddDays(-value); }
    }

    public class View
    {
        public int UserId { get; set; }
        public int FileId { get; set; }
        public DateTime When { get; set; }
        public double DaysAgo { set => When = DateTime.Now.AddDays(-value); }
    }

    /// <summary>An index value a user recently used, from a viewed document or a search.</summary>
    public class IndexUse : KeyIndexValue
    {
        public int UserId { get; set; }
        [JsonProperty("daysAgo")] public double DaysAgo { set => LastUsedDate = DateTime.Now.AddDays(-value); }
    }

    public class TaskProcess
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int SupervisorId { get; set; }
        public List<TaskStep> Tasks { get; set; }
    }

    public class TaskStep
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<StepAction> Actions { get; set; }
    }

    /// <summary>An action of a task step; the defaults are those of a plain supported action.</summary>
    public class StepAction : TaskActionsDto
    {
        public StepAction()
        {
            IsActionSupported = true;
            Reasons = new string[0];
            PromptMessage = string.Empty;
            Priority = NewTaskPriority = "Normal";
            AssignTo = new AssignToWorkerDto { WorkerId = -1, WorkerName = string.Empty };
        }

        [JsonProperty("newTaskDueInDays")] public int NewTaskDueInDays { set => NewTaskDueBy = DateTime.Today.AddDays(value); }
    }

    public class ProcessInstance
    {
        public int Id { get; set; }
        public int ProcessId { get; set; }
        public int[] Documents { get; set; }
        public List<Comment> Comments { get; set; }
    }

    public class Comment : TaskInstanceComment
    {
        [JsonProperty("daysAgo")] public double DaysAgo { set => Created = DateTime.Now.AddDays(-value); }
    }

    public class TaskInstance
    {
        public int Id { get; set; }
        public int ProcessInstanceId { get; set; }
        public int TaskId { get; set; }
        public int WorkerType { get; set; }
        public int WorkerId { get; set; }
        public string Priority { get; set; }
        public string Description { get; set; }
        public int StartedById { get; set; }
        public DateTime Started { get; set; }
        public DateTime? DueBy { get; set; }
        public bool Done { get; set; }
        public double StartedDaysAgo { set => Started = DateTime.Now.AddDays(-value); }
        public int? DueInDays { set => DueBy = value.HasValue ? DateTime.Today.AddDays(value.Value) : (DateTime?)null; }
    }

    /// <summary>An upload slot: the key prefix its object goes under, and the document it became.</summary>
    public class Upload
    {
        public int UserId { get; set; }
        public string Prefix { get; set; }
        public int FileId { get; set; }
    }

    /// <summary>Who calls: the LanteRex user, its mobile (sign-in) user name and its identity-pool id.</summary>
    public class Caller
    {
        public Person User { get; set; }
        public string MobileUser { get; set; }
        public string IdentityId { get; set; }
    }

    public partial class CabinetData
    {
        public int PhoneUserId { get; set; }
        public List<Person> Users { get; set; }
        public List<Group> Groups { get; set; }
        public List<Cabinet> Cabinets { get; set; }
        public List<FolderIndexes> Indexes { get; set; }
        public List<Intray> Intrays { get; set; }
        public List<Document> Documents { get; set; }
        public List<View> Views { get; set; }
        public List<IndexUse> IndexUses { get; set; }
        public List<TaskProcess> Processes { get; set; }
        public List<ProcessInstance> ProcessInstances { get; set; }
        public List<TaskInstance> TaskInstances { get; set; }

        /// <summary>The devices paired, by mobile user.</summary>
        public Dictionary<string, PutDeviceInfoRequest> Devices { get; } = new Dictionary<string, PutDeviceInfoRequest>();

        public Dictionary<string, Upload> Uploads { get; } = new Dictionary<string, Upload>();

        public static CabinetData Load(string seedDir, ObjectStore store)
        {
            var data = JsonConvert.DeserializeObject<CabinetData>(System.IO.File.ReadAllText(Path.Combine(seedDir, "seed.json")));
            data._store = store;
            foreach (var d in data.Documents)
            {
                d.Content = System.IO.File.ReadAllBytes(Path.Combine(seedDir, "files", d.File));
                d.FileSize = d.Content.Length;
                d.Extension = Path.GetExtension(d.File);
                d.Level01Name = data.Cabinets.FirstOrDefault(c => c.Id == d.Level01Id)?.Name;
            }
            foreach (var a in data.Processes.SelectMany(p => p.Tasks).SelectMany(t => t.Actions))
                a.AssignTo.WorkerName = data.WorkerName(a.AssignTo.WorkerType, a.AssignTo.WorkerId) ?? string.Empty;
            return data;
        }
    }
}
