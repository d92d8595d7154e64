using Xamarin.Forms;

namespace Architect.MobileApp.Controls
{
    /// <summary>
    /// Constrols a view contained in this to that each said view
    /// maintains a certain aspect ratio.
    /// </summary>
    public class AspectRatioContentView : ContentView
    {
        /// <summary>
        /// The backing BindableProperty for the AspectRatio property.
        /// </summary>
        public static BindableProperty AspectRatioProperty =
            BindableProperty.Create ("AspectRatio", typeof(double), typeof(AspectRatioContentView), 1.0,BindingMode.OneWay);

        /// <summary>
        /// The aspect ratio to maintain in each view contained by this.
        /// </summary>
        public double AspectRatio {
            get { return (double)GetValue (AspectRatioProperty); }
            set { SetValue (AspectRatioProperty, value); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Height is always derived from width, and heightConstraint is not used. Width 300
            // with ratio 0.5 requests 300 by 150.
            return new SizeRequest(new Size(widthConstraint, widthConstraint * AspectRatio));
        }
    }
}
