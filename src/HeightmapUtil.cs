/*
 * Converts a hue, saturation and value into a System.Drawing colour using the standard six-sector
 * HSV formula, with no state kept between calls.
 */
namespace TerrainSculptor
{
    using System;
    using System.Drawing;

    public static class HeightmapUtil
    {
        /// <summary>
        /// Converts a hue in degrees, a saturation and a value (each 0..1) to an RGB colour.
        /// </summary>
        public static Color RGBColorFromHSV(double inHue, double inSat, double inVal)
        {
            // Wraps any hue into 0..360 and splits it into 60-degree sectors, so -30 becomes 330,
            // giving sector 5 and frac 0.5.
            double hue = ((inHue % 360.0) + 360.0) % 360.0 / 60.0;
            int sector = (int)Math.Floor(hue);
            double frac = hue - sector;
            double p = inVal * (1.0 - inSat);
            double q = inVal * (1.0 - inSat * frac);
            double t = inVal * (1.0 - inSat * (1.0 - frac));
            double[] rgb;

            switch (sector)
            {
                case 0: rgb = new double[] { inVal, t, p }; break;
                case 1: rgb = new double[] { q, inVal, p }; break;
                case 2: rgb = new double[] { p, inVal, t }; break;
                case 3: rgb = new double[] { p, q, inVal }; break;
                case 4: rgb = new double[] { t, p, inVal }; break;
                // Sector 5, from magenta back to red, falls to default.
                default: rgb = new double[] { inVal, p, q }; break;
            }
            // Channels are scaled to 0..255 and rounded; a saturation or value outside 0..1 can
            // give a component Color.FromArgb rejects with ArgumentException.
            return Color.FromArgb((int)Math.Round(rgb[0] * 255.0), (int)Math.Round(rgb[1] * 255.0),
                (int)Math.Round(rgb[2] * 255.0));
        }
    }
}
