// Stand-in for the libsecondlife client library and a Second Life grid: the client and its
// managers, with only the members TerrainSculptor calls. The grid behind them is read from
// grid/grid.txt beside the program (StandInGrid.cs). See README.md.
namespace libsecondlife
{
    using System;
    using System.Threading;

    public class SecondLife
    {
        public AgentThrottle Throttle = new AgentThrottle();
        public Settings Settings = new Settings();
        public NetworkManager Network;
        public TerrainManager Terrain = new TerrainManager();
        public AssetManager Assets = new AssetManager();
        public AgentManager Self = new AgentManager();
        public ObjectManager Objects = new ObjectManager();
        public GridManager Grid = new GridManager();

        private static int sNextLocalID = 1000;
        private int mArrival;

        public SecondLife()
        {
            Network = new NetworkManager(this);
            Self.Client = this;
            StandInGrid.StartMapServer();
        }

        /// <summary>
        /// Puts the avatar into a region, facing east, and stops what the last region was doing.
        /// </summary>
        internal void Arrive(StandInGrid.Region region, LLVector3 position)
        {
            Interlocked.Increment(ref mArrival);
            Simulator sim = new Simulator();
            sim.Name = region.Name;
            sim.WaterHeight = region.WaterHeight;
            sim.Region = region;
            Network.CurrentSim = sim;
            Self.SimPosition = position;
            Self.Movement.Heading = 0.0;
            Self.AutoPilotCancel();
        }

        internal void LeaveRegion()
        {
            Interlocked.Increment(ref mArrival);
            Self.AutoPilotCancel();
        }

        /// <summary>
        /// Starts the region's traffic on a thread of its own, as the real network does: the
        /// bot's own avatar, then every land patch once, in front of or near the avatar first,
        /// and the autopilot's steps, until the avatar leaves the region.
        /// </summary>
        internal void StartRegionThread()
        {
            int arrival = mArrival;
            Simulator sim = Network.CurrentSim;
            Thread thread = new Thread(delegate() { RunRegion(arrival, sim); });
            thread.IsBackground = true;
            thread.Start();
        }

        private void RunRegion(int arrival, Simulator sim)
        {
            ulong handle = ((ulong)(uint)(sim.Region.X * 256) << 32) | (uint)(sim.Region.Y * 256);
            Avatar avatar = new Avatar();
            avatar.Name = Self.FirstName + " " + Self.LastName;
            avatar.LocalID = (uint)Interlocked.Increment(ref sNextLocalID);
            Objects.FireNewAvatar(sim, avatar, handle);

            bool[,] sent = new bool[16, 16];
            for (int tick = 0; arrival == mArrival; tick++)
            {
                if (tick % 8 == 0 && Self.StepAutoPilot())
                {
                    ObjectUpdate update = new ObjectUpdate();
                    update.Avatar = true;
                    update.LocalID = avatar.LocalID;
                    Objects.FireObjectUpdated(sim, update, handle);
                }
                SendNextPatch(sim, sent);
                Thread.Sleep(25);
            }
        }

        private void SendNextPatch(Simulator sim, bool[,] sent)
        {
            LLVector3 pos = Self.SimPosition;
            double heading = Self.Movement.Heading;
            for (int y = 0; y < 16; y++)
            {
                for (int x = 0; x < 16; x++)
                {
                    float dx = x * 16 + 8 - pos.X;
                    float dy = y * 16 + 8 - pos.Y;
                    bool near = dx * dx + dy * dy <= 32 * 32;
                    bool ahead = dx * Math.Cos(heading) + dy * Math.Sin(heading) >= 0.0;
                    if (!sent[x, y] && (near || ahead))
                    {
                        sent[x, y] = true;
                        Terrain.FirePatch(sim, x, y, sim.Region.Patch(x, y));
                        return;
                    }
                }
            }
        }
    }

    public class AgentThrottle
    {
        public float Asset;
        public float Cloud;
        public float Land;
        public float Wind;
        public float Task;
        public float Texture;
    }

    public class Settings
    {
        public bool MULTIPLE_SIMS = true;
        public bool STORE_LAND_PATCHES = true;
        public bool ALWAYS_DECODE_OBJECTS = true;
        public bool ALWAYS_REQUEST_OBJECTS = true;
        public bool ENABLE_SIMSTATS = true;
        public bool FETCH_MISSING_INVENTORY = true;
        public bool ALWAYS_REQUEST_PARCEL_ACL = true;
        public bool ALWAYS_REQUEST_PARCEL_DWELL = true;
        public int MAX_RESEND_COUNT = 3;
    }

    public class NetworkManager
    {
        public enum DisconnectType
        {
            ClientInitiated
        }

        public delegate void LoginCallback(LoginStatus login, string message);
        public delegate void DisconnectedCallback(DisconnectType reason, string message);

        public event LoginCallback OnLogin;
        public event DisconnectedCallback OnDisconnected;

        public Simulator CurrentSim;
        public bool Connected;

        private SecondLife mClient;

        internal NetworkManager(SecondLife client)
        {
            mClient = client;
        }

        /// <summary>
        /// Logs an account of the grid file into the grid's first region, at its centre on the
        /// ground. Anything else fails with the reason.
        /// </summary>
        public bool Login(string firstName, string lastName, string password, string userAgent, string author)
        {
            // Here the account is checked against the grid file and OnLogin is raised before Login
            // returns; libsecondlife instead contacts a login server over the network.
            string reason = StandInGrid.CheckAccount(firstName, lastName, password);
            if (reason != null)
            {
                if (OnLogin != null) OnLogin(LoginStatus.Failed, reason);
                return false;
            }

            StandInGrid.Region region = StandInGrid.Regions[0];
            mClient.Self.FirstName = firstName;
            mClient.Self.LastName = lastName;
            Connected = true;
            mClient.Arrive(region, new LLVector3(128.0f, 128.0f, region.Heights[128, 127]));
            if (OnLogin != null) OnLogin(LoginStatus.Success, "Welcome to " + region.Name);
            mClient.StartRegionThread();
            return true;
        }

