/*
 * Kinds of intray; Undefined is zero, the enum's default value.
 */
namespace LanteRex.MobileService.Shared.Response
{
    public enum IntrayType
    {
        Undefined,
        GroupIntray,
        UserIntray,
        MyIntray
    }
}
