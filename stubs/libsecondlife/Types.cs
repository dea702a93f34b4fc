// Stand-in for the libsecondlife client library and a Second Life grid: the plain value types
// and enums that TerrainSculptor uses, no more. See README.md.
namespace libsecondlife
{
    using System;

    public enum LoginStatus
    {
        Failed,
        Success
    }

    public enum GridLayerType
    {
        Terrain
    }

    public enum ImageType
    {
        Normal
    }

    public struct LLVector3
    {
        public float X;
        public float Y;
        public float Z;

        public LLVector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct LLUUID
    {
        private Guid mGuid;

        public LLUUID(string val)
        {
            mGuid = new Guid(val);
        }

        public override string ToString()
        {
            return mGuid.ToString();
        }
    }

    public struct GridRegion
    {
        public string Name;
        public int X;
        public int Y;
        public LLUUID MapImageID;
    }

    public struct ObjectUpdate
    {
        public bool Avatar;
        public uint LocalID;
    }

    public class Simulator
    {
        public string Name;
        public float WaterHeight;
        internal StandInGrid.Region Region;
    }

    public class Avatar
    {
        public string Name;
        public uint LocalID;
    }

    public class ImageDownload
    {
    }

    public class AssetTexture
    {
        public ManagedImage Image;
    }

    public class ManagedImage
    {
        /// <summary>
        /// This stub always throws, unlike libsecondlife, whose ManagedImage exports its pixels as
        /// TGA bytes.
        /// </summary>
        public byte[] ExportTGA()
        {
            throw new NotSupportedException("The stand-in grid serves no image assets");
        }
    }
}
