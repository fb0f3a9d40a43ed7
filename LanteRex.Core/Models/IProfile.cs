/*
 * Minimal profile contract exposing only a read-write Name.
 */
namespace LanteRex.Core.Models
{
    public interface IProfile
    {
        string Name { get; set; }
    }
}
