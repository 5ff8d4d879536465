/*
 * Tests the plug-in by loading its built assembly through PlugInHost and running commands on
 * documents whose active view is chosen per test. Each test gets a fresh HOME folder and captures
 * Console.Out, and Dispose restores both and deletes the folder. Run snapshots the kickrender
 * process ids before a command and ends any new ones afterwards, recording them in startedApps.
 * StaleFile plants an old file in the snapshot folder so tests can see whether a command cleared
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using HelloRhinoCommon;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Runtime;
using Xunit;

// HOME and Console.Out are process-wide, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KickRenderPlugin.Tests
{
    /// <summary>
    /// Runs the commands through the stand-in Rhino's loader, as the program does, with HOME pointed at
    /// a fresh folder and the command history read from Console.Out.
    /// </summary>
    public class CommandTests : IDisposable
    {
        /// <summary>
        /// The host loads this same file, so the commands tested are the ones the test project
        /// references.
        /// </summary>
        private static readonly string PlugInPath = typeof(HelloRhinoCommonPlugin).Assembly.Location;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random folder.
        /// </summary>
        private readonly string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string oldHome = Environment.GetEnvironmentVariable("HOME");
        private readonly TextWriter oldOut = Console.Out;
        private readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Filled only by Run; an empty list means no command started a kickrender process.
        /// </summary>
        private readonly List<int> startedApps = new List<int>();

        public CommandTests()
        {
            Directory.CreateDirectory(home);
            // The snapshot folder is built from the user profile, which is read from HOME, so
            // snapshots land under home.
            Environment.SetEnvironmentVariable("HOME", home);
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetOut(oldOut);
            Environment.SetEnvironmentVariable("HOME", oldHome);
            // Recursive, so snapshots and the copied sleep program go too.
            Directory.Delete(home, true);
        }

        private string BeforeFolder
        {
            // Must match the path the kickrender program lists its snapshots from.
            get { return Path.Combine(home, "Documents", "KickRender", "Images", "before"); }
        }

        private string StaleFile()
        {
            Directory.CreateDirectory(BeforeFolder);
            // A successful KickRender must remove this, and a failed one must keep it.
            string path = Path.Combine(BeforeFolder, "stale.png");
            File.WriteAllText(path, "old");
            return path;
        }

        private static HashSet<int> AppIds()
        {
            return new HashSet<int>(Process.GetProcessesByName("kickrender").Select(p => p.Id));
        }

        // The rendering app may be installed: every kickrender process the command started is ended
        // by its id, so the tests pass alike with and without it.
        private Result? Run(string name, RhinoView view)
        {
            // Only ids missing here are ended, so an app already open survives: before {100},
            // after {100, 205} ends only 205.
            HashSet<int> before = AppIds();
            // A new host per run recreates the plug-in and its commands each time.
            Result? result = new PlugInHost(PlugInPath).Run(name, new RhinoDoc(view));
            foreach (int id in AppIds().Where(id => !before.Contains(id)))
            {
                startedApps.Add(id);
                using (Process process = Process.GetProcessById(id))
                {
                    process.Kill();
                    // Waiting makes sure the process is gone before a later AppIds call.
                    process.WaitForExit();
                }
            }
            return result;
        }

        [Fact]
        public void LoadingThePlugInCreatesItAndRegistersBothCommands()
        {
            // Kept so the test can show that loading created a new plug-in instance.
            HelloRhinoCommonPlugin previous = HelloRhinoCommonPlugin.Instance;

            var host = new PlugInHost(PlugInPath);

            Assert.NotNull(HelloRhinoCommonPlugin.Instance);
            Assert.NotSame(previous, HelloRhinoCommonPlugin.Instance);
            // Sorted because the host's dictionary does not promise a key order.
            Assert.Equal(new[] { "KickRender", "OpenKickRender" }, host.CommandNames.OrderBy(n => n));
        }

        [Fact]
        public void KickRenderLeavesOnlyTheNewSnapshotInTheFolder()
        {
            StaleFile();

            Assert.Equal(Result.Success, Run("KickRender", new RhinoView(800, 600)));

            string file = Assert.Single(Directory.GetFiles(BeforeFolder));
            // E.g. Render_12345678901234.png matches, while Render_1.png does not.
            Assert.Matches(@"^Render_\d{14}\.png$", Path.GetFileName(file));
            // Disposing releases the file before Dispose deletes the folder.
            using (Image image = Image.FromFile(file))
            {
                Assert.Equal(ImageFormat.Png, image.RawFormat);
                Assert.Equal(new Size(800, 600), image.Size);
            }
            Assert.Contains("View saved to: " + file, output.ToString());
            Assert.Contains("Open KickRender to render your model", output.ToString());
        }

        [Fact]
        public void KickRenderFailsWithoutAViewItCanCapture()
        {
            string stale = StaleFile();

            Assert.Equal(Result.Failure, Run("KickRender", null));
            Assert.Contains("No active view found.", output.ToString());
            // A failed capture must not clear the folder.
            Assert.True(File.Exists(stale));

            // A 0x0 view makes CaptureToBitmap return null.
            Assert.Equal(Result.Failure, Run("KickRender", new RhinoView(0, 0)));
            Assert.Contains("Error capturing the view to a bitmap. The bitmap is null.", output.ToString());
        }

        [Fact]
        public void OpenKickRenderOpensTheAppWhenItIsNotRunning()
        {
            // Precondition: if a kickrender were already running, the command would report it as
            // open.
            Assert.Empty(AppIds());

            Assert.Equal(Result.Success, Run("OpenKickRender", new RhinoView(800, 600)));

            Assert.Contains("Opening the 'kickrender' application.", output.ToString());
        }

        [Fact]
        public void OpenKickRenderStartsNothingWhenTheAppIsOpen()
        {
            // Mono names a process after its executable file, so a copy of sleep passes for the app.
            string app = Path.Combine(home, "kickrender");
            File.Copy("/bin/sleep", app);
            // The 60 gives sleep a lifetime longer than the test.
            using (Process running = Process.Start(new ProcessStartInfo(app, "60") { UseShellExecute = false }))
            {
                try
                {
                    Assert.Equal(Result.Success, Run("OpenKickRender", new RhinoView(800, 600)));

                    Assert.Contains("The 'kickrender' application is already open.", output.ToString());
                    Assert.Empty(startedApps);
                }
                finally
                {
                    // Runs even when an assertion fails, so the copy is ended before Dispose
                    // deletes its file.
                    running.Kill();
                    running.WaitForExit();
                }
            }
        }
    }
}
