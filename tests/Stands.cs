using Data;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RFIDForm.Tests
{
    /// <summary>
    /// Points the program's settings at the stand-ins: the MES stand-in, started here once, and the local MariaDB.
    /// </summary>
    public static class Stands
    {
        private static readonly StringWriter output = new StringWriter();

        private static readonly Lazy<int> mesPort = new Lazy<int>(() =>
        {
            Console.SetOut(TextWriter.Synchronized(output));
            var port = FreePort();
            Mes.Program.Start(port);
            return port;
        });

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        public static string ConfigFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");

        /// <summary>What the MES stand-in has printed so far.</summary>
        public static string MesOutput => output.ToString();

        public static ConfigModel.Root Use(string user)
        {
            var root = Config.Load(true);
            root.User = user;
            root.DataClient.ServerHost = user == "ZN" ? "127.0.0.1" : $"127.0.0.1:{mesPort.Value}";
            return root;
        }

        /// <summary>A module's fields as the MES stand-in's data file holds them.</summary>
        public static string[] Module(string sn)
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "modules.csv");
            return File.ReadAllLines(file).Select(line => line.Split(',')).First(fields => fields[0] == sn);
        }

        /// <summary>An empty desktop folder of its own; gives the path of today's Excel log in it.</summary>
        public static string Desktop()
        {
            var desktop = Path.Combine(Path.GetTempPath(), "rfidform-desktop-" + Guid.NewGuid().ToString("n"));
            Directory.CreateDirectory(desktop);
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\" + "RfidWriteLog_" + DateTime.Now.ToString("yyyyMMdd") + ".xlsx";
        }
    }
}
