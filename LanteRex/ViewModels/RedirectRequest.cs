/*
 * Pairs a TaskToExecute with a string value so both travel together as one request.
 */
using LanteRex.Core.Helpers;

namespace LanteRex.ViewModels
{
    public class RedirectRequest
    {
        public TaskToExecute Perform { get; set; }
        public string Value { get; set; }
    }
}
