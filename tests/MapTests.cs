/*
 * Writes ushort words with BinaryWriter and checks how Map reads them: width, height, then a
 * tileset and special index per cell, filled row by row into arrays indexed [x, y].
 */
using System.IO;
using MapRenderer;
using Xunit;

namespace Tests
{
    public class MapTests
    {
        static string WriteMap(params ushort[] words)
        {
            string path = Path.GetTempFileName();
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                foreach (ushort word in words)
                    writer.Write(word);
            }
            return path;
        }

        [Fact]
        public void ReadsSizeAndBothIndexesRowByRowIndexedXFirst()
        {
            // 3x2 map: per cell a tileset index, then a special index.
            Map map = new Map(WriteMap(3, 2, 10, 0, 11, 1, 12, 2, 20, 23, 21, 45, 799, 4));

            Assert.Equal(3, map.Width);
            Assert.Equal(2, map.Height);
            // The last pair, 799 and 4, is cell x = 2, y = 1.
            Assert.Equal(new int[,] { { 10, 20 }, { 11, 21 }, { 12, 799 } }, map.TilesetIndexes);
            Assert.Equal(new int[,] { { 0, 23 }, { 1, 45 }, { 2, 4 } }, map.SpecialIndexes);
        }

        [Fact]
        public void FileEndingEarlyThrowsAtEndOfStream()
        {
            // A 2x2 map needs 2 + 8 = 10 words; only 5 are given.
            Assert.Throws<EndOfStreamException>(() => new Map(WriteMap(2, 2, 10, 0, 11)));
        }
    }
}
