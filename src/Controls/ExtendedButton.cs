/*
 * Button subtype with no added members; its constructor only runs the base.
 */
using Xamarin.Forms;

namespace Architect.MobileApp.Controls
{
    public class ExtendedButton : Button
    {
        public ExtendedButton()
        {
        }
    }
}
