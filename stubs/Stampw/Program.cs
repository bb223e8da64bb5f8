// Stand-in for the BASIC Stamp editor (Stampw.exe) and the BASIC Stamp 2 board, so that CYVOLOR's
// identify, download and edit paths run on a machine with neither. It is not the real editor: it
// only answers the three calls CYVOLOR makes. The board is on the port that STAMPW_PORT names
// (COM1 when unset, "none" for no board); a download copies the file to robot.bs2 beside this exe.
using System;
using System.IO;

namespace Stampw
{
    static class Program
    {
        static int Main(string[] args)
        {
            // CYVOLOR starts this exe by a path that ends in a backslash and its name, which Mono on
            // Linux takes as part of the file name; as '/' both systems see the folder.
            string here = Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', '/'));
            string board = Environment.GetEnvironmentVariable("STAMPW_PORT") ?? "COM1";
            string said = "";
            int rc = 0;
            if (args.Length == 2 && args[0] == "/Identify")
            {
                // One line a port, its name padded to 12 characters, as the identify output is read.
                for (int i = 1; i <= 4; i++)
                {
                    string port = "COM" + i;
                    said += port.PadRight(12) + (port == board ? "BASIC Stamp 2" : "no device") + "\n";
                }
            }
            else if (args.Length == 4 && args[0] == "/Download")
            {
                string port = args[2].Substring(1);
                if (port != board)
                {
                    said = "No BASIC Stamp on " + port + "\n";
                    rc = 1;
                }
                else if (!File.Exists(args[3]))
                {
                    said = "File not found: " + args[3] + "\n";
                    rc = 1;
                }
                else
                {
                    File.Copy(args[3], Path.Combine(here, "robot.bs2"), true);
                    said = "Downloaded " + args[3] + " to the BASIC Stamp 2 on " + port + "\n";
                }
            }
            else if (args.Length == 1)
            {
                said = "Opened " + args[0] + " for editing\n";
            }
            else
            {
                said = "Unknown arguments\n";
                rc = 1;
            }
            Console.Write(said);
            File.AppendAllText(Path.Combine(here, "Stampw.log"), string.Join(" ", args) + ": " + said.Replace("\n", " ").Trim() + Environment.NewLine);
            return rc;
        }
    }
}
