// Stand-in for FFImageLoading.Svg.Forms.SvgCachedImage (FFImageLoading.Svg.Forms): a CachedImage that also takes
// SVG sources; everything it does is CachedImage's.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }
}
