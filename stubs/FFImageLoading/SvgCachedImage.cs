// Stand-in for Xamarin.FFImageLoading.Svg.Forms: an SVG image is shown as a plain Forms image.
namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : Xamarin.Forms.Image
    {
    }
}
