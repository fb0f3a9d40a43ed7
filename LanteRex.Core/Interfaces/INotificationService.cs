/*
 * Declares three alert overloads: a fire-and-forget one, an awaitable two-button one returning a
 * bool, and one taking a Result.
 */
#region Imports

using LanteRex.Core.Models;

#endregion

namespace LanteRex.Core.Interfaces
{
    public interface INotificationService
    {
        void DisplayAlert(string title, string mesg, string cancelLabel);
        System.Threading.Tasks.Task<bool> DisplayAlert(string title, string mesg, string acceptLabel, string cancelLabel);
        void DisplayAlert(Result result);
    }
}
