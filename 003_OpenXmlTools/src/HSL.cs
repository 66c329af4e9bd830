/*
 * Holds a color as hue, saturation and lightness fractions; RGB.ToHSL produces components between
 * 0 and 1, and ToRGB turns them back into 0–255 channels.
 */
using System.Runtime.InteropServices;

namespace OpenXmlTools
{
    [ComVisible(false)]
    public class HSL
    {
        //mH hue, mS saturation, mL light

        private double mH = 0;
        private double mS = 0;
        private double mL = 0;

        public double H
        {
            get
            {
                return mH;
            }
            set
            {
                mH = value;
            }
        }

        public double S
        {
            get
            {
                return mS;
            }
            set
            {
                mS = value;
            }
        }

        public double L
        {
            get
            {
                return mL;
            }
            set
            {
                mL = value;
            }
        }

        public HSL(double h, double s, double l)
        {
            mH = h;
            mS = s;
            mL = l;
        }

        /* RGB (red, green blue) and HSL (hue, saturation, luminance) color conversion.
         * Source: http://stackoverflow.com/questions/2353211/hsl-to-rgb-color-conversion
         * */
        public static double HueToRGB(double p, double q, double t)
        {
            // t is the hue, shifted by a third for red or blue and wrapped back into 0..1. The
            // result rises from p to q over the first sixth, stays at q up to one half, falls back
            // to p by two thirds, and is p after that.
            if (t < 0.0) t += 1;
            if (t > 1.0) t -= 1;
            if (t < 1.0 / 6.0) return p + (q - p) * 6 * t;
            if (t < 1.0 / 2.0) return q;
            if (t < 2.0 / 3.0) return p + (q - p) * (2.0 / 3.0 - t) * 6;
            return p;
        }


        public RGB ToRGB()
        {
            double nR, nG, nB;

            // Zero saturation is a gray: every channel is L * 255, e.g. L 0.5 gives 127 because
            // the cast below truncates.
            if (mS == 0)
            {
                nB = nG = nR = mL * 255; // achromatic
            }
            else
            {
                // q is the upper and p the lower channel level, symmetric around L: L 0.5 and S 1
                // give q 1 and p 0.
                double q = mL < 0.5 ? mL * (1 + mS) : mL + mS - mL * mS;
                double p = 2 * mL - q;
                nR = HueToRGB(p, q, mH + (1.0 / 3.0)) * 255;
                nG = HueToRGB(p, q, mH) * 255;
                nB = HueToRGB(p, q, mH - (1.0 / 3.0)) * 255;
            }

            return new RGB((int)nR, (int)nG, (int)nB);
        }

    }
}
