/*
 * Lists three document list origins: own intray, other intrays and recents.
 */
namespace LanteRex.ViewModels
{
    public enum DocumentsListSource
    {
        MyIntrayDocuments,
        OtherIntrays,
        RecentDocuments,
    }
}
