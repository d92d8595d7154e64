/*
 * Holds a tab's badge number and colour; both setters use SetProperty, so PropertyChanged fires
 * only when a value actually changes.
 */
using Xamarin.Forms;

namespace Architect.MobileApp.Models
{
    public class TabData : NotifyModel
    {
        private int _badgeCaption;
        public int BadgeCaption
        {
            get => _badgeCaption;
            set => SetProperty(ref _badgeCaption, value);
        }

        private Color _badgeColor;
        public Color BadgeColor
        {
            get => _badgeColor;
            set => SetProperty(ref _badgeColor, value);
        }
    }
}
