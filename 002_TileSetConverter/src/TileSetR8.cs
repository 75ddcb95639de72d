/*
 * Reads a tile set of 800 blocks whose pixels are one-byte indices into a 256-colour palette,
 * turning each tile into a bitmap, and writes it back by mapping colours to indices again. The
 * palette file is loaded before the tile file is opened. The same Palette instance serves both
 * decoding and encoding, so assigning the Palette property changes how later saves map colours.
 * The block layout matches the 16-bit variant except for the pixel size.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;

namespace TileSetConverter
{
    public class TileSetR8 : TileSet
    {
        Palette palette;
        internal Palette Palette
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

        public TileSetR8(string filepath, string paletteFilename)
        {
            this.filepath = filepath;
            // A palette file that fails to load throws here, before the tile file is opened.
            this.palette = new Palette(paletteFilename);

            // The file is opened for reading only; a missing file throws FileNotFoundException.
            br = new System.IO.BinaryReader(System.IO.File.Open(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read));
            tiles = new List<TileSetTile>();

            try
            {
                // A short file throws EndOfStreamException; br is closed in finally either way.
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

            // Restores the nine bytes already read, so TileSetTile sees the full 29-byte header.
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
                    currentByte = br.ReadByte();
                    // With the 256-entry array the palette constructor builds, every byte value is
                    // a valid index.
                    bitmap.SetPixel(x, y, this.palette.ColorPalette[currentByte]);
                }
            }
            return new TileSetTile(bitmap, header.ToArray());
        }

        protected override void SaveBlock(System.IO.BinaryWriter bw, int index)
        {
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

            for (int y = 0; y < tiles[index].height; y++)
            {
                for (int x = 0; x < tiles[index].width; x++)
                {
                    byte currentByte = 0;
                    Color c = tiles[index].bitmap.GetPixel(x, y);
                    // Linear search for an exact colour match in which the first matching index
                    // wins, so if the palette repeats a colour, a pixel read from the later index
                    // is saved with the earlier one. A colour not in the palette, for example
                    // after editing the bitmap, leaves the index at 0.
                    for (int j = 0; j < 256; j++)
                    {
                        if (palette.ColorPalette[j] == c)
                        {
                            currentByte = (byte)j;
                            break;
                        }
                        
                    }

                    bw.Write(currentByte);
                }
            }

        }
    }
}
