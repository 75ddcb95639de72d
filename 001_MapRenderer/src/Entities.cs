using System;
using System.IO;

namespace MapRenderer
{
    /// <summary>
    /// Stores information about a Dune 2000 map file
    /// </summary>
    class Map
    {
        public int Width, Height;
        public int[,] TilesetIndexes;
        public int[,] SpecialIndexes;

        /// <summary>
        /// Map constructor - stores data about the given map
        /// </summary>
        /// <param name="filename">String that represents the fully qualified filename of the map file</param>
        public Map(string filename)
        {
            // The file holds a width and a height as little-endian 16-bit values, then per row and
            // per cell a tileset index and a special index, two bytes each. A short file throws at
            // the end of the stream.
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            BinaryReader reader = new BinaryReader(fs);

            try
            {
                //Read Header
                Width = reader.ReadUInt16();
                Height = reader.ReadUInt16();

                // Arrays are indexed by x first, then y, which matches the renderer's lookups.
                TilesetIndexes = new int[Width, Height];
                SpecialIndexes = new int[Width, Height];

                // Load in all the indexes...thank goodness for 2 byte length numbers here! :D
                for (int y = 0; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        TilesetIndexes[x, y] = reader.ReadUInt16();
                        SpecialIndexes[x, y] = reader.ReadUInt16();
                    }
                }
            }
            finally
            {
                // Close the filestream, also when a read throws
                reader.Close();
                fs.Close();
            }
        }
    }

    /// <summary>
    /// Stores information about a Dune 2000 structure (building, wall, too complicated, whatever)
    /// </summary>
    class Structure
    {
        public int offs_x;
        public int offs_y;
        public int size_x;
        public int size_y;
        public int overfl;
        public bool lnwall;
        public int[] indexes;

        /// <summary>
        /// Structure constructor #1 - stores information about this Dune 2000 structure
        /// </summary>
        /// <param name="offs_x">Offset of the structure image in the graphics file horizontally by tiles</param>
        /// <param name="offs_y">Offset of the structure image in the graphics file vertically by tiles</param>
        /// <param name="size_x">Width of the structure image by tiles</param>
        /// <param name="size_y">Height of the structure image by tiles</param>
        /// <param name="overfl">Overfill value that the structure is NOT required to occupy the entire space</param>
        /// <param name="lnwall">In game, the structure is actually two buildings, the base platform and superimposed structure</param>
        /// <param name="indexes">Indexes of the structure image in the graphics file</param>
        public Structure(int offs_x, int offs_y, int size_x, int size_y, int overfl, bool lnwall, int[] indexes)
        {
            // Tile units are multiplied by 32 here, so every field below holds pixels, except
            // overfl, lnwall and indexes.
            this.offs_x = offs_x * 32;
            this.offs_y = offs_y * 32;
            this.size_x = size_x * 32;
            this.size_y = size_y * 32;
            this.overfl = overfl;
            this.lnwall = lnwall;
            this.indexes = indexes;
        }
    }
}
