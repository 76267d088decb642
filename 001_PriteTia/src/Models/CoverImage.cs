/*
 * Describes a cover image and derives the height-to-width ratio used to size it.
 */
using System;

namespace PriteTia.Models
{
    public class CoverImage
    {
        public string ImageUrl { get; set; }
        public string AltText { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
        public double AspectRatio
        {
            get
            {
                // The ratio is height over width, e.g. height 600 and width 800 give 0.75; if
                // either dimension is 0 the fixed value 1.33333 is returned, so there is no
                // division by zero.
                if (ImageHeight != 0 && ImageWidth != 0)
                {
                    return Convert.ToDouble(ImageHeight) / Convert.ToDouble(ImageWidth);
                }
                else return 1.33333;
            }
        }
    }
}
