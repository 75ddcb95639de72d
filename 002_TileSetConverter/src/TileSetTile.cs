/*
 * Holds one decoded tile: its bitmap plus the 29-byte block header, split into fields at fixed
 * offsets. The save routines write from these fields, not from the header array, so editing a
 * field changes the output while the array keeps the values as read.
 */
using System;
using System.Drawing;

namespace TileSetConverter
{
    public class TileSetTile
    {
        public Bitmap bitmap;
        public byte id;
        public int width;
        public int height;
        public int xOffset;
        public int yOffset;
        public int imageHandle;
        public int paletteHandle;
        public byte bitsPerPixel;
        public byte frameWidth;
        public byte frameHeight;
        public byte alignment;
        public byte[] header = new byte[29];

        public TileSetTile(Bitmap bitmap, byte[] header)
        {
            this.bitmap = bitmap;
            this.header = header;

            // Layout: byte 0 is the marker, six Int32s sit at offsets 1 to 21, then four single
            // bytes at 25 to 28; a header shorter than 29 bytes throws.
            this.id = header[0];
            this.width = BitConverter.ToInt32(header, 1);
            this.height = BitConverter.ToInt32(header, 5);
            this.xOffset = BitConverter.ToInt32(header, 9);
            this.yOffset = BitConverter.ToInt32(header, 13);
            this.imageHandle = BitConverter.ToInt32(header, 17);
            this.paletteHandle = BitConverter.ToInt32(header, 21);
            this.bitsPerPixel = header[25];
            this.frameWidth = header[26];
            this.frameHeight = header[27];
            this.alignment = header[28];
        }
    }
}
