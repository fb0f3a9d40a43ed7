using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using LanteRex.Core.Interfaces;
using LanteRex.Core.Models;

namespace LanteRex
{
    public static class ResultExtensions
    {
        /// <summary>Shows a failed result to the user; a cancelled task has no message and stays silent.</summary>
        public static void ResolveFailure(this Result result)
        {
            if (result.Success || result.Status == StatusCode.TaskCancelled) return;
            SimpleIoc.Default.GetInstance<INotificationService>().DisplayAlert(result);
        }

        /// <summary>Runs a task without awaiting it and shows its failure, or a connection failure if it throws.</summary>
        public static async void HandleResult(this Task<Result> task)
        {
            try
            {
                (await task).ResolveFailure();
            }
            catch (Exception)
            {
                PredefinedResults.FailedToConnect.ResolveFailure();
            }
        }
    }
}
