// Stand-in for the transformations of FFImageLoading.Transformations that the app names: each keeps its settings
// and gives the key that CachedImage adds to its cache key.
using System.Globalization;
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    /// <summary>
    /// Each transformation here only yields the key that CachedImage appends to its cache key;
    /// unlike FFImageLoading.Transformations, no bitmap is ever changed.
    /// </summary>
    public class CircleTransformation : ITransformation
    {
        public CircleTransformation()
        {
        }

        public CircleTransformation(double borderSize, string borderHexColor)
        {
            BorderSize = borderSize;
            BorderHexColor = borderHexColor;
        }

        public double BorderSize { get; set; }

        public string BorderHexColor { get; set; }

        public string Key => string.Format(CultureInfo.InvariantCulture, "CircleTransformation,borderSize={0},borderHexColor={1}", BorderSize, BorderHexColor);
    }

    public class RoundedTransformation : ITransformation
    {
        public double Radius { get; set; }

        public double BorderSize { get; set; }

        public string BorderHexColor { get; set; }

        public string Key => string.Format(CultureInfo.InvariantCulture, "RoundedTransformation,radius={0},borderSize={1},borderHexColor={2}", Radius, BorderSize, BorderHexColor);
    }

    public class TintTransformation : ITransformation
    {
        public string HexColor { get; set; }

        public bool EnableSolidColor { get; set; }

        public string Key => string.Format(CultureInfo.InvariantCulture, "TintTransformation,hexColor={0},enableSolidColor={1}", HexColor, EnableSolidColor);
    }

    public class GrayscaleTransformation : ITransformation
    {
        public string Key => "GrayscaleTransformation";
    }
}
