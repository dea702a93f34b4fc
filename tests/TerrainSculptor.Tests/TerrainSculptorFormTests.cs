namespace TerrainSculptor.Tests
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;

    /// <summary>
    /// The main form driven against the stand-in grid: each dialog the form opens is
    /// filled and confirmed by a timer, and any other window (a message box) is closed and its
    /// caption kept in mMessages, so nothing waits for a click.
    /// </summary>
    public class TerrainSculptorFormTests : IDisposable
    {
        /// <summary>
        /// Private instance members only; public or static ones are not found with these flags.
        /// </summary>
        private const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// The folder beside the test binaries where the auto-saved files are checked for; the
        /// constructor creates it.
        /// </summary>
        private static readonly string sSaveDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "save");

        private TerrainSculptorForm mForm = new TerrainSculptorForm();
        private System.Windows.Forms.Timer mDialogTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// One-shot handler for the next dialog; the tick clears it once used, so later windows
        /// count as messages.
        /// </summary>
        private Action<Form> mAnswer;
        /// <summary>
        /// The dialog already handed to mAnswer; later ticks skip it while it stays open, so it is
        /// neither answered twice nor closed as a message.
        /// </summary>
        private Form mAnswered;
        /// <summary>
        /// Captions joined with ";", such as "Error Logging In;", so a test can check both which
        /// windows appeared and in what order.
        /// </summary>
        private string mMessages = "";

        public TerrainSculptorFormTests()
        {
            Directory.CreateDirectory(sSaveDir);
            // As under .NET's debugger: a control touched off the UI thread throws
            Control.CheckForIllegalCrossThreadCalls = true;
            mDialogTimer.Interval = 100;
            mDialogTimer.Tick += delegate
            {
                // A snapshot, because closing a form changes Application.OpenForms, and changing a
                // collection while enumerating it throws.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (dialog == mForm || dialog == mAnswered || !dialog.Visible) continue;
                    if (mAnswer != null)
                    {
                        // Answered later, as a tick that is still running doesn't come again
                        mForm.BeginInvoke(mAnswer, dialog);
                        mAnswer = null;
                        mAnswered = dialog;
                    }
                    else
                    {
                        mMessages += dialog.Text + ";";
                        dialog.Close();
                    }
                }
            };
            mDialogTimer.Start();
            // Showing the form and pumping half a second lets it load and draw before a test
            // touches it.
            mForm.Show();
            Pump(() => false, 0.5);
        }

        public void Dispose()
        {
            mForm.Close();
            mDialogTimer.Dispose();
        }

        private static T Get<T>(object inObj, string inField)
        {
            // A misspelt field name gives null from GetField and then a NullReferenceException; a
            // field of another type throws InvalidCastException.
            return (T)inObj.GetType().GetField(inField, PRIVATE).GetValue(inObj);
        }

        private string Text(string inControl)
        {
            return Get<Control>(mForm, inControl).Text;
        }

        private void Click(string inHandler)
        {
            // The handler runs on the test thread with the form as sender; an exception inside it
            // arrives wrapped in a TargetInvocationException.
            typeof(TerrainSculptorForm).GetMethod(inHandler, PRIVATE).Invoke(mForm, new object[] { mForm, EventArgs.Empty });
        }

        /// <summary>
        /// Opens a dialog through the form's handler; the timer sets its fields and presses a button.
        /// </summary>
        private void ClickThroughDialog(string inHandler, string inButton, params object[] inFields)
        {
            // Fields come in name and value pairs, such as "numX", 150: a NumericUpDown takes an
            // int, any other control a string as its Text.
            mAnswer = delegate(Form dialog)
            {
                for (int i = 0; i < inFields.Length; i += 2)
                {
                    Control field = Get<Control>(dialog, (string)inFields[i]);
                    if (field is NumericUpDown) ((NumericUpDown)field).Value = (int)inFields[i + 1];
                    else field.Text = (string)inFields[i + 1];
                }
                Get<Button>(dialog, inButton).PerformClick();
            };
            Click(inHandler);
        }

        private static bool Pump(Func<bool> inDone, double inSeconds)
        {
            // Returns the condition's last value, so a timeout fails the Assert.True around it;
            // with () => false it simply runs the message loop for the whole time.
            DateTime end = DateTime.Now.AddSeconds(inSeconds);
            while (!inDone() && DateTime.Now < end)
            {
                Application.DoEvents();
                // The short sleep keeps the loop from spinning a core between message checks.
                Thread.Sleep(20);
            }
            return inDone();
        }

        private void LogIn(string inPassword)
        {
            ClickThroughDialog("btnLogin_Click", "btnLogin",
                "txtFirstName", "Terra", "txtLastName", "Sculptor", "txtPassword", inPassword);
            Pump(() => false, 0.5);
        }

        [Fact]
        public void LogInCapturesTheRegionRotatesItCompleteAndAutoSaves()
        {
            Assert.Equal("Terrain Sculptor 1.1.0.0 - Not logged in", mForm.Text);
            Assert.False(Get<Button>(mForm, "btnTeleport").Enabled || Get<Button>(mForm, "btnMoveTo").Enabled);
            // Old Brightwater files are deleted so that the Exists checks below prove this run
            // wrote them.
            foreach (string file in Directory.GetFiles(sSaveDir, "Brightwater*")) File.Delete(file);

            // A wrong password brings up one message box, which the timer closes and records.
            LogIn("wrong");
            Assert.Equal("Error Logging In;", mMessages);
            Assert.Equal("Login...", Text("btnLogin"));

            // The save options are set before the good login, as the files are written once the
            // region is captured.
            Get<CheckBox>(mForm, "chkSaveElv").Checked = true;
            Get<CheckBox>(mForm, "chkSaveGray").Checked = true;
            Get<CheckBox>(mForm, "chkSaveWebMap").Checked = true;
            Get<CheckBox>(mForm, "chkSaveSculptyDecal").Checked = false;
            LogIn("heightmap");
            Assert.Equal("Terrain Sculptor 1.1.0.0 - Logged in as Terra Sculptor to Brightwater", mForm.Text);
            Assert.Equal("Brightwater", Text("lblSimName"));
            Assert.Equal("Logout", Text("btnLogin"));
            Assert.False(Get<ToolStripMenuItem>(mForm, "mnuOpenHeightMap").Enabled);
            Assert.True(Get<Button>(mForm, "btnTeleport").Enabled && Get<Button>(mForm, "btnMoveTo").Enabled);

            // The map tile is saved, the unticked decal is not
            Assert.True(File.Exists(Path.Combine(sSaveDir, "BrightwaterMap.jpg")));
            Assert.False(File.Exists(Path.Combine(sSaveDir, "BrightwaterDecal.jpg")));

            // Facing east, the west of the region has not come in
            Assert.True(Pump(() => Text("lblMax") != float.MinValue.ToString(), 5));
            Pump(() => false, 2);
            // Out of 256 blocks (see the Stonehill check below), at least 56 have come in while at
            // least one has not.
            Assert.InRange(Get<SimHeightmap>(mForm, "mElev").UnfilledBlocksCount, 1, 200);

            // The first click starts rotating and the second stops it; the grayscale file is
            // waited for for up to a minute in between.
            Click("btnSweep_Click");
            Assert.Equal("Stop Rotate", Text("btnSweep"));
            Assert.True(Pump(() => File.Exists(Path.Combine(sSaveDir, "BrightwaterGray.png")), 60));
            Click("btnSweep_Click");
            Assert.Equal("Rotate", Text("btnSweep"));
            Assert.True(File.Exists(Path.Combine(sSaveDir, "BrightwaterSculpt.png")));
            Assert.Equal("75", Text("lblTop"));
            Assert.Equal("0", Text("lblBottom"));
            Assert.Equal("20", Text("lblWater"));

            // The saved heights are the region's, in place: the grid's image times its 64 m white
            SimHeightmap saved = new SimHeightmap();
            saved.ReadBinaryFile(Path.Combine(sSaveDir, "Brightwater.elv"));
            using (Bitmap grid = new Bitmap(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "grid", "Brightwater.png")))
            {
                foreach (Point p in new Point[] { new Point(0, 0), new Point(200, 17), new Point(77, 250), new Point(255, 255) })
                {
                    // Expected height is red * 64 / 255, such as 128 * 64 / 255 = 32.125 m,
                    // compared to 3 decimal places.
                    Assert.Equal(grid.GetPixel(p.X, p.Y).R * 64.0f / 255.0f, saved.Data[p.X, p.Y], 3);
                }
            }
            // The sea in the west is shown in the water's blue
            Assert.Equal(255, Get<Bitmap>(mForm, "mTerrImage").GetPixel(2, 128).B);
            // Apart from the wrong password's message box, no window appeared during the whole
            // run.
            Assert.Equal("", mMessages.Replace("Error Logging In;", ""));
        }

        [Fact]
        public void SaveMenusShowAFailedWrite()
        {
            // Each handler's file dialog is answered with a path that cannot be created, so both
            // handlers should end in their error box.
            foreach (string handler in new string[] { "mnuSaveHeightmapAs_Click", "mnuSaveGrayscale_Click" })
            {
                // The file dialog's name box has the focus; /proc takes no new file
                mAnswer = delegate(Form dialog)
                {
                    dialog.ActiveControl.Text = "/proc/terrain";
                    // The Save button is found by its caption, as it has no private field on the
                    // dialog.
                    dialog.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
                };
                Click(handler);
            }
            // One message per handler, in the order the handlers ran.
            Assert.Equal("Error Saving Heightmap;Error Saving Grayscale;", mMessages);
        }

        [Fact]
        public void TeleportMoveToAndLogOut()
        {
            LogIn("heightmap");

            ClickThroughDialog("btnTeleport_Click", "btnTeleport", "txtSimName", "Stonehill");
            Assert.Equal("Stonehill", Text("lblSimName"));
            Assert.EndsWith("to Stonehill", mForm.Text);
            Assert.True(File.Exists(Path.Combine(sSaveDir, "StonehillDecal.jpg")));
            // The new region's heights replace the old, so the wait is for Stonehill's name and at
            // least one filled block.
            Assert.True(Pump(() => Get<SimHeightmap>(mForm, "mElev").SimName == "Stonehill"
                && Get<SimHeightmap>(mForm, "mElev").UnfilledBlocksCount < 256, 5));

            // An unknown region gives a message box and leaves the avatar in Stonehill.
            ClickThroughDialog("btnTeleport_Click", "btnTeleport", "txtSimName", "Nowhere");
            Pump(() => false, 0.5);
            Assert.Equal("Teleport Failed;", mMessages);
            Assert.Equal("Stonehill", Text("lblSimName"));

            ClickThroughDialog("btnMoveTo_Click", "btnMove", "numX", 150, "numY", 120, "numZ", 50);
            Assert.Equal("Stop Moving", Text("btnMoveTo"));
            // Up to 10 seconds for the avatar to reach the target in x and y.
            Assert.True(Pump(() => Text("lblAvX") == "150" && Text("lblAvY") == "120", 10));

            // Arrival leaves the caption; a second press stops the avatar short of its target
            Click("btnMoveTo_Click");
            // Heading 130 metres west from x 150; the click below comes once the avatar has left
            // 150.
            ClickThroughDialog("btnMoveTo_Click", "btnMove", "numX", 20, "numY", 120, "numZ", 50);
            Assert.True(Pump(() => Text("lblAvX") != "150", 5));
            Click("btnMoveTo_Click");
            Assert.Equal("Move To...", Text("btnMoveTo"));
            Pump(() => false, 0.5);
            // Read half a second after the stop, then again a second later: the avatar must not
            // have moved and must not have reached x 20.
            string stoppedAt = Text("lblAvX");
            Pump(() => false, 1);
            Assert.Equal(stoppedAt, Text("lblAvX"));
            Assert.NotEqual("20", stoppedAt);

            // While logged in, the login button's handler logs out.
            Click("btnLogin_Click");
            Assert.Equal("Logged Out", Text("lblNetworkStatus"));
            Assert.Equal("Terrain Sculptor 1.1.0.0 - Not logged in", mForm.Text);
            Assert.Equal("Login...", Text("btnLogin"));
            Assert.False(Get<Button>(mForm, "btnTeleport").Enabled);
            Assert.Equal("", Text("lblAvX"));
        }
    }
}
