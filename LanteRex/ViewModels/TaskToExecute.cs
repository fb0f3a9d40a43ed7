/*
 * Lists five task kinds, with Undefined first as the default zero value.
 */
namespace LanteRex.ViewModels
{
    public enum TaskToExecute
    {
        Undefined,
        ValidateQrCode,
        DisplayErrorMessage,
        MyIntrayDocuments,
        OtherIntrays,
    }
}
