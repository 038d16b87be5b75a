// Stand-in for the real updater, a separate program that is not in this repository. It downloads
// nothing: it reads updater.ini from its working folder, takes the url= value of the [Updater]
// section and appends a line naming that url to updater.log in the same folder.
using System;
using System.IO;

namespace QuaveDor
{
    static class Updater
    {
        static void Main()
        {
            string section = "";
            foreach (string rawLine in File.ReadAllLines("updater.ini"))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("["))
                {
                    section = line;
                }
                else if (section == "[Updater]" && line.StartsWith("url="))
                {
                    File.AppendAllText("updater.log", "Atualizando de " + line.Substring(4) + Environment.NewLine);
                }
            }
        }
    }
}
