using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace MapRenderer
{
    /// <summary>
    /// Dune 2000 Map Renderer main window
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the last rendered map; the export button saves this bitmap and stays disabled
        /// until the first render creates it.
        /// </summary>
        private Bitmap renderedBitmap;
        /// <summary>
        /// Special index values read from the map's second word per tile; these four and the
        /// structure tables decide what gets drawn over the terrain.
        /// </summary>
        const int THIN_SPICE_INDEX = 1;
        const int THICK_SPICE_INDEX = 2;
        const int UNKNOWN_SPICE_INDEX = 43;
        const int SANDWORM_INDEX = 20;
        const int SPAWN_POINT_INDEX = 23;
        const int SPICE_BLOOM_INDEX = 45;
        internal const string WINDOW_TITLE = "Dune 2000 Map Renderer";

        /// <summary>
        /// Collects special indexes that matched no structure and no known marker, each recorded
        /// once across all loads.
        /// </summary>
        private List<int> missingIndices = new List<int>();

        /// <summary>
        /// Each row gives sheet position and size in tiles, overflow mode, a flag, and seven
        /// special indexes, one per column of the row; the column picked also selects a 128-pixel
        /// vertical band in the structure sheet. Row 0 is the wall, and rows 0, 10 and 12 count as
        /// wall neighbours. A zero entry can never match, because only indexes above zero are
        /// looked up.
        /// </summary>
        private Structure[] structures = {
            new Structure(0, 0, 1, 1, 0, true, new int[] {4,204,404,580,620,660,700}),
            new Structure(1, 0, 2, 3, 1, false, new int[] {5,205,405,581,621,661,701}),
            new Structure(3, 0, 3, 3, 1, false, new int[] {8,208,408,582,622,662,702}),
            new Structure(6, 0, 2, 3, 1, false, new int[] {11,211,411,583,623,663,703}),
            new Structure(8, 0, 3, 3, 1, false, new int[] {14,214,414,584,624,664,704}),
            new Structure(11, 0, 3, 3, 1, false, new int[] {17,217,417,585,625,665,705}),
            new Structure(14, 0, 3, 3, 1, false, new int[] {63,263,463,587,627,667,707}),
            new Structure(17,0, 1, 1, 0, false, new int[] {69,269,469,589,629,668,708}),
            new Structure(18,0, 3, 4, 0, false, new int[] {72,272,472,590,630,669,709}),
            new Structure(21,0, 3, 3, 0, false, new int[] {75,275,475,591,631,670,710}),
            new Structure(24,0, 1, 1, 1, true, new int[] {78,278,478,592,632,671,711}),
            new Structure(25,0, 3, 4, 0, false, new int[] {120,320,520,593,633,672,712}),
            new Structure(28,0, 1, 1, 1, true, new int[] {123,323,523,594,634,673,713}),
            new Structure(29,0, 3, 4, 0, false, new int[] {126,326,526,595,635,674,714}),
            new Structure(32,0, 3, 3, 0, false, new int[] {129,329,529,596,636,675,715}),
            new Structure(35,0, 3, 3, 1, false, new int[] {132,332,532,588,628,676,716}),
            new Structure(38,0, 2, 2, 0, false, new int[] {0,0,0,597,637,0,0}),
            new Structure(40,0, 3, 3, 1, false, new int[] {0,218,418,0,0,666,0}),
            new Structure(43,0, 1, 1, 2, false, new int[] {180,360,560,598,638,677,717}),
            new Structure(44,0, 1, 1, 2, false, new int[] {181,361,561,599,639,678,718}),
            new Structure(45,0, 1, 1, 2, false, new int[] {182,362,562,600,640,679,719}),
            new Structure(46,0, 1, 1, 2, false, new int[] {183,363,563,601,641,0,0}),
            new Structure(47,0, 1, 1, 2, false, new int[] {184,364,564,602,642,680,720}),
            new Structure(44,1, 1, 1, 3, false, new int[] {185,365,565,603,643,681,721}),
            new Structure(46,1, 1, 1, 3, false, new int[] {186,366,566,604,644,682,722}),
            new Structure(43,3, 1, 1, 0, false, new int[] {187,367,567,605,645,683,723}),
            new Structure(44,3, 1, 1, 0, false, new int[] {188,368,568,606,646,684,724}),
            new Structure(45,3, 1, 1, 0, false, new int[] {189,369,569,607,647,685,725}),
            new Structure(46,3, 1, 1, 0, false, new int[] {190,370,570,608,648,686,726}),
            new Structure(47,3, 1, 1, 1, false, new int[] {191,371,571,609,649,687,727}),
            new Structure(17,1, 1, 1, 0, false, new int[] {192,372,572,610,650,688,728}),
            new Structure(47, 1, 1, 1, 1, false, new int[] {194,374,574,0,652,0,0})
        };

        /// <summary>
        /// Initializes the main window
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies a region of the source bitmap into a region of the destination bitmap.
        /// </summary>
        /// <param name="srcBitmap">Source bitmap to copy from.</param>
        /// <param name="srcRegion">Rectangle from the source bitmap to copy from.</param>
        /// <param name="destBitmap">Destination bitmap to copy into.</param>
        /// <param name="destRegion">Rectangle in the destination bitmap that will be replaced with the source bitmap's surface</param>
        private void CopyRegionIntoImage(Bitmap srcBitmap, Rectangle srcRegion, ref Bitmap destBitmap, Rectangle destRegion)
        {
            // The graphics object is disposed after each copy, so every tile copy opens a new one
            // on the destination.
            using (Graphics grD = Graphics.FromImage(destBitmap))
            {
                grD.DrawImage(srcBitmap, destRegion, srcRegion, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Window load method. Loads up the tileset combo box with a list of tileset images
        /// that are available in the tileset directory.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The folder is relative to the working directory, so the tool must start from its
            // install folder.
            DirectoryInfo dirInfo = new DirectoryInfo("tilesets");
            FileInfo[] files = dirInfo.GetFiles("*.bmp");
            foreach (FileInfo fileInfo in files)
            {
                tilesetComboBox.Items.Add(Path.GetFileNameWithoutExtension(fileInfo.Name));
            }
            // With no bitmaps in the folder this throws, since index 0 does not exist in an empty
            // list.
            tilesetComboBox.SelectedIndex = 0;
            Title = WINDOW_TITLE;
        }

        private string currentFilename = "";

        /// <summary>
        /// Load Map - this method does all the dirty work.
        /// Steps
        /// 1. Loads the info in (width, height, tileset indexes, special indexes)
        /// 2. Run through the tileset array 
        /// </summary>
        /// <param name="mapFilename">String containing the map filename, which must be fully qualified.</param>
        /// <param name="detectTileset">Boolean, if true, the map name will be opened and the tileset will automatically be determined (this is for initial opening).</param>
        private void LoadMap(string mapFilename, bool detectTileset)
        {
            // The wait cursor is reset only at the end of this method, so an exception partway
            // through leaves it showing.
            Mouse.OverrideCursor = Cursors.Wait;
            // Store this for repeated map loading (when the tileset is changed)
            currentFilename = mapFilename;

            // Detect the tileset if required
            string detectedTileset;
            if (detectTileset)
            {
                // A tileset name from the mission file is applied only if it matches a bitmap
                // listed in the combo box; otherwise the current choice stays.
                detectedTileset = DetectTileset(mapFilename);
                if (!string.IsNullOrEmpty(detectedTileset))
                {
                    // Retrieve detected tileset if possible
                    if (tilesetComboBox.Items.Contains(detectedTileset))
                    {
                        // Setting the selection raises the selection-changed handler, which may
                        // load this same map a second time.
                        tilesetComboBox.SelectedValue = detectedTileset;
                    }
                }
            }
            
            // 1. Load up files
            Map map = new Map(mapFilename);
            // Sheets are loaded from the working directory on every render and disposed after it.
            Bitmap structuresBitmap = new Bitmap("structures.png");
            Bitmap bitmapMiscObjects = new Bitmap("misc_objects.png");
            Bitmap bitmapTileset = new Bitmap("tilesets/" + tilesetComboBox.SelectedValue.ToString() + ".bmp");

            // 2. Create the Bitmap
            // Create a bitmap in memory during this period, releasing the previous render
            if (renderedBitmap != null) renderedBitmap.Dispose();
            renderedBitmap = new Bitmap(map.Width * 32, map.Height * 32);

            // Create a memory stream to hand the rendered bitmap over to the Image control.
            MemoryStream ms = new MemoryStream();

            // Create base terrain
            for (int y = 0; y < map.Height; y++)
            {
                for (int x = 0; x < map.Width; x++)
                {
                    int specialIndex = map.SpecialIndexes[x, y];
                    
                    // Spice cells show the spice image instead of terrain, so the tileset tile
                    // under them is never drawn.
                    if (specialIndex == THIN_SPICE_INDEX || specialIndex == UNKNOWN_SPICE_INDEX)
                    {
                        CopyRegionIntoImage(bitmapMiscObjects, new Rectangle(0, 0, 32, 32), ref renderedBitmap, new Rectangle(x * 32, y * 32, 32, 32));
                    }
                    else if (specialIndex == THICK_SPICE_INDEX)
                    {
                        CopyRegionIntoImage(bitmapMiscObjects, new Rectangle(32, 0, 32, 32), ref renderedBitmap, new Rectangle(x * 32, y * 32, 32, 32));
                    }
                    else
                    {
                        // The tileset sheet is 20 tiles wide; index 47 maps to column 7, row 2.
                        int indFrameX = map.TilesetIndexes[x, y] % 20;
                        int indFrameY = (int)Math.Floor(map.TilesetIndexes[x, y] / 20.0);

                        CopyRegionIntoImage(bitmapTileset, new Rectangle(indFrameX * 32, indFrameY * 32, 32, 32), ref renderedBitmap, new Rectangle(x * 32, y * 32, 32, 32));
                    }
                }
            }

            // Create buildings
            for (int y = 0; y < map.Height; y++)
            {
                // Structures are drawn in a second pass so parts that spill into neighbouring
                // cells are not covered by terrain drawn later.
                for (int x = 0; x < map.Width; x++)
                {
                    int specialIndex = map.SpecialIndexes[x, y];

                    if (specialIndex > 0)
                    {
                        // Check for special items
                        if (specialIndex == SANDWORM_INDEX)
                        {
                            CopyRegionIntoImage(bitmapMiscObjects, new Rectangle(64, 0, 32, 32), ref renderedBitmap, new Rectangle(x * 32, y * 32, 32, 32));
                        }
                        else if (specialIndex == SPAWN_POINT_INDEX)
                        {
                            CopyRegionIntoImage(bitmapMiscObjects, new Rectangle(96, 0, 32, 32), ref renderedBitmap, new Rectangle(x * 32, y * 32, 32, 32));
                        }
                        else if (specialIndex == SPICE_BLOOM_INDEX)
                        {
                            CopyRegionIntoImage(bitmapMiscObjects, new Rectangle(128, 0, 32, 32), ref renderedBitmap, new Rectangle(x * 32, y * 32, 32, 32));
                        }
                        else
                        {
                            // Brute force through all structures to find the one using this index
                            Structure foundStructure = null;
                            // The loop does not stop at a match, so if an index appeared twice the
                            // last row and column would win.
                            int structureIndex = 0;
                            for (int i = 0; i < structures.Length; i++)
                            {
                                for (int ii = 0; ii < 7; ii++)
                                {
                                    if (structures[i].indexes[ii] == specialIndex)
                                    {
                                        foundStructure = structures[i];
                                        structureIndex = ii;
                                    }
                                }
                            }
                            if (foundStructure != null)
                            {
                                //1. Walls are really interesting with their offsets so we need to figure those calculations out here
                                int adjYOffs = 0;
                                int adjHeight = 0;
                                int adjMarginLeft = 0;
                                int adjWidth = 0;
                                // Overflow modes shift and resize the copy region. Mode 1 starts
                                // 16 pixels higher and is 16 pixels taller; mode 2 is 16 pixels
                                // shorter; mode 3 moves 4 pixels up and left and grows by 8 each
                                // way.
                                if (foundStructure.overfl == 1)
                                {
                                    adjYOffs = -16;
                                    adjHeight = 16;
                                }
                                else if (foundStructure.overfl == 2)
                                {
                                    adjHeight = -16;
                                }
                                else if (foundStructure.overfl == 3)
                                {
                                    adjYOffs = -4;
                                    adjMarginLeft = -4;

                                    adjWidth = 8;
                                    adjHeight = 8;
                                }
                                // Each column of a row is a separate 128-pixel vertical band, so
                                // column 3 starts 384 pixels down.
                                int fcOffs = 128 * structureIndex;
                                if (foundStructure == structures[0])
                                {
                                    // Walls pick a frame from their neighbours instead; a mask of
                                    // 0 gives -32, cancelling the 32-pixel base added below, so
                                    // frame n sits at n times 32 pixels.
                                    fcOffs = -32 + (32 * CalculateWallOffset(map, x, y));
                                }

                                //2. Render the image
                                //Copy the bitmap
                                CopyRegionIntoImage(structuresBitmap,
                                    new Rectangle((foundStructure.offs_x + adjMarginLeft), (foundStructure.offs_y + 32 + fcOffs + adjYOffs),  //x and y to grab from (both adjusted for wall offsets)
                                    (foundStructure.size_x + adjWidth), (foundStructure.size_y + adjHeight)), //size
                                    ref renderedBitmap,
                                    new Rectangle((x * 32) + adjMarginLeft, (y * 32) + adjYOffs, ////x and y to draw on the map image (adjusted for wall offsets)
                                    (foundStructure.size_x + adjWidth), (foundStructure.size_y + adjHeight))); //size
                            }
                            else if (specialIndex != THIN_SPICE_INDEX &&
                                specialIndex != THICK_SPICE_INDEX &&
                                specialIndex != UNKNOWN_SPICE_INDEX &&
                                !missingIndices.Contains(specialIndex))
                            {
                                // Spice values reach here because they are above zero but are not
                                // structures, so they are excluded from the missing list.
                                missingIndices.Add(specialIndex);
                            }
                        }
                    }
                }
            }
            

            // Bitmap is now made. Let's save it to a stream for this Image control.
            renderedBitmap.Save(ms, ImageFormat.Png);
            structuresBitmap.Dispose();
            bitmapMiscObjects.Dispose();
            bitmapTileset.Dispose();
            // Rewind the memory stream so that the image is read from its start.
            ms.Position = 0;
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = ms;
            bitmapImage.EndInit();
            // Link it up!
            image1.Source = bitmapImage;
            exportButton.IsEnabled = true;

            // The status line reports the size in tiles and in pixels, such as "64x64 - 2048x2048
            // pixels".
            statusBarLabel.Content = string.Format("{0}x{1} - {2}x{3} pixels", map.Width, map.Height, 32 * map.Width, 32 * map.Height);

            Title = Path.GetFileNameWithoutExtension(currentFilename) + " - " + WINDOW_TITLE;

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Detect tileset from a map file. Dune 2000 has a weird info
        /// file that stores this. It also stores briefing text which is
        /// kind of damn awesome.
        /// </summary>
        /// <param name="mapFilename">String that represents the Dune 2000 map file (should be fully qualified)</param>
        /// <returns></returns>
        private string DetectTileset(string mapFilename)
        {
            try
            {
                // Build the path of the info file
                string mapFileDir = Path.GetDirectoryName(mapFilename);
                // The mission file sits beside the map, named with a leading underscore and the
                // .MIS extension.
                string infoFilename = "_" + Path.GetFileNameWithoutExtension(mapFilename) + ".MIS";
                string infoFilenamePath = Path.Combine(mapFileDir, infoFilename);
                if (File.Exists(infoFilenamePath))
                {
                    FileStream fs = new FileStream(infoFilenamePath, FileMode.Open, FileAccess.Read);
                    BinaryReader reader = new BinaryReader(fs);
                    // Read till we get to the hot meaty juicy junk! :O
                    fs.Position = 66968;

                    byte[] tilesetNameBytes = reader.ReadBytes(200);
                    reader.Close();
                    fs.Close();

                    // Convert name bytes to something human readable
                    UTF8Encoding enc = new UTF8Encoding();
                    return enc.GetString(tilesetNameBytes).Trim('\0');
                }
            }
            catch
            {
                // Oops
            }
            // Any read failure and a missing mission file both return null, and the caller then
            // keeps the current tileset.
            return null;
        }

        /// <summary>
        /// Map index to whether or not the index is a wall or unit, etc. Needed
        /// for tile-specific updating of walls (in case the wall structure is on the map edge)
        /// </summary>
        /// <param name="index">Index to check.</param>
        /// <returns></returns>
        private bool IsWallCompatible(int index)
        {
            // Special indexes belonging to structure rows 0, 10 and 12 count as neighbours that
            // walls join to.
            return (structures[0].indexes.Contains(index) || structures[10].indexes.Contains(index) || structures[12].indexes.Contains(index));
        }

        /// <summary>
        /// Calculates wall offsets for a particular wall structure at x/y tile coordinates
        /// </summary>
        /// <param name="map">The map file that the coordinates apply to</param>
        /// <param name="x">X tile coordinates of the wall structure</param>
        /// <param name="y">Y tile coordinates of the wall structure</param>
        /// <returns>Return offset index for the tail that the wall should be at during this position</returns>
        private int CalculateWallOffset(Map map, int x, int y)
        {
            // Bits 1, 2, 4 and 8 mark a wall-compatible neighbour to the left, above, right and
            // below, giving a frame number from 0 to 15.
            int fO = 0;
            if (x > 0 && IsWallCompatible(map.SpecialIndexes[x - 1, y])) fO += 1;
            if (y > 0 && IsWallCompatible(map.SpecialIndexes[x, y - 1])) fO += 2;
            // The right and lower checks stop at the edge, where the last column and row have no
            // right or lower neighbour.
            if (x < map.Width - 1 && IsWallCompatible(map.SpecialIndexes[x + 1, y])) fO += 4;
            if (y < map.Height - 1 && IsWallCompatible(map.SpecialIndexes[x, y + 1])) fO += 8;
            return fO;
        }

        /// <summary>
        /// Loads a map from the Dune 2000 directory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void loadMapButton_Click(object sender, RoutedEventArgs e)
        {
            // Let user select map
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Dune 2000 map files (*.map)|*.map";
            bool? result = dlg.ShowDialog();
            // Did user canccel the op?
            if (result == true)
            {
                // Nope!
                LoadMap(dlg.FileName, true);
            }
        }

        /// <summary>
        /// Fires when tileset combobox is changed, causing the map to be re-rendered.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tilesetComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Before any map is loaded, changing the tileset does nothing.
            if (!string.IsNullOrEmpty(currentFilename))
            {
                LoadMap(currentFilename, false);
            }
        }

        /// <summary>
        /// Export the file to a PNG file on the hard drive
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exportButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog();
            saveDialog.Filter = "PNG Image (*.png)|*.png";
            // The save dialog suggests the map's file name; the image saved is the current
            // rendered bitmap.
            saveDialog.FileName = Path.GetFileNameWithoutExtension(currentFilename);
            bool? result = saveDialog.ShowDialog();
            if (result == true)
            {
                // Export it
                renderedBitmap.Save(saveDialog.FileName, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Visit the website when label is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void websiteLabel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //Open website
            System.Diagnostics.Process.Start("http://maps.example");
        }

        /// <summary>
        /// About Box, it's trite...but it makes a hobby project look much better.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void aboutButton_Click(object sender, RoutedEventArgs e)
        {
            About f = new About();
            f.Owner = this;
            f.ShowDialog();
        }
    }
}
