/*
 * Argument object that holds only an integer folder id.
 */
namespace LanteRex.Model
{
  public class IntraySelectedArgs
  {    
    public int FolderId { get; set; }
  }
}