        public void Logout()
        {
            mClient.LeaveRegion();
            Connected = false;
            if (OnDisconnected != null) OnDisconnected(DisconnectType.ClientInitiated, "Logged out");
        }
    }

    public class AgentManager
    {
        public enum TeleportStatus
        {
            Failed,
            Finished
        }

        [Flags]
        public enum TeleportFlags
        {
            Default = 0
        }

        public delegate void TeleportCallback(string message, TeleportStatus status, TeleportFlags flags);

        public event TeleportCallback OnTeleport;

        public AgentMovement Movement = new AgentMovement();
        public string FirstName = "";
        public string LastName = "";
        public LLVector3 SimPosition;

        internal SecondLife Client;
        private bool mAutoPilot;
        private LLVector3 mAutoPilotTarget;

        public void Teleport(string simName, LLVector3 position)
        {
            StandInGrid.Region region = StandInGrid.FindRegion(simName);
            if (region == null)
            {
                if (OnTeleport != null) OnTeleport("No region named " + simName, TeleportStatus.Failed, TeleportFlags.Default);
                return;
            }

            Client.Arrive(region, position);
            if (OnTeleport != null) OnTeleport("Arrived in " + region.Name, TeleportStatus.Finished, TeleportFlags.Default);
            Client.StartRegionThread();
        }

        /// <summary>
        /// Only stores the target, which StepAutoPilot approaches 4 m at a time on the region
        /// thread; libsecondlife instead asks the simulator to move the avatar there.
        /// </summary>
        public void AutoPilotLocal(int localX, int localY, float z)
        {
            mAutoPilotTarget = new LLVector3(localX, localY, z);
            mAutoPilot = true;
        }

        public void AutoPilotCancel()
        {
            mAutoPilot = false;
        }

        /// <summary>
        /// Moves the avatar up to 4 m toward the autopilot's target; false when it isn't moving.
        /// </summary>
        internal bool StepAutoPilot()
        {
            if (!mAutoPilot) return false;

            LLVector3 pos = SimPosition;
            float dx = mAutoPilotTarget.X - pos.X;
            float dy = mAutoPilotTarget.Y - pos.Y;
            float dz = mAutoPilotTarget.Z - pos.Z;
            float dist = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
            float step = Math.Min(1.0f, 4.0f / Math.Max(dist, 4.0f));
            SimPosition = new LLVector3(pos.X + dx * step, pos.Y + dy * step, pos.Z + dz * step);
            if (dist <= 4.0f) mAutoPilot = false;
            return true;
        }
    }

    public class AgentMovement
    {
        public bool Fly;
        internal double Heading;

        /// <summary>
        /// Only records the heading, ignoring reliable and sending nothing; libsecondlife sends an
        /// agent update with the new body rotation to the simulator.
        /// </summary>
        public void UpdateFromHeading(double heading, bool reliable)
        {
            Heading = heading;
        }
    }

    public class TerrainManager
    {
        public delegate void LandPatchCallback(Simulator simulator, int x, int y, int width, float[] data);

        public event LandPatchCallback OnLandPatch;

        internal void FirePatch(Simulator sim, int x, int y, float[] data)
        {
            if (OnLandPatch != null) OnLandPatch(sim, x, y, 16, data);
        }
    }

    public class AssetManager
    {
        public delegate void ImageReceivedCallback(ImageDownload image, AssetTexture asset);

        public event ImageReceivedCallback OnImageReceived;

        /// <summary>
        /// The callback runs at once on the caller's thread with an empty ImageDownload and a null
        /// asset; libsecondlife raises it later, from its network thread, when the transfer ends.
        /// </summary>
        public void RequestImage(LLUUID imageID, ImageType type)
        {
            // The stand-in grid serves no image assets
            if (OnImageReceived != null) OnImageReceived(new ImageDownload(), null);
        }
    }

    public class ObjectManager
    {
        public delegate void NewAvatarCallback(Simulator simulator, Avatar avatar, ulong regionHandle, ushort timeDilation);
        public delegate void ObjectUpdatedCallback(Simulator simulator, ObjectUpdate update, ulong regionHandle, ushort timeDilation);

        public event NewAvatarCallback OnNewAvatar;
        public event ObjectUpdatedCallback OnObjectUpdated;

        internal void FireNewAvatar(Simulator sim, Avatar avatar, ulong handle)
        {
            // Time dilation is fixed at ushort.MaxValue here and in FireObjectUpdated;
            // libsecondlife passes the value carried by each update packet.
            if (OnNewAvatar != null) OnNewAvatar(sim, avatar, handle, ushort.MaxValue);
        }

        internal void FireObjectUpdated(Simulator sim, ObjectUpdate update, ulong handle)
        {
            if (OnObjectUpdated != null) OnObjectUpdated(sim, update, handle, ushort.MaxValue);
        }
    }

    public class GridManager
    {
        /// <summary>
        /// Looks the name up locally and ignores layer; libsecondlife requests the region's map
        /// block from the grid and waits for the reply.
        /// </summary>
        public bool GetGridRegion(string name, GridLayerType layer, out GridRegion region)
        {
            region = new GridRegion();
            StandInGrid.Region found = StandInGrid.FindRegion(name);
            if (found == null) return false;

            region.Name = found.Name;
            region.X = found.X;
            region.Y = found.Y;
            region.MapImageID = found.MapImageID;
            return true;
        }
    }
}
