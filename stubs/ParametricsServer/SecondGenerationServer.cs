// Part of the stand-in for a Parametrics display server (see Program.cs): the second-generation server.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parametrics.EDID;
using RAW_Protocols.DNS;
using RAW_Protocols.MDNS;

namespace ParametricsServer
{
    internal class SecondGenerationServer
    {
        private const string Service = "_parametrics._tcp.local";
        private static readonly TimeSpan Ttl = TimeSpan.FromSeconds(10); // the list drops the server within seconds of its end

        // IP settings of one of its interfaces, as it reports them
        private class Interface
        {
            public string Name, Ip, Mask, Gateway, Dns, AlternateDns, Status;
        }

        private readonly object _lock = new object();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly List<ResourceRecord> _records = new List<ResourceRecord>();
        private readonly List<EDID> _connectedEdids;
        private readonly EDID[] _emulatedEdids = new EDID[Program.Outputs];
        private readonly List<Interface> _interfaces;
        private string _name = "Stand-in-v2";
        private string _mode = "PLAYER_V7";
        private string _lockStatus = "lock";
        private bool _vncServer;
        private TcpListener _listener;
        private TXTRecord _txt;

        public SecondGenerationServer(string[] edidFiles)
        {
            _connectedEdids = Program.ReadEdids(edidFiles);
            for (int i = 0; i < _connectedEdids.Count && i < Program.Outputs; i++)
                _emulatedEdids[i] = _connectedEdids[i];
            _interfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(nic => nic.GetIPProperties().UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Take(1).Select(a =>
                {
                    var properties = nic.GetIPProperties();
                    var dns = properties.DnsAddresses.Where(d => d.AddressFamily == AddressFamily.InterNetwork).Select(d => d.ToString()).ToList();
                    return new Interface
                    {
                        Name = nic.Name, Ip = a.Address.ToString(), Mask = a.IPv4Mask?.ToString(), Status = nic.OperationalStatus.ToString(),
                        Gateway = properties.GatewayAddresses.Select(g => g.Address).FirstOrDefault(g => g.AddressFamily == AddressFamily.InterNetwork)?.ToString(),
                        Dns = dns.FirstOrDefault(), AlternateDns = dns.Skip(1).FirstOrDefault(),
                    };
                })).ToList();
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Any, 0);
            _listener.Start();
            int port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            string host = Environment.MachineName + "-parametrics.local";
            var instance = new DomainName(Environment.MachineName + "-v2." + Service);
            MDNSAddress.LocalDNSName = host; // its A records; set before the other records
            MDNSAddress.AdditionalRecordReceived += OnAdditionalRecord;
            _txt = new TXTRecord { Name = instance, TTL = Ttl, Strings = Settings() };
            _records.Add(new PTRRecord { Name = Service, DomainName = instance, TTL = Ttl });
            _records.Add(new SRVRecord { Name = instance, Port = (ushort)port, Target = host, TTL = Ttl });
            _records.Add(_txt);
            foreach (var record in _records)
                MDNSAddress.AuthorityRecords.Add(record);
            new Thread(Accept) { IsBackground = true }.Start();
            new Thread(KeepAlive) { IsBackground = true }.Start();
            Console.WriteLine($"second generation: {instance} on TCP port {port}");
        }

        public void Stop()
        {
            foreach (var record in _records) // says goodbye
                MDNSAddress.AuthorityRecords.Remove(record);
            _listener.Stop();
        }

        // "IPSettings", then its JSON cut into strings of at most 255 bytes
        private List<string> Settings()
        {
            string json;
            lock (_lock)
                json = new JObject
                {
                    ["Name"] = _name,
                    ["Mode"] = _mode,
                    ["Interfaces"] = new JArray(_interfaces.Select(i => new JObject
                    {
                        ["name"] = i.Name,
                        ["ip"] = new JArray(new[] { i.Ip }.Where(s => s != null)),
                        ["mask"] = new JArray(new[] { i.Mask }.Where(s => s != null)),
                        ["gateway"] = new JArray(new[] { i.Gateway }.Where(s => s != null)),
                        ["dns"] = new JArray(new[] { i.Dns, i.AlternateDns }.Where(s => s != null)),
                        ["OperationalStatus"] = i.Status,
                    })),
                }.ToString(Formatting.None);
            var strings = new List<string> { "IPSettings" };
            var chunk = new StringBuilder();
            int chunkBytes = 0;
            foreach (char c in json)
            {
                int bytes = Encoding.UTF8.GetByteCount(new[] { c });
                if (chunkBytes + bytes > 255)
                {
                    strings.Add(chunk.ToString());
                    chunk.Clear();
                    chunkBytes = 0;
                }
                chunk.Append(c);
                chunkBytes += bytes;
            }
            strings.Add(chunk.ToString());
            return strings;
        }

        // Its TXT follows its settings at once
        private void Announce()
        {
            _txt.Strings = Settings();
            MDNSAddress.SendMessage(new Message { Opcode = MessageOperation.Update, QR = true, AuthorityRecords = { _txt } });
        }

