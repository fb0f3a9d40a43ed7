using LanteRex.Core.Helpers;
using LanteRex.MobileService.Shared.Response;

namespace LanteRex.Core.Models
{
    public class BaseProfile : IProfile
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// One intray (a user's or a group's). Id -1 stands for the caller's own intray. It is kept in
    /// the settings, so it has a parameterless constructor and settable properties.
    /// </summary>
    public class IntrayProfile : BaseProfile
    {
        public int Id { get; set; }
        public IntrayType IntrayType { get; set; }
        public int FolderId { get; set; }
        public bool CanView { get; set; }
        public bool IsSelected { get; set; }
        public bool ShowSeparator { get; set; }

        public string Initials => string.IsNullOrWhiteSpace(Name) ? "X" : Name.Trim().Substring(0, 1).ToUpper();

        /// <summary>The intray type name the service expects with INTRAYDOCUMENTS.</summary>
        public string GetIntrayType()
        {
            if (Id == -1 || IntrayType == IntrayType.MyIntray) return IntrayTypeName.MyIntray;
            return IntrayType == IntrayType.GroupIntray ? IntrayTypeName.GroupIntrays : IntrayTypeName.UserIntrays;
        }
    }
}
