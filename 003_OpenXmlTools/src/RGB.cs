/*
 * Holds a color as red, green and blue integers, normally 0–255. It parses six-digit hex text and
 * converts to HSL so that AddTint can lighten the color and write it back through SetRGB. It also
 * packs the channels into a BGR integer.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;


namespace OpenXmlTools
{
    [ComVisible(false)]
    public class RGB
    {
        private int mR = 0;
        private int mG = 0;
        private int mB = 0;

        public int R
        {
            get
            {
                return mR;
            }
            set
            {
                mR = value;
            }
        }

        public int G
        {
            get
            {
                return mG;
            }
            set
            {
                mG = value;
            }
        }

        public int B
        {
            get
            {
                return mB;
            }
            set
            {
                mB = value;
            }
        }


        /// <param name="rgbHex"> an rgb color used in the .rels format.
        /// It has the form RRGGEE with RR the red part in hexadecimal representation
        /// EE the blue part in hex representation and GG the green part in hex representation</param>
        public RGB(string rgbHex)
        {
            // Text of any other length leaves all channels 0; FF8000 gives 255, 128, 0, and
            // non-hex digits make Convert.ToInt32 throw.
            if (rgbHex.Length == 6)
            {
                mR = Convert.ToInt32(rgbHex.Substring(0, 2), 16);
                mG = Convert.ToInt32(rgbHex.Substring(2, 2), 16);
                mB = Convert.ToInt32(rgbHex.Substring(4, 2), 16);
            }
        }

        public RGB(int r, int g, int b)
        {
            mR = r;
            mG = g;
            mB = b;
        }

        public void SetRGB(RGB rgb)
        {
            this.mR = rgb.R;
            this.mG = rgb.G;
            this.mB = rgb.B;
        }

        public HSL ToHSL()
        {
            double h, s, l;
            double r = mR / 255.0;
            double g = mG / 255.0;
            double b = mB / 255.0;

            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));

            h = s = 0.0;
            // Lightness is the midpoint of the largest and smallest channel; equal channels leave
            // hue and saturation 0.
            l = (max + min) / 2.0;

            if (max != min)
            {
                var delta = max - min;
                // Pure red 255, 0, 0 gives L 0.5, S 1 and H 0.
                s = l > 0.5 ? delta / (2.0 - max - min) : delta / (max + min);

                if (max == r)
                {
                    // Adding 6 keeps hue from going negative when blue exceeds green; dividing by
                    // 6 below scales the six sectors into 0..1.
                    h = (g - b) / delta + (g < b ? 6 : 0);
                }
                else if (max == g)
                {
                    h = (b - r) / delta + 2;
                }
                else
                {
                    h = (r - g) / delta + 4;
                }

                h /= 6.0;
            }


            return new HSL(h, s, l);
        }

        public void AddTint(string tint)
        {            
            // The tint is a hex byte read as a fraction, FF giving 1 and no change; null also
            // means 1. Lightness moves toward white: L 0.5 with tint 80 (about 0.5) gives about
            // 0.75.
            var tintNum = tint == null ? 1 : Convert.ToInt32(tint, 16) / 255.0;
            var hsl = this.ToHSL();
            hsl.L = hsl.L * tintNum + (1 - tintNum);

            this.SetRGB(hsl.ToRGB());
        }

        /// <returns>Windows bitmap color in BGR order</returns>
        public int BGR()
        {
            // Blue goes in bits 16 to 23, green in 8 to 15 and red in 0 to 7, so pure red gives
            // 255.
            return this.mB << 16 | this.mG << 8 | this.mR;
        }

        public override string ToString()
        {
            // Decimal channel values are concatenated without separators: 255, 0, 10 gives 255010.
            return Convert.ToString(mR) + Convert.ToString(mG) + Convert.ToString(mB);
        }
    }
}
