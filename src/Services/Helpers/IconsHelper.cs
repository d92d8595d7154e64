/*
 * Static icon characters, each a one-element char array built from a fixed code point in the
 * Unicode private-use range, so the glyph they render depends on the font that displays them.
 */
using System;

namespace Architect.MobileApp.Services.Helpers
{
    public static class IconsHelper
    {
        public static readonly char[] NotificationIcon = new char[]
        {
            Convert.ToChar(0xe7f4)
        };

        public static readonly char[] NoneNotificationIcon = new char[]
        {
            Convert.ToChar(0xe7f5)
        };

        public static readonly char[] StarIcon = new char[]
        {
            Convert.ToChar(0xe838)
        };

        public static readonly char[] StarBorderedIcon = new char[]
        {
            Convert.ToChar(0xe83a)
        };
    }
}
