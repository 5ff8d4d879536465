// Stand-in for the KickRender rendering app, which is not on these machines and is not rebuilt: it
// prints each snapshot that the KickRender command left for it, then stays open until it is ended.
using System;
using System.IO;
using System.Threading;

namespace KickRenderApp
{
    internal static class Program
    {
        private static void Main()
        {
            // The same folder that the KickRender command saves its snapshot into.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents", "KickRender", "Images", "before");
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder))
                {
                    Console.WriteLine("kickrender: snapshot " + file);
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
