/*
 * Entry subtype with no added members; its constructor only runs the base.
 */
using Xamarin.Forms;

namespace Architect.MobileApp.Controls
{
    public class CustomEntry : Entry
    {
        public CustomEntry()
        {
        }
    }
}
