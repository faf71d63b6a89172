// Stand-in for Xamarin.FFImageLoading.Forms (not served): the cached image view and the converter
// for its "resource://name?assembly=A" sources, which read the embedded resource they name.
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// Only Source and Aspect are stored here, with no loading or caching; the library's view
    /// downloads, caches and decodes its source itself.
    /// </summary>
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }
    }

    [Xamarin.Forms.Xaml.TypeConversion(typeof(ImageSource))]
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null || !value.StartsWith("resource://", StringComparison.OrdinalIgnoreCase))
            {
                return new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString(value);
            }
            var parts = value.Substring("resource://".Length).Split('?');
            var assemblyName = parts.Skip(1).SelectMany(p => p.Split('&')).FirstOrDefault(p => p.StartsWith("assembly=", StringComparison.OrdinalIgnoreCase))?.Substring("assembly=".Length);
            return EmbeddedResource.Source(parts[0], assemblyName == null ? null : Assembly.Load(assemblyName));
        }
    }

    /// <summary>
    /// An image source that streams an embedded resource; without an assembly, the loaded
    /// assembly that holds the resource.
    /// </summary>
    public static class EmbeddedResource
    {
        public static ImageSource Source(string resourceName, Assembly assembly)
        {
            assembly = assembly ?? AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(resourceName));
            return ImageSource.FromStream(() => assembly?.GetManifestResourceStream(resourceName));
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(bool? enableFastRenderer)
        {
            // Only sets the flag and ignores enableFastRenderer, which the library uses to choose
            // its fast renderer.
            IsInitialized = true;
        }
    }
}
