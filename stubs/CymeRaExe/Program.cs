// Stand-in for the telescope control program CymeRaExe.exe and its focus controller: it serves a
// simulated mount to the driver over .NET remoting and answers the focuser's command files. The
// real program commands the servo controllers; this one only lets the driver's code run.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;

namespace CymeRaExe
{
    static class Program
    {
        // The driver's folder, found as the driver finds it: started as HomeDir + "CymeRaExe.exe",
        // Mono takes the current folder as this program's own.
        static readonly string Dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + "\\ASCOM\\Telescope\\CymeRa\\";

        static int Main()
        {
            try
            {
                ChannelServices.RegisterChannel(new TcpServerChannel(8000), false);
            }
            catch (Exception)
            {
                Console.WriteLine("CymeRaExe: another copy runs on port 8000.");
                return 1;
            }
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                e.Name.StartsWith("STelescopeDef,") ? Assembly.LoadFrom(Dir + "STelescopeDef.dll") : null;
            Run();
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Run()
        {
            Mount mount = new Mount();
            RemotingServices.Marshal(mount, "STelescope");
            Focuser focuser = new Focuser(Dir);
            Console.WriteLine("CymeRaExe stand-in listens on tcp://localhost:8000/STelescope");
            while (true)
            {
                Thread.Sleep(100);
                mount.Tick(0.1);
                focuser.Tick(0.1);
            }
        }
    }

    /// <summary>
    /// The focus controller: takes the lines that the driver appends to FCommands.txt and reports
    /// in FPosition.txt, the position in mm on line 1 and True/False (moving) on line 2.
    /// </summary>
    class Focuser
    {
        const double Rate = 1; // mm a second
        readonly string dir;
        double position, target;
        bool moving;

        public Focuser(string dir)
        {
            this.dir = dir;
            Write();
        }

        public void Tick(double dt)
        {
            foreach (string line in TakeCommands())
            {
                if (line == "Halt")
                    target = position;
                else if (line.StartsWith("MoveTo="))
                    double.TryParse(line.Substring(7), out target);
            }
            double next = Mount.Toward(position, target, Rate * dt);
            if (next != position || moving != (next != target))
            {
                position = next;
                moving = next != target;
                Write();
            }
        }

        string[] TakeCommands()
        {
            string path = dir + "FCommands.txt";
            if (!File.Exists(path))
                return new string[0];
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    string text = new StreamReader(fs).ReadToEnd();
                    fs.SetLength(0);
                    return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (IOException)
            { return new string[0]; } // the driver is appending; take it on the next tick
        }

        void Write()
        {
            try
            {
                File.WriteAllText(dir + "FPosition.txt", position + Environment.NewLine + moving + Environment.NewLine);
            }
            catch (IOException)
            { }
        }
    }
}
