/*
 * Walks the Tasks tab through a scripted device paired with its own service. Tests read and change
 * the service's seeded task and process instances to set up and confirm each case. They list
 * tasks, open task 601's details and files, and run its actions: one that starts a new task for a
 * chosen worker, one with a yes-or-no prompt and a reason list, an unsupported one and one the
 * service refuses. A finished action leaves two tasks listed, and the service's data then shows
 * what the action sent.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LanteRex.MobileService;
using Xunit;

namespace LanteRex.Tests
{
    /// <summary>The Tasks tab against the stand-in service, whose seed gives jsmith tasks 601 and 603 and her group task 602.</summary>
    public class TaskTests
    {
        /// <summary>
        /// Single throws unless exactly one instance has the id. The returned instance is the
        /// seeded one itself, so setting its fields changes what the service serves.
        /// </summary>
        private static TaskInstance Task(CabinetService service, int id)
        {
            lock (service.Data)
                return service.Data.TaskInstances.Single(t => t.Id == id);
        }

        /// <summary>Opens the first "Review invoice" (task 601) and its action list.</summary>
        private static void OpenActions(AndroidDevice device)
        {
            device.Send("tap Tasks");
            device.WaitFor("3 tasks");
            device.Send("tap Review invoice");
            device.WaitFor("[Action]");
            device.Send("tap Action");
            device.WaitFor("> Escalate");
        }

        [Fact]
        public async Task TheTasksTabListsTheCallersTasksAndARefreshWithNoneLeftSaysSo()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);

            device.Send("tap Tasks");
            // Each row gives initials, task name and assignee, and the group task shows the
            // group's initial and name.
            device.WaitFor("> JS | Review invoice | Jane Smith\n> A | Pay invoice | Accounts\n> JS | Review invoice | Jane Smith\n3 tasks");
            lock (service.Data)
                service.Data.TaskInstances.ForEach(t => t.Done = true);
            device.Send("refresh");
            device.WaitFor("No tasks to display");
        }

        [Fact]
        public async Task ATasksDetailsShowItsFieldsKeyIndexesAndCommentsAndItsFilesOpen()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            // Set before pairing, a due date two days back makes the details show Overdue.
            Task(service, 601).DueBy = DateTime.Today.AddDays(-2);
            using var device = await AndroidDevice.PairedAsync(service);
            // The Reference key index for Clients is what puts INV-1001 under KEY INDEXES in the
            // details.
            device.ChoosePreference("Key Indexes", "Clients", "Reference");

            device.Send("tap Tasks");
            device.WaitFor("3 tasks");
            device.Send("tap Review invoice");
            device.WaitFor($"Due - {DateTime.Today.AddDays(-2):d MMM yyyy}\nOverdue\nCheck the totals against the order.\nPriority: High");
            device.WaitFor("Creator: Bob Jones\nProcess: Invoice approval\nSupervisor: Bob Jones\n[Action]\n[Files (1)]\nKEY INDEXES\nINV-1001");
            device.WaitFor("Supplier asked for payment this month.");
            device.Send("tap Files (1)");
            device.WaitFor("1 file");
            device.Send("tap Acme Ltd - Invoice INV-1001");
            device.WaitFor("opened in another app: content://com.LanteRex.provider/files/1001-1.pdf");
        }

        [Fact]
        public async Task AnActionThatStartsATaskSendsTheFormAndTheNewTaskGoesToTheChosenWorker()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            OpenActions(device);

            device.Send("tap Approve");
            // Done stays disabled until a worker is chosen.
            device.WaitFor("[Done] (disabled)");
            device.Send("tap Select worker");
            device.WaitFor("## GROUPS\n> A | Accounts\n## USERS\n> SJ | Smith, Jane\n> JB | Jones, Bob\n");
            device.Send("tap Jones, Bob");
            device.WaitFor("ASSIGN TO\nJones, Bob");
            device.Send("pick High");
            device.Send("date 2030-01-31");
            device.Send("type Please pay");
            device.Send("tap Done");
            // Two tasks remain because 601 is done once the action is sent.
            device.WaitFor("2 tasks");

            Assert.True(Task(service, 601).Done);
            var started = Task(service, 605);
            // Comparing one tuple reports every differing field at once. DueBy's Date drops the
            // time, and a missing due date fails the comparison.
            Assert.Equal((12, 1, 8, "High", new DateTime(2030, 1, 31), "Please pay"),
                (started.TaskId, started.WorkerType, started.WorkerId, started.Priority, started.DueBy?.Date, started.Description));
        }

        [Fact]
        public async Task AnActionWithAPromptIsKeptOnNoAndSentWithThePickedReasonOnYes()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            OpenActions(device);

            device.Send("tap Reject");
            device.WaitFor("! Question: Reject this invoice? [Yes] [No]");
            device.Send("answer No");
            // Answering No returns to the action list, and 601 stays open.
            device.WaitFor("> Escalate");
            Assert.False(Task(service, 601).Done);

            device.Send("tap Reject");
            device.WaitFor("[Yes] [No]");
            device.Send("answer Yes");
            device.WaitFor("> Wrong amount\n> Duplicate\n> Not ours");
            device.Send("tap Duplicate");
            device.WaitFor("2 tasks");
            lock (service.Data)
                Assert.Contains(service.Data.ProcessInstances.Single(p => p.Id == 501).Comments, c => c.Text == "Duplicate");
        }

        [Fact]
        public async Task AnUnsupportedActionSendsNothingAndARefusedOneShowsTheServicesMessageAndReloadsTheList()
        {
            await using var service = await CabinetService.StartAsync(0, AndroidDevice.NewFolder());
            using var device = await AndroidDevice.PairedAsync(service);
            OpenActions(device);

            device.Send("tap Escalate");
            device.WaitFor("This Task Action is not yet supported by LanteRex Go.");
            device.Send("answer OK");
            // Marking 601 done on the service makes the next action refused.
            Task(service, 601).Done = true;
            device.Send("tap Query");
            device.WaitFor("queried with the supplier. [OK] [Cancel]");
            device.Send("answer OK");
            // The refusal's text is shown, and once it is dismissed the reloaded list no longer
            // has 601.
            device.WaitFor("This task has already been actioned or is no longer assigned to you.");
            device.Send("answer OK");
            device.WaitFor("2 tasks");
        }
    }
}
