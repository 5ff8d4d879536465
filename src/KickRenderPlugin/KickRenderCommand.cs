using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Rhino;
using Rhino.Commands;
using Rhino.Display;

namespace KickRenderPlugin
{
    /// <summary>
    /// Command that clears the "before" image folder, saves a snapshot of the active view there,
    /// then launches the rendering app and tries to raise its window.
    /// </summary>
    public class KickRenderCommand : Command
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public KickRenderCommand()
        {
            // Rhino creates exactly one instance of a "common" command.
        }

        // You must override the EnglishName property.
        // This is the name that will appear on the Rhino command line.
        public override string EnglishName
        {
            get { return "KickRender"; }
        }

        /// <summary>
        /// Order matters: the folder is emptied before the save, so the new snapshot is the only
        /// file left in it afterwards.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // Capture the view to a bitmap
            RhinoView view = doc.Views.ActiveView;
            if (view == null)
            {
                RhinoApp.WriteLine("No active view found.");
                return Result.Failure;
            }

            // Define the file path for saving the image
            string fileName = string.Format("Render_{0:yyyyMMddHHmmss}.png", DateTime.Now);
            // The timestamp has one-second resolution, so two runs in the same second produce the
            // same name; the folder is emptied first, so no clash remains.
            string folderPath = GetFolderPath();
            string fullFilePath = Path.Combine(folderPath, fileName);

            // Delete all files in the folder
            DeleteAllFilesInFolder(folderPath);

            // Save the view to the specified file path
            if (SaveViewToFile(view, fullFilePath))
            {
                RhinoApp.WriteLine("View saved to: " + fullFilePath);
                RhinoApp.WriteLine("Open KickRender to render your model");

                // Start another process and bring its window to the front
                StartProcess(GetPlatformSpecificProcessPath());

                return Result.Success;
            }
            else
            {
                RhinoApp.WriteLine("Failed to save the view.");
                return Result.Failure;
            }
        }

        /// <summary>
        /// HOME is tried first because it is normally set on macOS; on Windows it is often unset,
        /// so the user profile folder is used instead.
        /// </summary>
        private string GetFolderPath()
        {
            var homePath = Environment.GetEnvironmentVariable("HOME");
            if (string.IsNullOrEmpty(homePath))
            {
                homePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }
            return Path.Combine(homePath, "Documents", "KickRender", "Images", "before");
        }

        private bool SaveViewToFile(RhinoView view, string filePath)
        {
            // The capture can return null, for example when the view cannot be drawn, so the null
            // check below is required before saving.
            System.Drawing.Bitmap bitmap = view.CaptureToBitmap(true, true, true);
            if (bitmap != null)
            {
                try
                {
                    string directoryPath = Path.GetDirectoryName(filePath);
                    // The folder may not exist on a first run, since the earlier delete step only
                    // logs when the folder is missing.
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }

                    // Bitmap.Save with no format argument writes PNG, which matches the ".png"
                    // extension built in RunCommand.
                    bitmap.Save(filePath); // Save the bitmap to the file path

                    return true;
                }
                catch (Exception ex)
                {
                    RhinoApp.WriteLine("Error saving the view: " + ex.Message);
                }
                finally
                {
                    bitmap.Dispose();
                }
            }
            else
            {
                RhinoApp.WriteLine("Error capturing the view to a bitmap. The bitmap is null.");
            }

            return false;
        }

        private void StartProcess(string processPath)
        {
            try
            {
                // Start the other process
                var processStartInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = processPath,
                    UseShellExecute = true
                };
                System.Diagnostics.Process process = System.Diagnostics.Process.Start(processStartInfo);

                // The launched app needs time to create its main window; before that
                // MainWindowHandle is zero. The one-second wait runs on a thread-pool thread, so
                // RunCommand returns without blocking.
                Task.Delay(1000).ContinueWith(_ =>
                {
                    // Bring the process's window to the front, then release its handle
                    using (process)
                    {
                        BringProcessWindowToFront(process);
                    }
                });
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Error starting KickRender: " + ex.Message);
            }
        }


        private void BringProcessWindowToFront(System.Diagnostics.Process process)
        {
            // Process.Start returns null when the shell hands the request to an already running
            // instance, and on Windows the handle is zero if no window exists yet; in either case
            // nothing is raised. Other platforms give no window handle, so macOS raises by name.
            if (process == null || (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && process.MainWindowHandle == IntPtr.Zero))
                return;

            // Windows: Bring window to front using SetForegroundWindow
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                SetForegroundWindow(process.MainWindowHandle);
            }
            // macOS: Bring window to front using AppleScript
            else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
            {
                // Use AppleScript to bring the window to the front
                try
                {
                    // Backslashes and quotes are escaped so the process name stays inside the
                    // AppleScript string literal; the whole script is then escaped again for the
                    // osascript command-line argument.
                    string processName = process.ProcessName.Replace("\\", "\\\\").Replace("\"", "\\\"");
                    string script = $"tell application \"System Events\" to set frontmost of process \"{processName}\" to true";
                    var startInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "/usr/bin/osascript",
                        Arguments = $"-e \"{script.Replace("\\", "\\\\").Replace("\"", "\\\"")}\"",
                        CreateNoWindow = true,
                        UseShellExecute = false
                    };
                    System.Diagnostics.Process.Start(startInfo)?.Dispose();
                }
                catch (Exception ex)
                {
                    RhinoApp.WriteLine("Error bringing window to front on macOS: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Throws NotSupportedException for an unknown platform. RunCommand does not catch it, so
        /// the command fails after the snapshot is already saved.
        /// </summary>
        private string GetPlatformSpecificProcessPath()
        {
            // Check the platform using Environment.OSVersion.Platform
            // If running on Windows
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {

                // Return the Windows-specific executable path
                return @"C:\Program Files\kickrender.exe";
            }
            // If running on a Unix-like platform (macOS or Linux)
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // macOS is based on Unix platform
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
                {
                    // Return the MacOS-specific executable path
                    return @"/Applications/kickrender.app";
                }

                // For Linux platforms (not macOS)
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
                {
                    // Return the Linux-specific executable path
                    return @"/usr/bin/kickrender";
                }
            }

            // If platform doesn't match Windows, MacOS, or Linux, throw an exception
            throw new NotSupportedException("Unsupported platform.");
        }

        /// <summary>
        /// A missing folder or a locked file stops the loop; the error is only logged, and files
        /// after that point are left in place.
        /// </summary>
        private void DeleteAllFilesInFolder(string folderPath)
        {
            try
            {
                // Get the directory info for the folder
                var directoryInfo = new DirectoryInfo(folderPath);

                // Iterate over all the files in the folder and delete them
                foreach (FileInfo file in directoryInfo.GetFiles())
                {
                    file.Delete(); // Attempt to delete each file
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Error deleting files: " + ex.Message);
            }
        }

    }
}
