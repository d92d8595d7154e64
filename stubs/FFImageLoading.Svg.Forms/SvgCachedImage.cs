// Stand-in for the FFImageLoading.Svg.Forms package, which NuGet does not serve here:
// SvgCachedImage, a view showing an SVG image. It holds its source and renders nothing, since no
// renderer exists here.
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    /// <summary>
    /// A view for an SVG image, given as an SVG document string or a "resource://" name of an
    /// embedded resource.
    /// </summary>
    public class SvgCachedImage : View
    {
        /// <summary>
        /// The backing BindableProperty for the Source property.
        /// </summary>
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(object), typeof(SvgCachedImage));

        /// <summary>
        /// The image to show: an SVG document string or a "resource://" name.
        /// </summary>
        public object Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
    }
}
