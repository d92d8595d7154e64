/*
 * Plain data holder pairing a display name with an integer index.
 */
using System;

namespace Architect.MobileApp.ViewModels.Models
{
    public class SearchType
    {
        public string Name { get; set; }
        public int Index { get; set; }
    }
}
