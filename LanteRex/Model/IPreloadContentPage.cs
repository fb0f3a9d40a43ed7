/*
 * Contract for pages that accept one untyped parameter through SetParameter.
 */
namespace LanteRex.Model
{
  public interface IPreloadContentPage
  {
    void SetParameter(object param);
  }
}
