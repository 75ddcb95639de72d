using System;
using System.Drawing;

namespace TileSetConverter
{
    /// <summary>
    /// Converts a tile set between the 16-bit format and the 8-bit palette format: every tile of
    /// TARGET keeps its header and takes the pixels of the same tile in SOURCE.
    /// </summary>
    class Program
    {
        internal static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("Usage: TileSetConverter.exe SOURCE TARGET PALETTE");
                return 1;
            }

            try
            {
                // A .R16 source converts into the 8-bit target; any other source is read as R8.
                bool fromR16 = args[0].EndsWith(".R16", StringComparison.OrdinalIgnoreCase);
                TileSet source = fromR16 ? (TileSet)new TileSetR16(args[0]) : new TileSetR8(args[0], args[2]);
                TileSet target = fromR16 ? (TileSet)new TileSetR8(args[1], args[2]) : new TileSetR16(args[1]);

                for (int t = 0; t < 800; t++)
                {
                    TileSetTile tile = target.Tiles[t];
                    for (int y = 0; y < tile.height; y++)
                    {
                        for (int x = 0; x < tile.width; x++)
                        {
                            Color c = source.Tiles[t].bitmap.GetPixel(x, y);
                            if (fromR16)
                            {
                                c = ((TileSetR8)target).Palette.GetNearestColor(c);
                            }
                            tile.bitmap.SetPixel(x, y, c);
                        }
                    }
                }

                target.Save(args[1]);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
