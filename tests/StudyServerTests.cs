/*
 * Each test starts the service in-process through a subclass that reaches its protected start,
 * stop and custom-command hooks. The service then connects to a loopback listener whose port is
 * handed over in the STM_PORT environment variable. Console output goes to a string writer, so log
 * lines from the service and the stub servers can be searched and put in order. Tests send
 * state-manager lines (SetState or RemoveState with room, user, IP, key and value) and compare the
 * SetState lines the service pushes back: one per member, giving that member's unicast address
 * list and port. Dispose stops the service and the listener and restores the console.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using StudyServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the service as the service host does, against a local listener serving as the state
    /// manager.
    /// </summary>
    public class StudyServerTests : IDisposable
    {
        /// <summary>
        /// The subclass calls the protected hooks directly, so no service controller is needed; new
        /// hides the inherited Stop.
        /// </summary>
        private class Host : Server
        {
            public void Start() { OnStart(new string[0]); }
            public new void Stop() { OnStop(); }
            public void Command(int command) { OnCustomCommand(command); }
        }

        /// <summary>
        /// Port 0 lets the system pick a free port; the constructor reads the actual port from
        /// LocalEndpoint.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly StringWriter log = new StringWriter();
        /// <summary>
        /// The real console writer is kept so Dispose can put it back after the redirection.
        /// </summary>
        private readonly TextWriter stdout = Console.Out;
        private readonly Host host = new Host();
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;

        public StudyServerTests()
        {
            listener.Start();
            Environment.SetEnvironmentVariable("STM_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            Console.SetOut(log);
        }

        public void Dispose()
        {
            // This also runs for tests that never start the host, such as the installer test.
            host.Stop();
            listener.Stop();
            Console.SetOut(stdout);
        }

        private void Accept()
        {
            // This blocks until the service connects. The greeting check runs on every accept,
            // including the reconnect after the client closes.
            client = listener.AcceptTcpClient();
            client.ReceiveTimeout = 2000;
            reader = new StreamReader(client.GetStream());
            writer = new StreamWriter(client.GetStream());
            writer.AutoFlush = true;
            Assert.Equal("Connect UTAdministrator", reader.ReadLine());
        }

        private void StartAndAccept()
        {
            host.Start();
            Accept();
        }

        private void Send(params string[] lines)
        {
            foreach (string line in lines)
            {
                writer.WriteLine(line);
            }
        }

        /// <summary>
        /// The next line the service sends, or null when none comes within the time.
        /// </summary>
        private string Next(int ms = 2000)
        {
            // When the socket times out, ReadLine throws an IOException, which becomes null.
            // ReadLine also gives null once the service closes the connection, so a null covers
            // both silence and a closed link.
            client.ReceiveTimeout = ms;
            try
            {
                return reader.ReadLine();
            }
            catch (IOException)
            {
                return null;
            }
        }

        private static string Push(string user, string conf, string list, int port)
        {
            return "SetState room1 " + user + " " + conf + "/UnicastAddressList=" + list + " " + conf + "/Port=" + port;
        }

        [Fact]
        public void ServiceStartsReconnectsAndStops()
        {
            StartAndAccept();
            Assert.Contains("Study Server functions started", log.ToString());
            // The stub connectivity server counts and names the extensions that were requested
            // before Start.
            Assert.Contains("Started with 2 extensions: License, Update", log.ToString());
            client.Close();
            Accept();
            host.Stop();
            string l = log.ToString();
            // The chain of comparisons checks that all four messages are present and in shutdown
            // order; since stopping is at least 0, every later index must be greater, so a missing
            // one fails.
            int stopping = l.IndexOf("Stopping Study Server functions"), shut = l.IndexOf("[STM] Shut down");
            int server = l.IndexOf("[ConnectivityServer] Stopped"), stopped = l.IndexOf("Study Server functions stopped");
            Assert.True(stopping >= 0 && stopping < shut && shut < server && server < stopped);
            Assert.Null(Next(500));
        }

        private int Reloads()
        {
            // Splitting on the message gives one more piece than there are matches. The stub
            // always loads none, so every reload logs "0 found".
            return log.ToString().Split(new[] { "Licenses reloaded: 0 found" }, StringSplitOptions.None).Length - 1;
        }

        [Fact]
        public void CustomCommand128ReloadsLicenses()
        {
            StartAndAccept();
            // The first reload comes from building the licence extension at start; 129 adds none,
            // and 128 adds the second.
            host.Command(129);
            Assert.Equal(1, Reloads());
            host.Command(128);
            Assert.Equal(2, Reloads());
        }

        [Fact]
        public void UnicastMembersGetPortsPerIpAndTheOthersAddresses()
        {
            StartAndAccept();
            Send("SetState room1 alice 127.0.0.2 Audio/c1/ConnectionType UNICAST",
                 "SetState room1 bob 127.0.0.2 Audio/c1/ConnectionType unicast",
                 "SetState room1 carol 127.0.0.3 Audio/c1/ConnectionType UNICAST");
            Assert.Equal(Push("alice", "Audio/c1", "127.0.0.2:5063,127.0.0.3:5062", 5062), Next());
            Assert.Equal(Push("bob", "Audio/c1", "127.0.0.2:5062,127.0.0.3:5062", 5063), Next());
            Assert.Equal(Push("carol", "Audio/c1", "127.0.0.2:5062,127.0.0.2:5063", 5062), Next());
            Assert.Null(Next(300));

            // a removal frees the port and re-sends to those left
            Send("RemoveState room1 alice 127.0.0.2 Audio/c1/ConnectionType");
            Assert.Equal(Push("bob", "Audio/c1", "127.0.0.3:5062", 5063), Next());
            Assert.Equal(Push("carol", "Audio/c1", "127.0.0.2:5063", 5062), Next());
            Send("SetState room1 dave 127.0.0.2 Audio/c1/ConnectionType UNICAST");
            Assert.Equal(Push("bob", "Audio/c1", "127.0.0.3:5062,127.0.0.2:5062", 5063), Next());
            Assert.Equal(Push("carol", "Audio/c1", "127.0.0.2:5063,127.0.0.2:5062", 5062), Next());
            Assert.Equal(Push("dave", "Audio/c1", "127.0.0.2:5063,127.0.0.3:5062", 5062), Next());
        }

        [Fact]
        public void LastMemberLeavingSendsNothing()
        {
            StartAndAccept();
            Send("SetState room1 alice 127.0.0.2 Webcam/w1/ConnectionType UNICAST");
            // A sole member gets an empty address list.
            Assert.Equal(Push("alice", "Webcam/w1", "", 5062), Next());
            // The removal still counts when the line carries a value.
            Send("RemoveState room1 alice 127.0.0.2 Webcam/w1/ConnectionType UNICAST");
            Assert.Null(Next(300));
            // the conference was dropped and the port freed
            Send("SetState room1 bob 127.0.0.2 Webcam/w1/ConnectionType UNICAST");
            Assert.Equal(Push("bob", "Webcam/w1", "", 5062), Next());
        }

        [Fact]
        public void OnlyUnicastChangesMembership()
        {
            StartAndAccept();
            // A MULTICAST value, another key and a missing value each leave membership unchanged,
            // so nothing is pushed.
            Send("SetState room1 alice 127.0.0.2 Audio/c1/ConnectionType MULTICAST",
                 "SetState room1 alice 127.0.0.2 Audio/c1/Other UNICAST",
                 "SetState room1 alice 127.0.0.2 Audio/c1/ConnectionType");
            Assert.Null(Next(300));
            // a member that turns to another type leaves
            Send("SetState room1 alice 127.0.0.2 Audio/c1/ConnectionType UNICAST",
                 "SetState room1 bob 127.0.0.3 Audio/c1/ConnectionType UNICAST");
            Assert.Equal(Push("alice", "Audio/c1", "127.0.0.3:5062", 5062), Next());
            Assert.Equal(Push("bob", "Audio/c1", "127.0.0.2:5062", 5062), Next());
            // Bob's switch to MULTICAST removes him, leaving alice with an empty list.
            Send("SetState room1 bob 127.0.0.3 Audio/c1/ConnectionType MULTICAST");
            Assert.Equal(Push("alice", "Audio/c1", "", 5062), Next());
        }

        [Fact]
        public void StsHackBringsInThePairedUserAndHidesTheRequester()
        {
            StartAndAccept();
            Send("SetState room1 bob 127.0.0.3 Audio/x/Name bob",
                 "SetState room1 carol 127.0.0.4 Audio/c1/ConnectionType UNICAST",
                 "SetState room1 alice 127.0.0.2 Audio/c1/STSHack 1",
                 "SetState room1 alice 127.0.0.2 Audio/c1 @bob",
                 "SetState room1 alice 127.0.0.2 Audio/c1/ConnectionType UNICAST");
            Assert.Equal(Push("carol", "Audio/c1", "127.0.0.3:5062", 5062), Next());
            Assert.Equal(Push("alice", "Audio/c1", "127.0.0.4:5062,127.0.0.3:5062", 5062), Next());
            Assert.Equal(Push("bob", "Audio/c1", "127.0.0.4:5062", 5062), Next());
        }

        [Fact]
        public void BurstIsPushedOnceAfterTheDelay()
        {
            StartAndAccept();
            // five joins 40 ms apart: each one postpones the push
            for (int i = 1; i <= 5; i++)
            {
                Send("SetState room1 u" + i + " 127.0.0.1" + i + " Audio/c1/ConnectionType UNICAST");
                System.Threading.Thread.Sleep(40);
            }
            for (int i = 1; i <= 5; i++)
            {
                // One push per user in join order, then silence, means the burst produced a single
                // round.
                Assert.StartsWith("SetState room1 u" + i + " ", Next());
            }
            Assert.Null(Next(300));
        }

        [Fact]
        public void RegistryMovesTheStartPort()
        {
            const string key = "HKEY_LOCAL_MACHINE\\Software\\Pridelio\\Shared Components\\STMService";
            Registry.SetValue(key, "UnicastAudioPortStart", 6000);
            try
            {
                StartAndAccept();
                Send("SetState room1 alice 127.0.0.2 Audio/c1/ConnectionType UNICAST");
                // The first port now comes from the registry value, 6000, instead of 5062.
                Assert.Equal(Push("alice", "Audio/c1", "", 6000), Next());
            }
            finally
            {
                // Writing back 5062, the start port the other tests expect, runs even when the
                // assertion fails.
                Registry.SetValue(key, "UnicastAudioPortStart", 5062);
            }
        }

        [Fact]
        public void InstallerRegistersTheService()
        {
            ProjectInstaller installer = new ProjectInstaller();
            // The casts require the process installer at index 0 and the service installer at
            // index 1.
            System.ServiceProcess.ServiceInstaller service = (System.ServiceProcess.ServiceInstaller)installer.Installers[1];
            Assert.Equal("StudyServer", service.ServiceName);
            Assert.Equal(System.ServiceProcess.ServiceStartMode.Automatic, service.StartType);
            Assert.Equal(System.ServiceProcess.ServiceAccount.LocalSystem,
                ((System.ServiceProcess.ServiceProcessInstaller)installer.Installers[0]).Account);
        }
    }
}
