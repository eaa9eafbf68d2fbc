/*
 * Represents one remote server found over mDNS and keeps a live TCP session with it. A shared
 * static mDNS listener creates an instance when a service record appears, feeds it the JSON from
 * matching TXT records through update, and marks it dead and removes it when the service record
 * goes away. Connect starts a background thread that tries each advertised interface address in
 * turn and then reads CRLF-delimited JSON messages into observable properties and collections.
 * Property setters that change server-side state send JSON messages back on the same stream
 * through Write.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using RAW_Protocols.MDNS;
using RAW_Protocols;
using RAW_Protocols.DNS;
using System.IO;
using System.Windows;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Parametrics.EDID;

namespace Parametrics2
{
  /// <summary>
  /// A server found over mDNS: addresses and name come from TXT records, and device details come
  /// from the TCP session. List changes are marshalled to the WPF dispatcher, because update and
  /// the listener thread run off the UI thread.
  /// </summary>
  public class Server_v2 : Server
  {
    #region Attributes
    // List of Network interfaces
    public ObservableCollection<NetworkInterface> NetworkInterfaceList { get; } = new ObservableCollection<NetworkInterface>();
    // List of Video Outputs
    public ObservableCollection<VideoOutput> VideoOutputsList {get;} = new ObservableCollection<VideoOutput>();

    // Listening thread and connection
    private Thread threadListen;
    /// <summary>
    /// Owned by the listener thread, which replaces it on every connection attempt; Disconnect and
    /// the error path dispose it.
    /// </summary>
    private TcpClient _client;
    /// <summary>
    /// Set only after a successful connect. Write and Disconnect set it to null, which ends the
    /// listener's read loop.
    /// </summary>
    private NetworkStream _stream;

    // Server Attributes
    private string _name = "";
    /// <summary>
    /// Holds the last mode reported by the server; the Mode setter never assigns it directly.
    /// </summary>
    private string _Mode;
    private string _LockStatus;
    private bool _IsAlive = false;
    /// <summary>
    /// Set true once the listener has an open stream, and false when the read loop throws.
    /// </summary>
    private bool _isConnected = false; // Global connection state
    private bool _hasGenlock = false;
    private bool _vncServerEnabled;

    //Server generic states
    private string _model;
    private string _mfgDate;
    private string _imageVersion;
    private string _parametricsVersion;
    private int _tcpPort;
    private string _currentIp;
    private string _connectedIp;

    /// <summary>
    /// Model, MFGDate, ImageVersion, ParametricsVersion and TCP_Port have private setters, filled
    /// from the session or the constructor. Each raises PropertyChanged only when the value really
    /// differs, using an ordinal compare for strings.
    /// </summary>
    public string Model
    {
      get { return _model; }
      private set
      {
        if (!string.Equals(_model, value, StringComparison.Ordinal))
        {
          _model = value;
          RaisePropertyChanged("Model");
        }
      }
    }
    public string MFGDate
    {
      get { return _mfgDate; }
      private set
      {
        if (!string.Equals(_mfgDate, value, StringComparison.Ordinal))
        {
          _mfgDate = value;
          RaisePropertyChanged("MFGDate");
        }
      }
    }
    public string ImageVersion
    {
      get { return _imageVersion; }
      private set
      {
        if (!string.Equals(_imageVersion, value, StringComparison.Ordinal))
        {
          _imageVersion = value;
          RaisePropertyChanged("ImageVersion");
        }
      }
    }
    public string ParametricsVersion
    {
      get { return _parametricsVersion; }
      private set
      {
        if (!string.Equals(_parametricsVersion, value, StringComparison.Ordinal))
        {
          _parametricsVersion = value;
          RaisePropertyChanged("ParametricsVersion");
        }
      }
    }
    public int TCP_Port
    {
      get { return _tcpPort; }
      private set
      {
        if (_tcpPort != value)
        {
          _tcpPort = value;
          RaisePropertyChanged("TCP_Port");
        }
      }
    }
    public override string CurrentIp
    {
      get { return _currentIp; }
      set
      {
        if (!string.Equals(_currentIp, value, StringComparison.Ordinal))
        {
          _currentIp = value;
          RaisePropertyChanged("CurrentIp");
        }
      }
    }
    public string ConnectedIp
    {
      get { return _connectedIp; }
      set
      {
        if (!string.Equals(_connectedIp, value, StringComparison.Ordinal))
        {
          _connectedIp = value;
          RaisePropertyChanged("ConnectedIp");
        }
      }
    }


    // Emulated EDIDs
    public ObservableCollection<EDID>EmulatedEdids {get;} = new ObservableCollection<EDID>();
    // Connected EDIDs
    public ObservableCollection<EDID> ConnectedEdids {get;} = new ObservableCollection<EDID>();

    // Genlocks Settings
    private string _genLockSource = "";   
    private int _genLockFrequency = 0;
    #endregion

    #region Common MDNS Listener
    /// <summary>
    /// One mDNS query for the "_parametrics._tcp.local" service, shared by every instance; its
    /// record collection decides which servers exist.
    /// </summary>
    static internal readonly MDNSAddress mdns = new MDNSAddress("_parametrics._tcp.local",DnsType.ANY);
    /// <summary>
    /// Runs once per process, so both handlers are attached a single time no matter how many
    /// servers are created.
    /// </summary>
    static Server_v2()
    {
      mdns.AvailableRecords.CollectionChanged += AvailableValue_CollectionChanged;
      mdns.AvailableRecords.CollectionItemChanged += AvailableRecords_CollectionItemChanged;
    }
    /// <summary>
    /// Fires when a record already in the collection changes. Only a TXT record whose first string
    /// is "IPSettings" is applied, and only when a server with that Id exists.
    /// </summary>
    static void AvailableRecords_CollectionItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (sender is TXTRecord txtRecord && txtRecord.Strings[0] == "IPSettings") { 
        if(Server.Servers.FirstOrDefault(s => s.Id == txtRecord.Name) is Server_v2 server)  
          server.update(txtRecord); 
      }
    }
    /// <summary>
    /// Keeps Server.Servers in step with the mDNS cache: an added SRV record creates a server, an
    /// added IPSettings TXT record updates one, and a removed SRV record retires one.
    /// </summary>
    static private void AvailableValue_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if(e.NewItems != null)
        foreach (ResourceRecord newValue in e.NewItems)
        {
          if (newValue is SRVRecord srvRecord)
          {
            // The Id check stops duplicates when the same SRV record is announced again. The add
            // is made under a lock because these events can arrive on other threads.
            if (Server.Servers.FirstOrDefault(s => s.Id == srvRecord.Name) == null)
              lock (Server.Servers) Server.Servers.Add(new Server_v2(srvRecord));
          }
          else if (newValue is TXTRecord txtRecord && txtRecord.Strings[0] == "IPSettings" && Server.Servers.FirstOrDefault(s => s.Id == newValue.Name) is Server_v2 server) {
              server.update(txtRecord);
          }
        }
      if (e.OldItems != null)
        foreach(ResourceRecord oldValue in e.OldItems)
        {
          // The server is marked not alive before it is removed, so anything still holding it can
          // see that it left the network.
          if (oldValue is SRVRecord srvRecord && Server.Servers.FirstOrDefault(s => s is Server_v2 x && x.Id == srvRecord.Name.ToString()) is Server_v2 server)
          {
            server.IsAlive = false;
            lock (Server.Servers) Server.Servers.Remove(server);
          }
        }
    }
    #endregion

    /// <summary>
    /// Builds a server from its SRV record, taking the record name as Id and the record port as the
    /// TCP port for Connect.
    /// </summary>
    public Server_v2(SRVRecord srvRecord)
    {
      // Save Name and port of server
      this.Id = srvRecord.Name.ToString();
      this.TCP_Port = srvRecord.Port;
      this.IsAlive = true;

      // Check if the server has already been discovered
      foreach (ResourceRecord newValue in mdns.AvailableRecords)
      {
        if (newValue is TXTRecord txtRecord && txtRecord.Name == this.Id)
        {
          Console.WriteLine(txtRecord);
          update(txtRecord);
        }
      }
    }

    #region Communication
    /// <summary>
    /// ConfigServer Name getter and setter.
    /// this name is synchronized with the server and updates live.
    /// </summary>
    public override string Name
    {
      get { return _name; }
      set
      {
        // Only a different value is sent, and _name is not changed here. The getter keeps the old
        // name until the server reports the new one in a ServerName message or an mDNS TXT update.
        if (_name != value)
          Write("{\"Parameter\":\"Name\", \"Value\":" + JsonConvert.ToString(value ?? "") + "}\r\n");
        // Raised even when nothing was stored, so bound controls read the getter again and show
        // the current name.
        RaisePropertyChanged("Name"); // notify binded properties that the value changed
      }
    }

    /// <summary>
    /// Current Device mode
    /// Only triple-Pile Devices support WoLD without restart
    /// Other devices mostly support WoD without restart
    /// </summary>
    public override string Mode
    {
      get { return _Mode; }
      set
      {
        // Same round trip as Name: the new mode is only requested here, and _Mode changes when the
        // server reports it back through update.
        if (_Mode != value)
        {
          Write("{\"Parameter\":\"Mode\", \"Value\":" + JsonConvert.ToString(value ?? "") + "}\r\n");
        }
        RaisePropertyChanged("Mode");
      }
    }

    public string LockStatus
    {
      get { return _LockStatus; }
      set
      {
        // Assigning null always passes this test, so a null is stored, notified and sent as an
        // empty string value every time.
        if (_LockStatus != value || value == null)
        {
          _LockStatus = value;
          RaisePropertyChanged("LockStatus");
          Write("{\"Parameter\":\"LockStatus\", \"Value\":" + JsonConvert.ToString(value ?? "") + "}\r\n");
        }
      }
    }

   #endregion

   #region General Server ConfigServer properties

    /// <summary>
    /// Connection status getter. True if server is broadcasting on MDNS 
    /// Servers stop broadcasting on MDNS if they leave the network.
    /// </summary>
    public bool IsAlive
    {
      get { return _IsAlive; }
      private set
      {
        if (this._IsAlive != value)
        {
          this._IsAlive = value;
          this.RaisePropertyChanged("IsAlive");
        }
      }
    }

    /// <summary>
    /// Global connection getter. True if application is connected to the server.
    /// </summary>
    public bool IsConnected
    {
      get { return _isConnected; }
      private set
      {
        if(this._isConnected != value)
        {
          _isConnected = value;
          RaisePropertyChanged("IsConnected");
        }
      }
    }

    /// <summary>
    /// Boolean storing if genlock output is present
    /// Servers do not report aboout genlock unless HDMI4-5-6OUT is present.
    /// </summary>
    public bool HasGenlock
    {
      get { return _hasGenlock; }
      private set
      {
        if (this._hasGenlock != value)
        {
          this._hasGenlock = value;
          this.RaisePropertyChanged("HasGenlock");
        }
      }
    }
    #endregion
    public bool VNCServerEnabled
    {
      get { return _vncServerEnabled; }
      set
      {
        if (this._vncServerEnabled != value)
        {
          this._vncServerEnabled = value;
          RaisePropertyChanged("VNCServerEnabled");
          // bool.ToString gives "True" or "False", the same text the listener compares against in
          // its VNCServer case.
          Write("{\"Parameter\":\"VNCServer\", \"Value\":\""+value.ToString()+"\"}\r\n");
        }
      }
    }

    public string GenLockSource
    {
      get
      {
        return _genLockSource;
      }
      private set
      {
        if (_genLockSource != value)
        {
          _genLockSource = value;
          RaisePropertyChanged("GenLockSource");
        }
      }
    }

    public int GenLockFrequency
    {
      get
      {
        return _genLockFrequency;
      }
      private set
      {
        if (this._genLockFrequency != value)
        {
          this._genLockFrequency = value;
          this.RaisePropertyChanged("GenLockFrequency");
        }
      }
    }

    #region Public Methods
    /// <summary>
    /// Each call starts a new background thread running TcpConnect, which keeps reconnecting until
    /// it is aborted; as a background thread it does not keep the process alive.
    /// </summary>
    public void Connect()
    {
      threadListen = new Thread(() => TcpConnect())
      {
        IsBackground = true
      };
      threadListen.Start();
    }
    /// <summary>
    /// Stream and client are disposed before the listener thread is aborted.
    /// </summary>
    public void Disconnect()
    {
      _stream?.Dispose();
      _client?.Dispose();
      _stream = null;
      _client = null;
      threadListen?.Abort();
    }

    /// <summary>
    /// Applies an IPSettings TXT record. Strings[0] is the tag, and the rest are joined into one
    /// JSON object, because TXT strings are short and the JSON is split across them. Example:
    /// ["IPSettings", "{\"Name\":\"A\",", "\"Mode\":\"P\"}"] parses as {"Name":"A","Mode":"P"}. Any
    /// failure is swallowed, so a bad record leaves whatever was already applied in place.
    /// </summary>
    public void update(TXTRecord txtRecord)
    {
      try
      {
        if (txtRecord.Strings == null || txtRecord.Strings.Count == 0)
          return;

        string input = "";
        for (int i = 1; i < txtRecord.Strings.Count; i++)
          input += txtRecord.Strings[i];

        var json = JObject.Parse(input);
        if (json.TryGetValue("Name", out JToken name))
        {
          // Written straight to the field, bypassing the Name setter, so a name coming from the
          // server is never sent back to it.
          _name = name.Value<string>();
          RaisePropertyChanged("Name");
        }

        if (json.TryGetValue("Mode", out JToken mode))
        {
              string newMode = mode.Value<string>();
              if(_Mode != newMode)
              {
                  _Mode = newMode;
                  RaisePropertyChanged("Mode");
              }

        }
        // The interface list is rebuilt from scratch on each record, so interfaces that are no
        // longer advertised disappear; TcpConnect later walks this list.
        Application.Current.Dispatcher.Invoke(new Action(() => NetworkInterfaceList.Clear()));
        List<string> ips = new List<string>();
        if (json.TryGetValue("Interfaces", out JToken interfaces))
        {
          foreach (JToken ipSetting in interfaces)
          {
            var ni = new NetworkInterface(txtRecord.CanonicalName, ipSetting);
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
              NetworkInterfaceList.Add(ni);
            }));
            if(ni.IpAddress[0] != null) ips.Add(string.Join(".", ni.IpAddress));
          }
        }
        // Several addresses are shown one per line in CurrentIp.
        CurrentIp = string.Join("\r\n", ips);
        RaisePropertyChanged(nameof(CurrentIp));
      }
      catch { }
    }

    #endregion

    /// <summary>
    /// Runs forever on the listener thread, alternating between a connect phase, which walks the
    /// interface addresses, and a read phase, which parses messages until the stream fails.
    /// </summary>
    private void TcpConnect()
    {
      while(true)
      {
        try
        {
          // A snapshot is taken because update may clear and refill NetworkInterfaceList while
          // this loop walks it. If no address connects, the outer loop starts again with a fresh
          // snapshot.
          List<NetworkInterface> networkInterfaces = NetworkInterfaceList.ToList();
          var NIEnum = networkInterfaces.GetEnumerator();
          while (_client?.Connected != true && NIEnum.MoveNext())
          {
            _client?.Dispose();
            _client = new TcpClient();
            // A blocking Read that gets no data for 5 seconds throws and forces a reconnect, so
            // the server's KeepAlive messages keep the session open.
            _client.ReceiveTimeout = 5000;
            string ip = string.Join(".", NIEnum.Current.IpAddress);
            try
            {
              var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dataton", "WATHCOUT 7", "config", "wo7_settings");
              var text = File.ReadAllText(path);
              var settings = JObject.Parse(text);
              // When a local settings file under the application data folder names this same
              // server, the loopback address is used instead of the advertised one. A missing or
              // unreadable file is ignored.
              if (Name == settings["name"].ToString())
                ip = "127.0.0.1";
            }
            catch { }
            try
            {
              var res = _client.BeginConnect(ip, TCP_Port, null, null);
              // Each address gets at most one second to connect. A pending attempt is not
              // cancelled, and Connected is checked in the loop condition.
              res.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1));
            }
            catch
            {
              _client?.Dispose();
              _client = null;
            }
          }    
          if(_client?.Connected ?? false)
          {
            IsConnected = true;
            // NIEnum.Current is still the address that connected, because the walk stops as soon
            // as Connected is true.
            ConnectedIp = String.Join(".", NIEnum.Current.IpAddress);

            _stream = _client.GetStream();
            Byte[] bytes = new byte[5000];
            string data = "";
            // Runs until Write or Disconnect sets _stream to null, or until Read throws.
            while (_stream != null)
            {
              int i = _stream.Read(bytes, 0, bytes.Length);
              // A zero-byte read means the peer closed the connection. Throwing sends control to
              // the reconnect path in the catch.
              if (i == 0)
                throw new IOException("Connection closed by server");
              data += Encoding.UTF8.GetString(bytes, 0, i);
              int index;
              // Messages are JSON objects ending in CRLF. Complete ones are removed from data, and
              // a partial tail waits for the next read. For example, "{A}\r\n{B" handles {A} and
              // keeps "{B".
              while ((index = data.IndexOf("\r\n")) > -1)
              {
                string message = data.Substring(0, index);
                data = data.Substring(index + 2);
                JObject obj = JObject.Parse(message);
                switch (obj["Parameter"]?.Value<string>())
                {
                  case "AvailableModes":
                    UpdateModes(obj["Value"]?.Value<string>());
                    break;
                  case "SerialNumber":
                    SerialNumber = obj["Value"]?.Value<string>();
                    break;
                  case "Model":
                    Model = obj["Value"]?.Value<string>();
                    break;
                  case "MFGDate":
                    MFGDate = obj["Value"]?.Value<string>();
                    break;
                  case "ImageVersion":
                    ImageVersion = obj["Value"]?.Value<string>();
                    break;
                  case "LockStatus":
                    // Set through the field, not the setter, so a reported lock state is not
                    // written back to the server.
                    this._LockStatus = obj["Value"]?.Value<string>();
                    RaisePropertyChanged(nameof(LockStatus));
                    break;
                  case "ServerName":
                    this._name = obj["Value"]?.Value<string>();
                    RaisePropertyChanged(nameof(this.Name));
                    break;
                  case "ParametricsVersion":
                    this.ParametricsVersion = obj["Value"]?.Value<string>();
                    RaisePropertyChanged("ParametricsVersion");
                    break;
                  case "VideoOutput":
                    // Outputs are keyed by their Id string. An unknown Id creates an output that
                    // is added on the dispatcher, and every message is then handed to that
                    // output's update.
                    var id = obj["Id"]?.Value<string>();
                    var output = VideoOutputsList.FirstOrDefault(vo => vo.Id == id);
                    if (output == null) {
                        output = new VideoOutput(id, this);
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                          VideoOutputsList.Add(output);
                        }));
                    }
                    output.update(obj);
                    // Contains prevents a shared EDID object from being listed twice when several
                    // outputs report the same one.
                    if(output.EmulatedEdid != null && !EmulatedEdids.Contains(output.EmulatedEdid))
                        EmulatedEdids.Add(output.EmulatedEdid);
                    if (output.ConnectedEdid != null && !ConnectedEdids.Contains(output.ConnectedEdid))
                        ConnectedEdids.Add(output.ConnectedEdid);
                    break;
                  case "VNCServer":
                    // Goes through the public setter, so a changed value is also written back to
                    // the server as a VNCServer message.
                    if (obj["Value"]?.Value<string>() == "True")
                      VNCServerEnabled = true;
                    else
                      VNCServerEnabled = false;
                    RaisePropertyChanged("VNCServerEnabled");
                    break;
                  case "GetScreenshot":
                    {
                      var outputId = obj["Id"]?.Value<int>() ?? 0;
                      string b64 = obj["Screenshot"]?.Value<string>();
                      // The screenshot Id counts from 1 and is matched against list position, not
                      // VideoOutput.Id. Id 2 sets VideoOutputsList[1], and a missing or
                      // out-of-range Id is ignored.
                      int outputIndex = outputId - 1;
                      if (outputIndex >= 0 && outputIndex < VideoOutputsList.Count)
                      {
                        VideoOutputsList[outputIndex].ScreenImage = VideoOutput.ConvertBase64ToImage(b64);
                      }
                    }
                    break;
                  case "GenLock":
                    GenLockSource = obj["Source"]?.Value<string>();
                    GenLockFrequency = obj["InputFrequency"]?.Value<int>() ?? 0;
                    // Any GenLock message marks the server as having genlock, and a missing
                    // InputFrequency is stored as 0.
                    HasGenlock = true;
                    break;
                  case "KeepAlive":
                    break;
                }
              }
            }
          }
        }
        catch (Exception)
        {
          // Any failure in either phase lands here: the client is dropped and, after a one-second
          // pause, the outer loop tries every address again.
          IsConnected = false;
          Thread.Sleep(1000);
          _client?.Dispose();
          _client = null;
        }
      }
      
    }

    /// <summary>
    /// Takes a comma-separated list of mode codes and adds each code not already present, with a
    /// display label. "PRODUCER,PLAYER_V7,X" adds three entries, and the last uses "X" as both code
    /// and label. Modes are never removed here.
    /// </summary>
    void UpdateModes(string modes)
    {
      Application.Current.Dispatcher.Invoke(new Action(() => {
          var modeArray = modes.Split(',');
          foreach(var mode in modeArray)
          {
            if (this.AvailableModes.Count(t => t.Item1 == mode)==0) 
            {
              if( mode == "PRODUCER")
                AvailableModes.Add(new Tuple<string, string>("PRODUCER", "Producer"));
              else if (mode == "PLAYER")
                AvailableModes.Add(new Tuple<string, string>("PLAYER", "Watchout Player v6")); 
              else if (mode == "PLAYER_V7")
                AvailableModes.Add(new Tuple<string, string>("PLAYER_V7", "Watchout Player v7")); 
              else 
                AvailableModes.Add(new Tuple<string, string>(mode, mode)); 
            }      
          }
      }));
    }

    /// <summary>
    /// Has no effect unless a session is open, because Write needs the current stream.
    /// </summary>
    public void RestartServer()
    {
        Write("{\"Parameter\":\"RestartServer\"}\r\n");
    }
    public void Write(string message) => Write(UTF8Encoding.UTF8.GetBytes(message));
    /// <summary>
    /// Sends raw bytes on the current stream. Before a connection exists _stream is null, so the
    /// exception is caught and the message is dropped.
    /// </summary>
    private void Write(byte[] messageBytes)
    {
      try
      {
        _stream.Write(messageBytes, 0, messageBytes.Length);
      }
      catch
      {
        // A failed write discards the stream, which also ends the listener's read loop on its next
        // check.
        _stream?.Close();
        _stream?.Dispose();
        _stream = null;
      }
    }
  }
}