        // NetworkInterface.Apply: name=<interface>, ip, mask, gateway, dns, alternate dns; "null" keeps a value
        private void OnAdditionalRecord(ResourceRecord record)
        {
            if (!(record is TXTRecord request) || request.Strings.Count < 7 || request.Strings[0] != "ChangeIPSettingsRequest")
                return;
            Console.WriteLine("second generation: " + string.Join(" ", request.Strings));
            lock (_lock)
            {
                var settings = _interfaces.FirstOrDefault(i => "name=" + i.Name == request.Strings[1]);
                if (settings == null)
                    return;
                string Keep(string value, string old) => value == "null" ? old : value;
                settings.Ip = Keep(request.Strings[2], settings.Ip);
                settings.Mask = Keep(request.Strings[3], settings.Mask);
                settings.Gateway = Keep(request.Strings[4], settings.Gateway);
                settings.Dns = Keep(request.Strings[5], settings.Dns);
                settings.AlternateDns = Keep(request.Strings[6], settings.AlternateDns);
            }
            Announce();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    lock (_lock)
                        _clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // stopped
            }
        }

        private void KeepAlive()
        {
            while (true)
            {
                Thread.Sleep(2000); // Server_v2 gives up a connection silent for 5 seconds
                Broadcast(Message("KeepAlive"));
            }
        }

        private static JObject Message(string parameter, object value = null)
        {
            var message = new JObject { ["Parameter"] = parameter };
            if (value != null)
                message["Value"] = JToken.FromObject(value);
            return message;
        }

        private JObject VideoOutput(int index)
        {
            var message = Message("VideoOutput");
            message["Id"] = (index + 1).ToString();
            message["EmulatedEdid"] = _emulatedEdids[index]?.ToString() ?? "";
            message["ConnectedEdid"] = index < _connectedEdids.Count ? _connectedEdids[index].ToString() : "";
            return message;
        }

        private void Serve(TcpClient client)
        {
            try
            {
                lock (_lock)
                {
                    Send(client, Message("AvailableModes", "PRODUCER,PLAYER,PLAYER_V7"));
                    Send(client, Message("SerialNumber", "STANDIN-0002"));
                    Send(client, Message("Model", "Parametrics stand-in"));
                    Send(client, Message("MFGDate", DateTime.Today.ToString("yyyy-MM-dd")));
                    Send(client, Message("ImageVersion", "stand-in"));
                    Send(client, Message("LockStatus", _lockStatus));
                    Send(client, Message("ServerName", _name));
                    Send(client, Message("ParametricsVersion", "stand-in"));
                    for (int i = 0; i < Program.Outputs; i++)
                        Send(client, VideoOutput(i));
                    Send(client, Message("VNCServer", _vncServer.ToString()));
                    var genLock = Message("GenLock");
                    genLock["Source"] = "Internal";
                    genLock["InputFrequency"] = 0;
                    Send(client, genLock);
                }
                var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                    if (line.Length > 0)
                        Handle(client, JObject.Parse(line));
            }
            catch (Exception exception) when (exception is IOException || exception is ObjectDisposedException || exception is JsonException)
            {
                Console.WriteLine("second generation: connection ended: " + exception.Message);
            }
            finally
            {
                lock (_lock)
                    _clients.Remove(client);
                client.Close();
            }
        }

        private void Handle(TcpClient client, JObject message)
        {
            string parameter = message["Parameter"]?.Value<string>();
            string value = message["Value"]?.Value<string>();
            Console.WriteLine($"second generation: {parameter} {value}");
            switch (parameter)
            {
                case "Name":
                    lock (_lock)
                        _name = value;
                    Broadcast(Message("ServerName", value));
                    Announce();
                    break;
                case "Mode":
                    lock (_lock)
                        _mode = value;
                    Announce();
                    break;
                case "LockStatus":
                    lock (_lock)
                        _lockStatus = value;
                    Broadcast(Message("LockStatus", value));
                    break;
                case "VNCServer":
                    lock (_lock)
                        _vncServer = value == "True";
                    Broadcast(Message("VNCServer", _vncServer.ToString()));
                    break;
                case "VideoOutput":
                    int index = int.Parse(message["Id"].Value<string>()) - 1;
                    string edid = message["EmulatedEdid"]?.Value<string>();
                    lock (_lock)
                        _emulatedEdids[index] = string.IsNullOrEmpty(edid) ? null : EDID.Parse(edid);
                    Broadcast(VideoOutput(index));
                    break;
                case "GetScreenshot":
                    for (int i = 0; i < Program.Outputs; i++)
                    {
                        var screenshot = Message("GetScreenshot");
                        screenshot["Id"] = i + 1;
                        screenshot["Screenshot"] = Screenshot(i);
                        Send(client, screenshot);
                    }
                    break;
                case "RestartServer":
                    lock (_lock)
                        foreach (var connected in _clients.ToList())
                            connected.Close();
                    break;
            }
        }

        // A PNG, in base64, of what the output shows: its number, its resolution and the time
        private string Screenshot(int index)
        {
            EDID edid;
            lock (_lock)
                edid = _emulatedEdids[index];
            using (var bitmap = new Bitmap(320, 180))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 16))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb(30, 60 + 40 * index, 120));
                graphics.DrawString($"Output {index + 1}\n{edid?.DefaultResolutionName ?? "no EDID"}\n{DateTime.Now:HH:mm:ss}", font, Brushes.White, 10, 10);
                bitmap.Save(stream, ImageFormat.Png);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        private void Broadcast(JObject message)
        {
            lock (_lock)
                foreach (var client in _clients.ToList())
                    Send(client, message);
        }

        private static void Send(TcpClient client, JObject message)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None) + "\r\n");
                lock (client)
                    client.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception exception) when (exception is IOException || exception is ObjectDisposedException || exception is InvalidOperationException)
            {
                // that client is gone
            }
        }
    }
}
