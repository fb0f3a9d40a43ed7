/*
 * Prompt kinds with explicit values 0 to 3, each marked EnumMember so that data contract
 * serialization includes it.
 */
using System.Runtime.Serialization;

namespace LanteRex.Core.Models
{
    /// <summary>
    /// The Task Prompt Kind.
    /// </summary>
    public enum PromptKindEnum
    {
        [EnumMember]
        Information = 0,
        [EnumMember]
        Question = 1,
        [EnumMember]
        Stop = 2,
        [EnumMember]
        Warning = 3
    }
}
