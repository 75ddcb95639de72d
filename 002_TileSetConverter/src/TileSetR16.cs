/*
 * Reads a tile set of 800 blocks whose pixels are 16-bit 5-5-5 RGB into bitmaps, and writes them
 * back in the same layout. Each block is a 29-byte header followed by width × height ushorts in
 * row order. ReadBlock rebuilds the header bytes and hands them to TileSetTile, and SaveBlock
 * writes the header back from that tile's parsed fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;

namespace TileSetConverter
{
    public class TileSetR16 : TileSet
    {
        public TileSetR16(string filepath)
        {
            this.filepath = filepath;

            // The file is opened for reading only; a missing file throws FileNotFoundException.
            br = new System.IO.BinaryReader(System.IO.File.Open(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read));
            tiles = new List<TileSetTile>();

            try
            {
                // Exactly 800 blocks are expected; a shorter file throws EndOfStreamException, and
                // closing br in finally also closes the file stream it wraps.
                for (int t = 0; t < 800; t++)
                {
                    tiles.Add(ReadBlock());
                }
            }
            finally
            {
                br.Close();
            }
        }
        private TileSetTile ReadBlock()
        {
            byte currentByte = br.ReadByte();

            if (currentByte != 0x01)
            {
                throw new Exception("Tried to read new block in " + filepath + " failed. Assertion error - block didn't start with 0x01.");
            }

            int width = br.ReadInt32();
            int height = br.ReadInt32();

            Bitmap bitmap = new Bitmap(width, height);

            // Restores the nine bytes already consumed (marker, width, height), so the array keeps
            // the 29-byte layout TileSetTile parses; BitConverter's byte order matches the
            // little-endian file only on little-endian hosts.
            List<byte> header = new List<byte>();
            header.Add(0x01);
            header.AddRange(BitConverter.GetBytes(width));
            header.AddRange(BitConverter.GetBytes(height));

            for (int i = 0; i < 20; i++)
            {
                header.Add(br.ReadByte());
            }
                

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    ushort currentShort = br.ReadUInt16();

                    // Bit 15 is ignored; 0x7FFF gives 31 in each channel, which scales to 255, and
                    // 16 scales to 131.6, rounded to 132.
                    byte red = (byte)((currentShort >> 10) & 0x1F);
                    byte green = (byte)((currentShort >> 5) & 0x1F);
                    byte blue = (byte)(currentShort & 0x1F);

                    Color currentColor = Color.FromArgb(Convert.ToByte(255f * red / 31f), Convert.ToByte(255f * green / 31f), Convert.ToByte(255f * blue / 31f));

                    bitmap.SetPixel(x, y, currentColor);
                }
            }

            return new TileSetTile(bitmap, header.ToArray());
        }
        protected override void SaveBlock(System.IO.BinaryWriter bw, int index)
        {
            // The header is written from the tile's fields, not its header array, in the order and
            // sizes that were read: 1 + 6×4 + 4×1 = 29 bytes.
            bw.Write((byte)0x01);
            bw.Write(this.tiles[index].width); // width
            bw.Write(this.tiles[index].height); // height
            bw.Write(this.tiles[index].xOffset); // xOffset
            bw.Write(this.tiles[index].yOffset); // yOffset
            bw.Write(this.tiles[index].imageHandle); // imageHandle
            bw.Write(this.tiles[index].paletteHandle); // paletteHandle
            bw.Write(this.tiles[index].bitsPerPixel); // bitsPerPixel
            bw.Write(this.tiles[index].frameWidth); // frameWidth
            bw.Write(this.tiles[index].frameHeight); // frameHeight
            bw.Write(this.tiles[index].alignment); // alignment

            // The loops use the width and height fields, so these must not exceed the bitmap's
            // size or GetPixel throws.
            for (int y = 0; y < tiles[index].height; y++)
            {
                for (int x = 0; x < tiles[index].width; x++)
                {
                    Color c = tiles[index].bitmap.GetPixel(x, y);
                    // Integer division by 8 maps back to five bits, so a loaded value survives the
                    // round trip: 16 becomes 132, and 132 / 8 gives 16 again. Bit 15 is written as
                    // zero.
                    byte red = (byte)(c.R / 8);
                    byte green = (byte)(c.G / 8);
                    byte blue = (byte)(c.B / 8);
                    UInt16 newColor = red;
                    newColor <<= 5;
                    newColor |= green;
                    newColor <<= 5;
                    newColor |= blue;
                    bw.Write(newColor);
                }
            }

        }
    }
}
