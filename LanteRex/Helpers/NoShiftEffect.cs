/*
 * Routing effect that attaches the platform effect registered under its fixed id string.
 */
using Xamarin.Forms;

namespace LanteRex.Helpers
{  
  public class NoShiftEffect : RoutingEffect
  {
    protected NoShiftEffect(string effectId) : base(effectId)
    {
      
    }

    public NoShiftEffect() : base("LanteRex.Go.NoShiftEffect")
    {
      
    }
  }
}
