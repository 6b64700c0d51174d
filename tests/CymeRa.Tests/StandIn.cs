using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace CymeRa.Tests
{
    /// <summary>
    /// Installs the stand-in control program into the driver's folder, as the README does, and
    /// runs it from there.
    /// </summary>
    public class StandIn : IDisposable
    {
        Process process;

        public StandIn()
        {
            Install();
            process = Process.Start(Utils.HomeDir + "CymeRaExe.exe");
            Driver.WaitFor(() =>
            {
                try { new TcpClient("localhost", 8000).Close(); return true; }
                catch (SocketException) { return false; }
            });
        }

        public void Install()
        {
            Directory.CreateDirectory(Utils.HomeDir);
            foreach (string file in new[] { "CymeRaExe.exe", "STelescopeDef.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Utils.HomeDir + file, true);
        }

        /// <summary>Ends the stand-in and takes it out of the driver's folder.</summary>
        public void Remove()
        {
            Dispose();
            File.Delete(Utils.HomeDir + "CymeRaExe.exe");
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
        }
    }

    /// <summary>
    /// Runs a class's tests in the order they are written: a failed connection with no server
    /// leaves the driver's static proxy unusable, so those tests come last.
    /// </summary>
    public class DeclarationOrder : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            return testCases.OrderBy(c => ((IReflectionMethodInfo)c.TestMethod.Method).MethodInfo.MetadataToken);
        }
    }
}
