namespace TerrainSculptor
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;

    /// <summary>
    /// One region's 256x256 terrain heights, indexed [x, y] in image coordinates (row y = 0 is
    /// the north edge), filled as 16x16 blocks arrive.
    /// </summary>
    public class SimHeightmap
    {
        private const int SIZE = 256;
        private const int BLOCKS = 16;
        // A sculpt map of 64x64 pixels is read as a 32x32 grid of vertices
        private const int SCULPT_VERTS = 32;

        private float[,] mData = new float[SIZE, SIZE];
        private bool[,] mFilled = new bool[BLOCKS, BLOCKS];
        private int mUnfilledBlocks = BLOCKS * BLOCKS;
        private string mSimName = "";
        private float mWaterHeight = 20.0f;

        public SimHeightmap()
        {
        }

        public SimHeightmap(string simName)
        {
            mSimName = simName;
        }

        public string SimName
        {
            get { return mSimName; }
            set { mSimName = value; }
        }

        public float WaterHeight
        {
            get { return mWaterHeight; }
            set { mWaterHeight = value; }
        }

        public float[,] Data
        {
            get { return mData; }
        }

        public int UnfilledBlocksCount
        {
            get { return mUnfilledBlocks; }
        }

        public bool BlockFilled(int inX, int inY)
        {
            return mFilled[inX, inY];
        }

        public void MarkBlockFilled(int inX, int inY)
        {
            if (!mFilled[inX, inY])
            {
                mFilled[inX, inY] = true;
                mUnfilledBlocks--;
            }
        }

        public void FindMinMax(ref float outMin, ref float outMax)
        {
            outMin = float.MaxValue;
            outMax = float.MinValue;
            foreach (float height in mData)
            {
                if (height < outMin) outMin = height;
                if (height > outMax) outMax = height;
            }
        }

        /// <summary>
        /// Writes the heights alone as 4-byte floats, row by row from the north edge.
        /// </summary>
        public void WriteBinaryFile(string inPath)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(inPath)))
            {
                for (int y = 0; y < SIZE; y++)
                {
                    for (int x = 0; x < SIZE; x++)
                    {
                        writer.Write(mData[x, y]);
                    }
                }
            }
        }

        public void ReadBinaryFile(string inPath)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(inPath)))
            {
                for (int y = 0; y < SIZE; y++)
                {
                    for (int x = 0; x < SIZE; x++)
                    {
                        mData[x, y] = reader.ReadSingle();
                    }
                }
            }
        }

        /// <summary>
        /// Below the water, hue 250 with saturation from 1.0 at height 0 to 0.25 at the
        /// waterline; above it, hue from 145 at the bottom to 0 at bottom + range.
        /// </summary>
        public Bitmap CreateHueBitmap(float inBottom, float inRange, float inWater)
        {
            Bitmap image = new Bitmap(SIZE, SIZE, PixelFormat.Format24bppRgb);
            for (int y = 0; y < SIZE; y++)
            {
                for (int x = 0; x < SIZE; x++)
                {
                    float height = mData[x, y];
                    float hue = 145.0f - (height - inBottom) / inRange * 145.0f;
                    float sat = 1.0f;
                    if (height < inWater)
                    {
                        if (height < 0.0f) height = 0.0f;
                        hue = 250.0f;
                        sat = ((inWater - height) / inWater) * 0.75f + 0.25f;
                    }
                    image.SetPixel(x, y, HeightmapUtil.RGBColorFromHSV(hue, sat, 1.0d));
                }
            }
            return image;
        }

        /// <summary>
        /// The heights as shades of grey, lowest black and highest white.
        /// </summary>
        public Bitmap CreateGrayscaleBitmap()
        {
            float min = 0.0f;
            float max = 0.0f;
            FindMinMax(ref min, ref max);
            float range = (max > min) ? max - min : 1.0f;

            Bitmap image = new Bitmap(SIZE, SIZE, PixelFormat.Format24bppRgb);
            for (int y = 0; y < SIZE; y++)
            {
                for (int x = 0; x < SIZE; x++)
                {
                    int gray = (int)Math.Round((mData[x, y] - min) / range * 255.0f);
                    image.SetPixel(x, y, Color.FromArgb(gray, gray, gray));
                }
            }
            return image;
        }

        /// <summary>
        /// A 64x64 sculpt map: red runs west to east and green south to north across the map,
        /// blue is (height - bottom) / scale. The outer ring of vertices, at blue 0, makes the
        /// prim's sides, and the terrain fills the vertices inside it. Bottom stays 0 and scale 1
        /// while every height lies within 0..255; otherwise bottom is the lowest height and scale
        /// the smallest whole number that brings the highest within 255.
        /// </summary>
        public Bitmap CreateSculptyBitmap(ref float outScale, ref float outBottom)
        {
            float min = 0.0f;
            float max = 0.0f;
            FindMinMax(ref min, ref max);
            outScale = 1.0f;
            outBottom = 0.0f;
            if (min < 0.0f || max > 255.0f)
            {
                outBottom = min;
                outScale = Math.Max(1.0f, (float)Math.Ceiling((max - min) / 255.0f));
            }

            int last = SCULPT_VERTS - 1;
            Bitmap image = new Bitmap(SCULPT_VERTS * 2, SCULPT_VERTS * 2, PixelFormat.Format24bppRgb);
            for (int j = 0; j < SCULPT_VERTS; j++)
            {
                for (int i = 0; i < SCULPT_VERTS; i++)
                {
                    int blue = 0;
                    if (i > 0 && i < last && j > 0 && j < last)
                    {
                        float height = mData[(i - 1) * (SIZE - 1) / (last - 2), (j - 1) * (SIZE - 1) / (last - 2)];
                        blue = (int)Math.Round((height - outBottom) / outScale);
                    }
                    Color vertex = Color.FromArgb(i * 255 / last, 255 - j * 255 / last, blue);
                    for (int p = 0; p < 4; p++)
                    {
                        image.SetPixel(i * 2 + p % 2, j * 2 + p / 2, vertex);
                    }
                }
            }
            return image;
        }
    }
}
