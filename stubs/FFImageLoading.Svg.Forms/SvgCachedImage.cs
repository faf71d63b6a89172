// Stand-in for Xamarin.FFImageLoading.Svg.Forms (not served): the SVG image view and SVG image
// sources read from embedded resources.
using System.Reflection;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }

    public class SvgImageSource : ImageSource
    {
        public SvgImageSource(ImageSource imageSource)
        {
            ImageSource = imageSource;
        }

        public ImageSource ImageSource { get; }

        /// <summary>
        /// The SVG embedded under resourceName in the given assembly, or else in the calling one.
        /// </summary>
        public static SvgImageSource FromResource(string resourceName, Assembly resolvingAssembly = null, int vectorWidth = 0, int vectorHeight = 0)
        {
            return new SvgImageSource(EmbeddedResource.Source(resourceName, resolvingAssembly ?? Assembly.GetCallingAssembly()));
        }
    }
}
