/*
 * Relays badge text changes: OnTextChanged raises TextChanged with the service as sender and
 * passes on the new text and parent position to every attached handler.
 */
using System;
using Xamarin.Forms;

namespace Architect.MobileApp.Services
{
    public class BadgeService
    {
        public event EventHandler<BadgeTextChangedEventArgs> TextChanged;

        public virtual void OnTextChanged(BadgeTextChangedEventArgs e)
        {
            TextChanged?.Invoke(this, e);
        }
    }

    public class BadgeTextChangedEventArgs : EventArgs
    {
        public int ParentPosition { get; set; }
        public string Text { get; set; }
    }
}
