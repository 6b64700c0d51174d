// Example client: does the host program's part, creating the driver's Telescope and Focuser.
// Usage: ScopeClient <RA hours> <Dec degrees> <focuser steps>
using System;
using System.Threading;
using CymeRa;

namespace ScopeClient
{
    static class Program
    {
        /// <summary>
        /// Arguments are parsed with the current culture; a missing argument or a bad number throws
        /// and lands in the catch, which prints the message and returns 1.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {
                Telescope scope = new Telescope();
                scope.Connected = true;
                Console.WriteLine("Mount: " + scope.Name + ", driver version " + scope.DriverVersion);
                scope.SlewToCoordinates(double.Parse(args[0]), double.Parse(args[1]));
                Console.WriteLine("RA " + scope.RightAscension + " h, Dec " + scope.Declination + " deg");

                Focuser focuser = new Focuser();
                focuser.Link = true;
                focuser.Move(int.Parse(args[2]));
                // Waits for the move by polling IsMoving every 100 ms, and only then reads
                // Position.
                while (focuser.IsMoving)
                    Thread.Sleep(100);
                Console.WriteLine("Focuser position " + focuser.Position + " steps");

                // Links are closed only on success; after an exception they are left as they were.
                focuser.Link = false;
                scope.Connected = false;
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
