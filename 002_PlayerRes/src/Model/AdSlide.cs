/*
 * Pairs an AdItem with an integer index, as a slide of a slideshow.
 */
using System;

namespace WelteRio.Player.Model
{
    public sealed class AdSlide
    {
        public int Index { get; set; }
        public AdItem AdItem { get; set; }
    }
}
