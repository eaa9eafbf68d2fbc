// Part of the stand-in for a Parametrics display server (see Program.cs): the first-generation server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Network;
using Parametrics.EDID;

namespace ParametricsServer
{
    internal class FirstGenerationServer
    {
        private readonly string _id = Environment.MachineName.ToUpperInvariant() + "-V1";
        private readonly string[] _edidFiles;
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
        private readonly object _lock = new object();
        private List<EDID> _connectedEdids;
        private DateTime _silentUntil = DateTime.MinValue;
        private NetworkProtocol _network;

        public FirstGenerationServer(string[] edidFiles)
        {
            _edidFiles = edidFiles;
            _connectedEdids = Program.ReadEdids(edidFiles);
            var address = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
                .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            var values = new Dictionary<string, string>
            {
                ["SerialNumber"] = "STANDIN-0001", ["Version"] = "stand-in", ["Model"] = "Parametrics stand-in",
                ["Date"] = DateTime.Today.ToString("yyyy-MM-dd"), ["Name"] = "Stand-in-v1", ["Mode"] = "PLAYER",
                ["IsWOInstalled"] = "TRUE", ["Fbwf"] = "LOCK", ["CpuUsage"] = "5", ["DiskUsage"] = "40", ["MaxBandwidth"] = "1000",
                ["KeepWinIpConfig"] = "FALSE", ["KeepWinDisplayConfig"] = "TRUE", ["CurrentIp"] = address?.Address.ToString() ?? "",
                ["CurrentMask"] = address?.IPv4Mask?.ToString() ?? "", ["Outputs"] = Program.Outputs.ToString(),
                ["NumberOfConnectors"] = Program.Outputs.ToString(), ["CurrentGenLockFreq"] = "0", ["MemoryUsage"] = "30",
                ["FanStatus"] = "OK", ["TempStatus"] = "OK", ["PSUStatus"] = "OK", ["MemoryStatus"] = "OK", ["DiskStatus"] = "OK",
            };
            foreach (var value in values)
                _properties[value.Key] = value.Value;
            _properties["XmlIp"] = _properties["CurrentIp"];
            _properties["XmlMask"] = _properties["CurrentMask"];
            // each output emulates the EDID of the display connected to it, as long as none is set
            for (int i = 0; i < _connectedEdids.Count && i < Program.Outputs; i++)
                _properties[EdidProperty(i)] = _connectedEdids[i].ToString();
        }

        private static string EdidProperty(int output) => output == 0 ? "XmlEdid" : "XmlEdid" + (output + 1);

        public void Start()
        {
            _network = new NetworkProtocol(NetworkProtocol.SERVER_LISTEN_PORT);
            _network.RegisterEvent(Request.CommandType.GET, OnGet);
            _network.RegisterEvent(Request.CommandType.SET, OnSet);
            _network.RegisterEvent(Request.CommandType.START, OnStart);
            _network.StartListening();
            Console.WriteLine($"first generation: {_id} on UDP port {NetworkProtocol.SERVER_LISTEN_PORT}");
        }

        private void OnGet(Request request)
        {
            if (DateTime.Now < _silentUntil || (request.Id != "ALL" && request.Id != _id))
                return;
            string value;
            lock (_lock)
                value = Value(request.Property);
            if (value != null)
                NetworkProtocol.Send(new Request(Request.CommandType.ANSWER, _id, request.Property, value), NetworkProtocol.CLIENT_LISTEN_PORT);
        }

        // A property in the form that Server_v1.UpdateValue reads, null for one that it doesn't hold
        private string Value(string property)
        {
            int outputs = int.Parse(_properties["Outputs"]);
            switch (property)
            {
                case "EmulatedEdids":
                    return string.Join(",", EmulatedEdids(outputs));
                case "ConnectedEdids":
                    return string.Join(",", _connectedEdids);
                case "DisplayInfo":
                    return string.Join("I", EmulatedEdids(outputs).Select(e => e.DefaultResolution).Select(r => $"{r.Item1}A{r.Item2}A{r.Item3}A{(r.Item4 ? "TRUE" : "FALSE")}"));
                case "CurrentGenLock":
                    return string.Join("Z", Enumerable.Repeat("False", outputs));
                case "HDBaseTStatus":
                    return string.Join("\r", Enumerable.Range(0, outputs).Select(i => i < _connectedEdids.Count ? "1Link up: " + _connectedEdids[i].MonitorName : "0No link"));
                default:
                    return _properties.TryGetValue(property, out var value) ? value : null;
            }
        }

        private IEnumerable<EDID> EmulatedEdids(int outputs)
        {
            return Enumerable.Range(0, outputs).Where(i => _properties.ContainsKey(EdidProperty(i))).Select(i => EDID.Parse(_properties[EdidProperty(i)]));
        }

        private void OnSet(Request request)
        {
            if (request.Id != _id)
                return;
            Console.WriteLine($"first generation: SET {request.Property}={request.Value}");
            lock (_lock)
            {
                if (request.Property == "ConnectedEdids") // "Read Connected": the displays are read again
                    _connectedEdids = Program.ReadEdids(_edidFiles);
                else if (request.Property == "FBWF")
                    _properties["Fbwf"] = request.Value;
                else if (request.Property.StartsWith("XmlEdid"))
                    _properties[request.Property] = EDID.Parse(request.Value).ToString();
                else if (request.Property == "Outputs")
                    _properties["Outputs"] = int.Parse(request.Value).ToString();
                else
                    _properties[request.Property] = request.Value;
            }
        }

        private void OnStart(Request request)
        {
            if (request.Id != _id)
                return;
            Console.WriteLine($"first generation: START {request.Property}");
            if (request.Property == "VNC")
                NetworkProtocol.Send("START", _id, "VNC", NetworkProtocol.CLIENT_LISTEN_PORT);
            else if (request.Property == "REBOOT" || request.Property == "LOADER")
                _silentUntil = DateTime.Now.AddSeconds(5); // restarting
        }
    }
}
