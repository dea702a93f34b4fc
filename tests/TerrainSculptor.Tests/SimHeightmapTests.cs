/*
 * Unit tests of SimHeightmap that fill its 256x256 Data grid by hand, then check the binary .elv
 * round trip, the sculpty bitmap's chosen scale and bottom, and the grayscale and hue renderings.
 * Each test starts from a uniform grid built by Flat, changes a few heights and reads back the
 * pixels those heights map to.
 */
namespace TerrainSculptor.Tests
{
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using Xunit;

    public class SimHeightmapTests
    {
        private static SimHeightmap Flat(float inHeight)
        {
            SimHeightmap elev = new SimHeightmap("Test");
            for (int y = 0; y < 256; y++)
            {
                for (int x = 0; x < 256; x++)
                {
                    elev.Data[x, y] = inHeight;
                }
            }
            return elev;
        }

        [Fact]
        public void ElvFileReadsBackTheSameHeights()
        {
            SimHeightmap elev = Flat(21.5f);
            elev.Data[3, 250] = 42.25f;
            elev.Data[255, 0] = -1.5f;
            string path = Path.GetTempFileName();
            elev.WriteBinaryFile(path);

            SimHeightmap read = new SimHeightmap();
            read.ReadBinaryFile(path);

            // 4 bytes for each of the 256*256 heights, leaving no room in the file for a header.
            Assert.Equal(256 * 256 * 4, new FileInfo(path).Length);
            // Cast<float> flattens both 2D arrays in the same order, so every height is compared
            // in place, not only the two that were changed.
            Assert.Equal(elev.Data.Cast<float>(), read.Data.Cast<float>());
            File.Delete(path);
        }

        [Fact]
        public void SculptyScaleAndBottomFollowTheHeightRange()
        {
            // Within 0..255: bottom 0, scale 1, one blue step a metre; the outer ring is at blue 0.
            // Vertex (1, 1), pixel (2, 2), samples the north-west corner.
            SimHeightmap elev = Flat(30.0f);
            elev.Data[0, 0] = 100.0f;
            float scale = 0.0f;
            float bottom = 0.0f;
            // The call writes the scale and bottom it picked back through the ref arguments; their
            // starting zeros are what the first assert replaces.
            Bitmap image = elev.CreateSculptyBitmap(ref scale, ref bottom);
            Assert.Equal(new Size(64, 64), image.Size);
            Assert.Equal(new float[] { 1.0f, 0.0f }, new float[] { scale, bottom });
            Assert.Equal(100, image.GetPixel(2, 2).B);
            Assert.Equal(30, image.GetPixel(5, 5).B);
            Assert.Equal(0, image.GetPixel(0, 0).B);

            // Below 0: the bottom is the lowest height
            elev.Data[0, 0] = -10.0f;
            image = elev.CreateSculptyBitmap(ref scale, ref bottom);
            Assert.Equal(new float[] { 1.0f, -10.0f }, new float[] { scale, bottom });
            // The flat 30 m now lies 40 metres above the new bottom: (30 - (-10)) / 1 = 40.
            Assert.Equal(40, image.GetPixel(5, 5).B);

            // Above 255: the smallest whole scale that fits the range
            elev.Data[0, 0] = 600.0f;
            image = elev.CreateSculptyBitmap(ref scale, ref bottom);
            // The range runs from 30 to 600, 570 metres; 570 / 255 is about 2.24, so the next
            // whole scale is 3, and the corner pixel is (600 - 30) / 3 = 190.
            Assert.Equal(new float[] { 3.0f, 30.0f }, new float[] { scale, bottom });
            Assert.Equal(190, image.GetPixel(2, 2).B);
        }

        [Fact]
        public void GrayscaleRunsFromBlackAtTheLowestToWhiteAtTheHighest()
        {
            SimHeightmap elev = Flat(10.0f);
            elev.Data[7, 9] = -5.0f;
            elev.Data[200, 100] = 50.0f;
            // With -5 as the lowest and 50 as the highest height, the flat 10 m lands on a grey
            // between the two, which is not asserted.
            Bitmap image = elev.CreateGrayscaleBitmap();
            Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), image.GetPixel(7, 9).ToArgb());
            Assert.Equal(Color.FromArgb(255, 255, 255).ToArgb(), image.GetPixel(200, 100).ToArgb());
        }

        [Fact]
        public void HueColoursBelowAndAboveTheWater()
        {
            SimHeightmap elev = Flat(10.0f);
            elev.Data[1, 1] = 50.0f;
            Bitmap image = elev.CreateHueBitmap(0.0f, 100.0f, 20.0f);
            // Below: hue 250 at saturation 0.625; above: hue 72.5, halfway from 145 down to 0
            Assert.Equal(Color.FromArgb(122, 96, 255).ToArgb(), image.GetPixel(0, 0).ToArgb());
            // Hue 72.5 is 12.5 degrees past yellow, so red falls to 255 * (1 - 12.5/60) = 202
            // while green stays full.
            Assert.Equal(Color.FromArgb(202, 255, 0).ToArgb(), image.GetPixel(1, 1).ToArgb());
        }
    }
}
