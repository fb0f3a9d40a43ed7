/*
 * Preference categories numbered from one, so the default zero matches no member.
 */
namespace LanteRex.Core.Models
{
    public enum PreferenceTypes
    {
        FileName = 1,

        GroupSearchBy,

        KeyIndexes
    }
}
