/*
 * Shows alerts on the app's root page, whichever page that currently is.
 */
using System.Threading.Tasks;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;
using Xamarin.Forms;

namespace LanteRex.Services
{
    /// <summary>Alerts through the current page's DisplayAlert.</summary>
    public class NotificationService : INotificationService
    {
        private static Page CurrentPage => Application.Current.MainPage;

        /// <summary>
        /// Posted to the main thread and not awaited, so any thread may call it.
        /// </summary>
        public void DisplayAlert(string title, string mesg, string cancelLabel) =>
            Device.BeginInvokeOnMainThread(() => CurrentPage.DisplayAlert(title, mesg, cancelLabel));

        /// <summary>
        /// Runs on the caller's thread; the task yields true when accept is tapped.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string mesg, string acceptLabel, string cancelLabel) =>
            CurrentPage.DisplayAlert(title, mesg, acceptLabel, cancelLabel);

        public void DisplayAlert(Result result) => DisplayAlert("LanteRex", result.ErrorMessage, "OK");
    }
}
