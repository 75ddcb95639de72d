using System;
using System.Drawing;

namespace TileSetConverter
{
    /// <summary>
    /// One block: its bitmap plus the header fields parsed from the 29-byte header.
    /// </summary>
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

        /// <summary>
        /// The header must be at least 29 bytes long. Multi-byte fields are read with BitConverter,
        /// which uses machine byte order and matches BinaryReader only on little-endian hosts.
        /// </summary>
        public TileSetTile(Bitmap p1, byte[] p2)
        {
            bitmap = p1;
            // Replaces the default 29-byte array, so the header always refers to the array that
            // was passed in.
            header = p2;

            this.id = p2[ 0];
            this.width = BitConverter.ToInt32(p2, 1);
            this.height = BitConverter.ToInt32(p2, 5);
            this.xOffset = BitConverter.ToInt32(p2, 9);
            this.yOffset = BitConverter.ToInt32(p2, 13);
            this.imageHandle = BitConverter.ToInt32(p2, 17);
            this.paletteHandle = BitConverter.ToInt32(p2, 21);
            this.bitsPerPixel = p2[ 25];
            this.frameWidth = p2[26];
            this.frameHeight = p2[27];
            this.alignment = p2[28];
        }
    }
}
