/*
 * Opens the external kickrender application from a Rhino command, unless a process with that name
 * is already running. RunCommand gets a process name and an install path for the current platform
 * and checks the running processes by name. Only when none match does it launch the path through
 * the shell. Launch failures are logged rather than thrown, so the command reports success either
 * way. Only an unsupported platform escapes as an exception.
 */
using System;
using System.Diagnostics;
using Rhino;
using Rhino.Commands;

namespace KickRenderPlugin
{
    public class OpenKickRenderCommand : Command
    {
        public OpenKickRenderCommand()
        {
            // Rhino creates exactly one instance of a "common" command.
        }

        // You must override the EnglishName property.
        // This is the name that will appear on the Rhino command line.
        public override string EnglishName
        {
            get { return "OpenKickRender"; }
        }

        protected override Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // Check if the "kickrender" application is already running
            string kickRenderProcessName = GetPlatformSpecificProcessName();
            if (IsProcessRunning(kickRenderProcessName))
            {
                RhinoApp.WriteLine("The 'kickrender' application is already open.");
            }
            else
            {
                // Start the "kickrender" application
                StartProcess(GetPlatformSpecificProcessPath());
                // This message prints even when StartProcess has just logged a launch error.
                RhinoApp.WriteLine("Opening the 'kickrender' application.");
            }

            return Result.Success;
        }

        private string GetPlatformSpecificProcessName()
        {
            // Check the platform
            var platform = Environment.OSVersion;
            if (platform.Platform == PlatformID.Win32NT)
            {
                // Process names are looked up without the file extension
                return "kickrender";
            }
            else if (platform.Platform == PlatformID.Unix || platform.Platform == PlatformID.MacOSX)
            {
                return "kickrender";
            }
            else
            {
                throw new NotSupportedException("Unsupported platform.");
            }
        }

        private string GetPlatformSpecificProcessPath()
        {
            // Check the platform
            OperatingSystem platform = Environment.OSVersion;
            if (platform.Platform == PlatformID.Win32NT)
            {
                return @"C:\Program Files\kickrender.exe";
            }
            else if (platform.Platform == PlatformID.Unix || platform.Platform == PlatformID.MacOSX)
            {
                return @"/Applications/kickrender.app";
            }
            else
            {
                throw new NotSupportedException("Unsupported platform.");
            }
        }

        private bool IsProcessRunning(string processName)
        {
            // Any count above zero means running, so two open instances give the same answer as
            // one.
            Process[] processes = Process.GetProcessesByName(processName);
            return processes.Length > 0;
        }

        private void StartProcess(string processPath)
        {
            try
            {
                // Start the "kickrender" application
                ProcessStartInfo processStartInfo = new ProcessStartInfo
                {
                    FileName = processPath,
                    UseShellExecute = true
                };
                // Process.Start can return null when the shell hands the request to an existing
                // instance, and the null-conditional covers that case. Dispose only releases the
                // handle; it does not wait for or close the application.
                Process.Start(processStartInfo)?.Dispose();
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Error starting KickRender: " + ex.Message);
            }
        }
    }
}
