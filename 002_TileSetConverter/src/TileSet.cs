/*
 * Base for tile-set formats: subclasses fill tiles from a file in their constructors, and Save
 * writes them back by calling the subclass SaveBlock once per index.
 */
using System.Collections.Generic;

namespace TileSetConverter
{
    public abstract class TileSet
    {
        public List<TileSetTile> Tiles
        {
            get
            {
                return tiles;
            }
        }
        protected string filepath;
        protected System.IO.BinaryReader br;
        protected List<TileSetTile> tiles;
        protected abstract void SaveBlock(System.IO.BinaryWriter bw, int index);
        public void Save(string filename)
        {
            System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Create);
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs);

            // Writes 800 blocks, so Tiles must hold at least 800 entries or the indexing in
            // SaveBlock throws; FileMode.Create truncates an existing file.
            for (int t = 0; t < 800; t++)
            {
                SaveBlock(bw, t);
            }

            bw.Close();
            fs.Close();

        }
    }
}
