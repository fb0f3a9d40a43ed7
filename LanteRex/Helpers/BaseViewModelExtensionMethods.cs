/*
 * Applies an incoming action message to a view model. The two availability messages only toggle
 * NoInternetAccess. Every other value, named or not, only runs the optional follow-up callback.
 */
using System;
using LanteRex.Core.Helpers;
using LanteRex.ViewModels;

namespace LanteRex.Helpers
{
  public static class BaseViewModelExtensionMethods
  {
    public static void HandleMessages(this BaseViewModel viewModel, ActionMessages receivedActionMessage, Action followUpAction = null)
    {
      switch (receivedActionMessage)
      {
        case ActionMessages.MobilityServiceUnavailable:
        case ActionMessages.MobilityServiceAvailable:
          {
            // This is true only for the unavailable message, so MobilityServiceAvailable clears
            // the flag. The callback is not run in this branch.
            viewModel.NoInternetAccess = (receivedActionMessage == ActionMessages.MobilityServiceUnavailable);
            break;
          }
        case ActionMessages.TokenGenerationFailed:
          {
            followUpAction?.Invoke();
            break;
          }
        case ActionMessages.MobilitySignOutRequired:
          {
            followUpAction?.Invoke();
            break;
          }
        case ActionMessages.AttemptingMobilityLoginOnStartup:
          {
            followUpAction?.Invoke();
            break;
          }
        default:
          {
            followUpAction?.Invoke();
            break;
          }
      }
    }
  }
}
