/*
 * Task member kinds 0 to 3, each marked EnumMember for serialization; None is zero.
 */
using System.Runtime.Serialization;

namespace LanteRex.Core.Models
{
    public enum TaskMemberTypeEnum
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        User = 1,
        [EnumMember]
        Group = 2,
        [EnumMember]
        Role = 3
    }
}
