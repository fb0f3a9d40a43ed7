/*
 * Three outcomes of showing a task prompt, with NoPromptToDisplay as the zero default.
 */
namespace LanteRex.Core.Models
{
    public enum ShowTaskPromptResponse
    {
        NoPromptToDisplay,
        PromptMessageAffirmed,
        PromptMessageDeclineOrCancelled
    }
}
