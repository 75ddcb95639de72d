/*
 * Builds small tile set and palette files in the temp folder and runs the converter's Main on
 * them, comparing the saved target bytes with a tile set built the same way. Each tile set is one
 * 2-pixel-wide block repeated 800 times, so the converter rewrites every block alike, and source
 * and target differ in their header bytes (start 50 against 100) to show the target's header
 * survives.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using TileSetConverter;
using Xunit;

namespace Tests
{
    public class ConverterTests
    {
        static string Write(byte[] bytes, string extension)
        {
            // The extension matters: Main reads a path ending in .R16 as 16-bit and any other as
            // R8.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        // 800 equal blocks, one pixel row each: marker, width, height, 20 header bytes counting up
        // from headerStart, then the pixel data.
        static byte[] TileSetBytes(int width, byte headerStart, params byte[] pixels)
        {
            List<byte> block = new List<byte> { 0x01 };
            block.AddRange(BitConverter.GetBytes(width));
            block.AddRange(BitConverter.GetBytes(1));
            for (int i = 0; i < 20; i++)
                block.Add((byte)(headerStart + i));
            block.AddRange(pixels);
            // Repeat yields the same list 800 times and SelectMany flattens it, so every tile is
            // byte-for-byte identical.
            return Enumerable.Repeat(block, 800).SelectMany(b => b).ToArray();
        }

        // 256 entries of 6-bit R, G, B: the given ones first, black after them.
        static string PaletteFile(params byte[] entries)
        {
            byte[] palette = new byte[768];
            entries.CopyTo(palette, 0);
            return Write(palette, ".PAL");
        }

        // Black, red, green.
        static readonly string palette = PaletteFile(0, 0, 0, 63, 0, 0, 0, 63, 0);

        [Fact]
        public void R16ToR8GivesEachPixelTheNearestPaletteIndexAndKeepsTheTargetHeader()
        {
            // Red 28 and green 20 out of 31: nearest are red (1) and green (2).
            string source = Write(TileSetBytes(2, 50, 0x00, 0x70, 0x80, 0x02), ".R16");
            string target = Write(TileSetBytes(2, 100, 0, 0), ".R8");

            Assert.Equal(0, Program.Main(new[] { source, target, palette }));
            Assert.Equal(TileSetBytes(2, 100, 1, 2), File.ReadAllBytes(target));
        }

        [Fact]
        public void R8ToR16GivesEachPixelThePaletteColourAndKeepsTheTargetHeader()
        {
            // A lowercase .r8 still works, as only .R16 is singled out.
            string source = Write(TileSetBytes(2, 50, 1, 2), ".r8");
            string target = Write(TileSetBytes(2, 100, 0, 0, 0, 0), ".R16");

            Assert.Equal(0, Program.Main(new[] { source, target, palette }));
            // Read little-endian, 0x7C00 sets all five red bits and 0x03E0 all five green bits,
            // the 16-bit forms of palette entries 1 and 2.
            Assert.Equal(TileSetBytes(2, 100, 0x00, 0x7C, 0xE0, 0x03), File.ReadAllBytes(target));
        }

        [Fact]
        public void SourceThatIsNotATileSetExitsWithOne()
        {
            // The first byte is 0x02 where TileSetBytes writes 0x01, and the file ends after five
            // bytes; Main catches the failure and returns 1.
            string source = Write(new byte[] { 0x02, 0, 0, 0, 0 }, ".R16");
            string target = Write(TileSetBytes(1, 100, 0), ".R8");

            Assert.Equal(1, Program.Main(new[] { source, target, palette }));
        }

        [Fact]
        public void R16ReadAndSavedAgainGivesTheSameBytes()
        {
            // Three pixels exercise black, mixed and all-bits-set words.
            byte[] bytes = TileSetBytes(3, 7, 0x00, 0x70, 0x80, 0x02, 0xFF, 0x7F);
            string copy = Write(new byte[0], ".R16");

            new TileSetR16(Write(bytes, ".R16")).Save(copy);

            Assert.Equal(bytes, File.ReadAllBytes(copy));
        }

        [Fact]
        public void R8SaveWritesIndexZeroForAColourThePaletteLacks()
        {
            TileSetR8 tileSet = new TileSetR8(Write(TileSetBytes(2, 7, 2, 1), ".R8"), palette);
            tileSet.Tiles[0].bitmap.SetPixel(0, 0, Color.FromArgb(1, 2, 3));
            string copy = Write(new byte[0], ".R8");

            tileSet.Save(copy);

            // Pixel data starts at 29: marker 1 + width 4 + height 4 + 20 header bytes. Pixel 0
            // falls back to index 0 and pixel 1 stays red, index 1.
            Assert.Equal(new byte[] { 0, 1 }, File.ReadAllBytes(copy).Skip(29).Take(2));
        }

        [Fact]
        public void PaletteScalesSixBitValuesAndKeepsTheLowerIndexOnATie()
        {
            // Red, then green: (128, 128, 0) lies as near to one as to the other.
            Palette redGreen = new Palette(PaletteFile(63, 0, 0, 0, 63, 0));

            // Six-bit 63 scales to 255.
            Assert.Equal(Color.FromArgb(255, 0, 0), redGreen.ColorPalette[0]);
            Assert.Equal(Color.FromArgb(255, 0, 0), redGreen.GetNearestColor(Color.FromArgb(128, 128, 0)));
        }
    }
}
