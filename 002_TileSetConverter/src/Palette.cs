/*
 * Loads a 256-entry colour table from a file of 768 bytes of 6-bit RGB triples, scaling each
 * channel to 8 bits, and finds nearest colours in it by squared RGB distance. The constructor
 * fills the table once, and ColorPalette exposes that same array, so callers read or replace
 * entries directly.
 */
using System;
using System.Drawing;

namespace TileSetConverter
{
    class Palette
    {
        public System.Drawing.Color[] ColorPalette
        {
            get
            {
                return palette;
            }
            set
            {
                palette = value;
            }
        }

        private Color[] palette = new Color[256];

        public Palette(string paletteFilename)
        {
            System.IO.FileStream fs = new System.IO.FileStream(paletteFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            System.IO.BinaryReader br = new System.IO.BinaryReader(fs);
            try
            {
                // Reads exactly 768 bytes; a shorter file ends in EndOfStreamException, and the
                // finally block still closes the reader and the stream.
                for (int i = 0; i < 256; i++)
                    this.palette[i] = ReadColor(br);
            }
            finally
            {
                br.Close();
                fs.Close();
            }

        }
        private System.Drawing.Color ReadColor(System.IO.BinaryReader br)
        {
            // Scales 0..63 to 0..255 with rounding: 63 gives 255, and 32 gives 129.5, rounded to
            // 130; a byte above 63, such as 64 giving 259, makes Convert.ToByte throw
            // OverflowException.
            byte colorR = Convert.ToByte((255.0f / 63.0f) * br.ReadByte());
            byte colorG = Convert.ToByte((255.0f / 63.0f) * br.ReadByte());
            byte colorB = Convert.ToByte((255.0f / 63.0f) * br.ReadByte());
            return System.Drawing.Color.FromArgb(colorR, colorG, colorB);
        }
        internal Color GetNearestColor(Color testColor)
        {
            int currentIndex = 0;
            // 195075 is the largest squared distance possible; the strict less-than keeps the
            // lowest index among equally near entries.
            double currentMinDist = 3 * 255 * 255;
            for (int i = 0; i < 256; i++)
            {
                Color currentColor = this.palette[i];
                int rdif = currentColor.R - testColor.R;
                int gdif = currentColor.G - testColor.G;
                int bdif = currentColor.B - testColor.B;
                int newdist = rdif * rdif + gdif * gdif + bdif * bdif;
                if (newdist < currentMinDist)
                {
                    currentIndex = i;
                    currentMinDist = newdist;
                }
            }
            return (this.palette[currentIndex]);
        }
    }

}
