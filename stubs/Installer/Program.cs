// Stands in for the program's installer (iTalkSyncSetup.exe, the update feed's enclosure): installs nothing,
// only records that it ran by appending the time and its own path to installer-ran.txt in the user's home folder.
using System;
using System.IO;

namespace iTalkSyncSetup
{
    class Program
    {
        static void Main()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            File.AppendAllText(Path.Combine(home, "installer-ran.txt"),
                DateTime.Now.ToString("s") + " " + typeof(Program).Assembly.Location + Environment.NewLine);
        }
    }
}
