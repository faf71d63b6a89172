using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace JalraTo.Resources
{
    public static class SvgCachedImageExtensions
    {
        /// <summary>
        /// Turns the image to the angle, in degrees, as an animation under the given name; a turn
        /// still running under that name is stopped first.
        /// </summary>
        public static void SetAnimatedRotation(this SvgCachedImage image, double rotation, string animationName)
        {
            image.AbortAnimation(animationName);
            image.Animate(animationName, v => image.Rotation = v, image.Rotation, rotation);
        }
    }
}
