// Stand-in for a Second Life grid, behind the libsecondlife stand-in: its accounts and regions
// come from grid/grid.txt beside the program, each region's terrain from a grey heightmap image,
// and its web map tiles are rendered from that terrain and served on the loopback address that
// the program's MapImageUrl setting names. See README.md.
namespace libsecondlife
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Net;
    using System.Threading;

    internal static class StandInGrid
    {
        internal class Region
        {
            public string Name;
            public int X;
            public int Y;
            public float WaterHeight;
            public LLUUID MapImageID;
            // Heights in metres, [x, y] in image coordinates: row y = 0 is the north edge
            public float[,] Heights = new float[256, 256];

            /// <summary>
            /// The 16x16 heights of patch (x, y), row by row, with y growing northward.
            /// </summary>
            public float[] Patch(int x, int y)
            {
                float[] data = new float[256];
                for (int row = 0; row < 16; row++)
                {
                    for (int col = 0; col < 16; col++)
                    {
                        data[row * 16 + col] = Heights[x * 16 + col, 255 - (y * 16 + row)];
                    }
                }
                return data;
            }
        }

        public static readonly List<Region> Regions = new List<Region>();
        private static readonly List<string[]> sAccounts = new List<string[]>();
        private static HttpListener sMapServer;

        static StandInGrid()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "grid");
            foreach (string line in File.ReadAllLines(Path.Combine(dir, "grid.txt")))
            {
                string[] f = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 4 && f[0] == "account")
                {
                    sAccounts.Add(f);
                }
                else if (f.Length == 8 && f[0] == "region")
                {
                    Region region = new Region();
                    region.Name = f[1];
                    region.X = int.Parse(f[2]);
                    region.Y = int.Parse(f[3]);
                    region.WaterHeight = float.Parse(f[4]);
                    float white = float.Parse(f[6]);
                    region.MapImageID = new LLUUID(f[7]);
                    using (Bitmap image = new Bitmap(Path.Combine(dir, f[5])))
                    {
                        for (int y = 0; y < 256; y++)
                        {
                            for (int x = 0; x < 256; x++)
                            {
                                region.Heights[x, y] = image.GetPixel(x, y).R * white / 255.0f;
                            }
                        }
                    }
                    Regions.Add(region);
                }
            }
        }

        /// <summary>
        /// Null when the grid file has this account, else why it can't log in.
        /// </summary>
        public static string CheckAccount(string firstName, string lastName, string password)
        {
            foreach (string[] account in sAccounts)
            {
                if (String.Equals(account[1], firstName, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(account[2], lastName, StringComparison.OrdinalIgnoreCase))
                {
                    return account[3] == password ? null : "Incorrect password for " + firstName + " " + lastName;
                }
            }
            return "No account named '" + firstName + " " + lastName + "' on this grid";
        }

        public static Region FindRegion(string name)
        {
            foreach (Region region in Regions)
            {
                if (String.Equals(region.Name, name, StringComparison.OrdinalIgnoreCase)) return region;
            }
            return null;
        }

        /// <summary>
        /// Serves map-1-X-Y-objects.jpg for each region, once per process, at the MapImageUrl
        /// setting's address.
        /// </summary>
        public static void StartMapServer()
        {
            string url = ConfigurationManager.AppSettings["MapImageUrl"];
            lock (sAccounts)
            {
                if (sMapServer != null || url == null) return;
                sMapServer = new HttpListener();
                sMapServer.Prefixes.Add(url);
                sMapServer.Start();
            }
            Thread thread = new Thread(ServeMapTiles);
            thread.IsBackground = true;
            thread.Start();
        }

        private static void ServeMapTiles()
        {
            while (true)
            {
                HttpListenerContext context = sMapServer.GetContext();
                string[] f = Path.GetFileName(context.Request.Url.AbsolutePath).Split('-');
                Region found = null;
                foreach (Region region in Regions)
                {
                    if (f.Length == 5 && f[4] == "objects.jpg"
                        && f[2] == region.X.ToString() && f[3] == region.Y.ToString()) found = region;
                }
                if (found == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    context.Response.ContentType = "image/jpeg";
                    using (Bitmap tile = RenderMapTile(found))
                    {
                        tile.Save(context.Response.OutputStream, ImageFormat.Jpeg);
                    }
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// The region seen from above, north up: water blue, deeper darker, land from green at
        /// the shore to pale at the highest point.
        /// </summary>
        private static Bitmap RenderMapTile(Region region)
        {
            float top = region.WaterHeight + 1.0f;
            foreach (float height in region.Heights) top = Math.Max(top, height);

            Bitmap tile = new Bitmap(256, 256, PixelFormat.Format24bppRgb);
            for (int y = 0; y < 256; y++)
            {
                for (int x = 0; x < 256; x++)
                {
                    float h = region.Heights[x, y];
                    if (h < region.WaterHeight)
                    {
                        float depth = Math.Min(1.0f, (region.WaterHeight - h) / region.WaterHeight);
                        tile.SetPixel(x, y, Color.FromArgb(20, (int)(110 - 70 * depth), (int)(200 - 90 * depth)));
                    }
                    else
                    {
                        float t = (h - region.WaterHeight) / (top - region.WaterHeight);
                        tile.SetPixel(x, y, Color.FromArgb((int)(60 + 170 * t), (int)(130 + 90 * t), (int)(50 + 150 * t)));
                    }
                }
            }
            return tile;
        }
    }
}
