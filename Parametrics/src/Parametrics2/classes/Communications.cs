/*
 * Discovers servers on the local network and keeps a live list of them for the UI, and opens a VNC
 * viewer on request. The constructor reads the local install path and the IPv4 addresses, starts
 * listening, and then starts two one-second timers. One timer broadcasts a GET for every property.
 * The other drops servers whose answers have stopped. Answer handlers run off the UI thread, so
 * they marshal list changes through the captured dispatcher and lock on Servers.
 */
using Network;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using Microsoft.Win32;
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace Parametrics2

{
    public class Communications : BaseViewModel
    {
        private Timer timer;
        private Timer removalTimer;
        private Dispatcher dispatcher;

        private NetworkProtocol _network;

        public NetworkProtocol network
        {
            get { return _network; }
            set
            {
                // Setting the same instance again raises no change notification.
                if (object.Equals(_network, value)) return;
                _network = value;
                RaisePropertyChanged("network");
            }
        }

        public static string woPath;
        /// <summary>
        /// Each key that exists and has InstallPath overwrites woPath, so the last one found wins:
        /// with keys 4 and 6 both set, woPath ends up as key 6's path. If none is found, woPath
        /// stays empty.
        /// </summary>
        public void CheckWo()
        {
            woPath = string.Empty;

            RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Dataton\\WATCHOUT 4");
            if (rk != null)
            {
                object reg = rk.GetValue("InstallPath");
                if (reg != null) woPath = reg.ToString();
                rk.Dispose();
            }

            rk = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Dataton\\WATCHOUT 5");
            if (rk != null)
            {
                object reg = rk.GetValue("InstallPath");
                if (reg != null) woPath = reg.ToString();
                rk.Dispose();
            }

            rk = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Dataton\\WATCHOUT 6");
            if (rk != null)
            {
                object reg = rk.GetValue("InstallPath");
                if (reg != null) woPath = reg.ToString();
                rk.Dispose();
            }
        }

        public static List<string> currentIps = new List<string>();
        public static List<String> currentMasks = new List<string>();

        public void getClientIPAndMask()
        {
            System.Net.NetworkInformation.NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            foreach (System.Net.NetworkInformation.NetworkInterface adapter in nics)
            {
                IPInterfaceProperties ip_properties = adapter.GetIPProperties();

                foreach (UnicastIPAddressInformation uip in ip_properties.UnicastAddresses)
                {
                    // A colon marks an IPv6 address, so only IPv4 entries are kept. Each mask is
                    // added next to its address, so the same index in both lists refers to one
                    // interface address.
                    if (uip.Address.ToString().Contains(":") == false)
                    {
                        currentIps.Add(uip.Address.ToString());
                        currentMasks.Add(uip.IPv4Mask.ToString());
                    }
                }
            }
        }

        public List<Server_v1> ServersToBeRemoved = new List<Server_v1>();
        public List<Server_v1> TempRemovedServers = new List<Server_v1>();


        /// <summary>
        /// Servers is assigned before the handlers are registered because they read it. pollServers
        /// comes last, so its first broadcast (due time 0) goes out while the listener is already
        /// running.
        /// </summary>
        public Communications(ObservableCollection<Server> Servers)
        {
            this.Servers = Servers;

            CheckWo();

            getClientIPAndMask();

            network = new NetworkProtocol(NetworkProtocol.CLIENT_LISTEN_PORT);
            network.RegisterEvent(Request.CommandType.ANSWER, OnAnswerCommandReceived);
            network.RegisterEvent(Request.CommandType.START, OnStartCommandReceived);
            network.StartListening();

            dispatcher = App.Current.Dispatcher;

            pollServers();
        }

        private ObservableCollection<Server> _servers;

        public ObservableCollection<Server> Servers
        {
            get { return _servers; }
            set
            {
                if (object.Equals(_servers, value)) return;
                _servers = value;
                RaisePropertyChanged("Servers");
            }
        }

        public void send()
        {
            // Asks every server for the full property set on the send port. Replies come back as
            // ANSWER requests handled by OnAnswerCommandReceived.
            NetworkProtocol.Send("GET", "ALL", "SerialNumber Version Model Date Name Mode IsWOInstalled Fbwf CpuUsage DiskUsage MaxBandwidth KeepWinIpConfig KeepWinDisplayConfig XmlIp XmlMask XmlGateway XmlDns1 XmlDns2 XmlEdid XmlEdid2 XmlEdid3 XmlEdid4 XmlEdid5 XmlEdid6 XmlEdid7 XmlEdid8 EmulatedEdids CurrentIp Outputs NumberOfConnectors ConnectedEdids CurrentGenLock CurrentGenLockFreq FanStatus TempStatus PSUStatus MemoryStatus MemoryUsage DiskStatus DisplayInfo HDBaseTStatus", NetworkProtocol.CLIENT_SEND_PORT);
        }

        public void pollServers()
        {
            // Both callbacks run on thread-pool threads, not on the dispatcher.
            timer = new Timer(x => send(), null, 0, 1000);
            removalTimer = new Timer(x => RemoveServers(), null, 0, 1000);
        }

        /// <summary>
        /// Takes object so it fits a callback signature. The new entry's stopwatch starts at once,
        /// so the removal pass gives it the full grace period.
        /// </summary>
        private void AddServer(object request)
        {
            Request requestObject = (Request)request;

            Server_v1 svr = new Server_v1()
            {
                Id = requestObject.Id,
            };
            svr.lastSeenTime.Start();
            Servers.Add(svr);
        }

        private void RemoveServers()
        {
            // The lock covers the whole foreach. A Server_v1 is queued once its stopwatch reaches
            // 2000 ms, which means about two missed one-second polls.
            lock (Servers)
            foreach (Server svr in Servers)
            {
                if(svr is Server_v1 server_v1)
                {
                    if (!(server_v1.lastSeenTime.ElapsedMilliseconds < 2000))
                    {
                        lock (ServersToBeRemoved) ServersToBeRemoved.Add(server_v1);
                    }
                }
            }

            // After RemoveAt, i-- makes the loop check again the element that moved into the freed
            // slot.
            for (int i = 0; i < TempRemovedServers.Count(); i++)
            {
                if (!(TempRemovedServers[i].lastSeenTime.ElapsedMilliseconds < 2000))
                {
                    TempRemovedServers.RemoveAt(i--);
                }
            }

            if (ServersToBeRemoved.Count() > 0)
            {
                // Removal runs on the UI thread because Servers is bound there. The queue is
                // copied and cleared under its lock, so entries added meanwhile wait for the next
                // tick.
                dispatcher.BeginInvoke(new Action(() =>
                {
                    List<Server_v1> toBeRemoved;
                    lock (ServersToBeRemoved)
                    {
                        toBeRemoved = ServersToBeRemoved.ToList();
                        ServersToBeRemoved.Clear();
                    }
                    foreach (var svr in toBeRemoved)
                    {
                        // Closes any window opened for the server before the entry leaves the
                        // list.
                        svr.Window?.Close();
                        lock (Servers) Servers.Remove(svr);
                    }
                }));
            }
        }

        private void OnAnswerCommandReceived(Request request)
        {
            // Stopping and restarting the poll timer puts the next broadcast one second after this
            // answer.
            timer.Change(Timeout.Infinite, Timeout.Infinite);
            timer.Change(1000, 1000);

            var svrObject = Servers.Where(x => x.Id == request.Id).SingleOrDefault();
            Server_v1 serverOld = svrObject as Server_v1;

            if (serverOld == null)
            {
                var tempServerRemoved = TempRemovedServers.Where(x => x.Id == request.Id).SingleOrDefault();
                // An unknown id becomes a new entry on the UI thread, unless TempRemovedServers
                // still holds that id. Invoke blocks until the entry is added.
                if (tempServerRemoved == null) dispatcher.Invoke(new Action(() =>
                {
                    Server_v1 svr = new Server_v1()
                    {
                        Id = request.Id,
                    };
                    svr.lastSeenTime.Start();
                    lock (Servers) Servers.Add(svr);
                }));
            }
            else
            {
                // Only an answer with a non-empty value counts as a sign of life. Reset then Start
                // restarts the 2000 ms removal window.
                if (request.Value != "")
                {
                    serverOld.lastSeenTime.Reset();
                    serverOld.lastSeenTime.Start();
                    // A value that fails to apply is logged and skipped, so one bad property does
                    // not stop later answers.
                    try { serverOld.UpdateValue(request.Property, request.Value); } catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        Console.WriteLine("value " + request.Value);
                        Console.WriteLine("property " + request.Property);
                    }
                }
            }
        }

        private void OnStartCommandReceived(Request request)
        {
            if (request.Property == "VNC")
            {
                // Without a found install path there is no viewer to launch.
                if (woPath == string.Empty || !Directory.Exists(woPath)) return;

                var server = Servers.Where(x => x.Id == request.Id).SingleOrDefault() as Server_v1;
                if (server == null) return;
                // StartVNC is cleared before the launch, so a repeated START for the same server
                // opens no second viewer.
                if (!server.StartVNC) return;

                server.StartVNC = false;

                var host = server.CurrentIp ?? string.Empty;
                // Host goes into a line-based config file, so a CR or LF in it would start a new
                // entry. Such hosts are rejected.
                if (host.IndexOfAny(new[] { '\r', '\n' }) >= 0) return;

                var tempFolder = System.IO.Path.GetTempPath();
                var vncConfigFile = System.IO.Path.Combine(tempFolder, "vnc.cfg");

                var fileContent = "[Connection]\nPassword=VNC_PASSWORD_PLACEHOLDER\nHost=" + host + ":6969\n";

                // The file sits at a fixed temp path and is overwritten on each launch.
                File.WriteAllText(vncConfigFile, fileContent);

                var startinfo = new ProcessStartInfo();
                // Plain concatenation adds no separator, so woPath must end with a backslash for
                // this path to resolve.
                startinfo.FileName = woPath + "VNC\\vncviewer.exe";
                startinfo.Arguments = "-config \"" + vncConfigFile + "\"";
                try
                {
                    var vnc_process = Process.Start(startinfo);
                    vnc_process.EnableRaisingEvents = true;
                    // The id is captured so the exit handler can tell the right server when the
                    // viewer closes.
                    vnc_process.Exited += (sender, e) => VncProcessExited(sender, e, request.Id);

                }
                catch (Exception ex)
                {
                    // A failed launch is only logged, and StartVNC stays false.
                    Console.WriteLine(ex.Message);
                }
            }

        }
        public void VncProcessExited(object sender, EventArgs e, string id)
        {
            // Sets the server's VNC property to "None" once the viewer process has exited.
            NetworkProtocol.Send(new Request(Request.CommandType.SET, id, "VNC", "None"), NetworkProtocol.CLIENT_SEND_PORT);
        }
    }
}
