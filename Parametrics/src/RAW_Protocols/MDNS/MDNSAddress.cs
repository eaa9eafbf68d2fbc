/*
 * Resolves a name announced over multicast DNS within one domain to IP addresses and ports, and
 * keeps a static cache of records heard on the network. Each instance registers in a static list
 * when built; received messages are merged into the shared cache under its lock, and every
 * registered instance is then told about changes so it can refresh its available names and
 * re-resolve its chosen value. Static state also holds the receive sockets, one send socket per
 * local address, a refresh timer that lives only while instances exist, and the authority records
 * this host announces. Those authority records are sent as updates when added or removed, and are
 * sent again when a query asks for them.
 */
using RAW_Protocols.DNS;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace RAW_Protocols.MDNS
{
    /// <summary>
    /// One selectable address: either an instance name found under DomainName, resolved through the
    /// record cache, or a literal IP address, in each case with an optional port.
    /// </summary>
    public sealed class MDNSAddress : INotifyPropertyChanged, IDisposable
    {
        // IPAddress / Hostname or Instance name
        private string? _value;
        /// <summary>
        /// First resolved address as of the last change check; CheckIfIPHasChanged compares the new
        /// resolution against it to decide whether to raise IPAddressChanged.
        /// </summary>
        private IPAddress? oldIPAddress = null;
        /// <summary>
        /// Every record followed while resolving the current value; UpdateRecord and DeleteRecord
        /// re-run ParseValue when a changed record is in this list or is the target of one.
        /// </summary>
        private readonly List<ResourceRecord?> _usedRecords = new List<ResourceRecord?>();
        /// <summary>
        /// Resolved addresses, each paired with the port of the SRV record that led to it (null if
        /// none); the first entry supplies IPAddress and the fallback Port.
        /// </summary>
        private List<Tuple<IPAddress,ushort?>> _ipAddresses = new List<Tuple<IPAddress, ushort?>>();
        /// <summary>
        /// Explicit port taken from a ":port" suffix on Value, or set by Parse; it takes priority
        /// over any SRV port.
        /// </summary>
        private ushort? _port = null;


        /// <summary>
        /// Instance names with the ".domain" suffix cut off, one entry per name, kept in the casing
        /// first received.
        /// </summary>
        public Lorvarix.Collection<string> AvailableValue { get; } = new Lorvarix.Collection<string>();
        /// <summary>
        /// The matching records themselves, so one name can appear here several times with
        /// different records.
        /// </summary>
        public Lorvarix.Collection<ResourceRecord> AvailableRecords { get; } = new Lorvarix.Collection<ResourceRecord>();

        /// <summary>
        /// Seeds both lists from the cache, then registers, which adds the instance to the static
        /// list and multicasts a query for DomainName.
        /// </summary>
        public MDNSAddress(DomainName domainName, DnsType type = DnsType.SRV)
        {
            DomainName = domainName;
            Type = type;
            lock (_RecordsCache)
            {
                foreach (var record in _RecordsCache.Where(r => r.Name.IsSubdomainOf(DomainName) && (type == DnsType.ANY || r.Type == Type)))
                {
                    // Cuts the domain text plus one character for the joining dot off the record
                    // name, e.g. "a.b.local" (9 chars) under "b.local" (7 chars) keeps 9 - 8 = 1
                    // char, "a".
                    var recordName = record.Name.ToString().Substring(0, record.Name.ToString().Length - (DomainName.ToString().Length + 1));
                    if (!AvailableValue.Contains(recordName))
                        AvailableValue.Add(recordName);
                    AvailableRecords.Add(record);
                }
                // Registration happens while the cache lock is held, so no received record can be
                // merged between seeding and joining the list.
                Register(this);
            }
            // Subscribed only after seeding, so the names added above do not trigger ParseValue or
            // cache removal.
            AvailableValue.CollectionChanged += AvailableValue_CollectionChanged;
        }

        public DomainName DomainName { get; }
        public DnsType Type { get; }
        public string? Value
        {
            get
            {
                if (!string.IsNullOrEmpty(_value))
                    return _value;
                string? returnValue = "";
                if (IPAddress != null)
                    returnValue = IPAddress.ToString();
                if (_port.HasValue)
                    returnValue += $":{Port}";
                return returnValue;
            }
            set
            {
                // ParseValue may rewrite _value (dropping a port suffix, adopting stored casing)
                // before the change is raised.
                if (_value != value)
                {
                    _value = value;
                    ParseValue();
                    RaisePropertyChanged();
                }
            }
        }
        /// <summary>
        /// Rebuilds the whole resolution from _value: clears addresses, used records and the
        /// explicit port, splits off a port, then resolves a known instance name through the cache
        /// or falls back to an IP literal.
        /// </summary>
        private void ParseValue()
        {
            // The previous address and port are captured before clearing, so the change checks at
            // the end can compare old against new.
            oldIPAddress = IPAddress;
            var oldPort = Port;
            _ipAddresses.Clear();
            _usedRecords.Clear();
            _port = null;
            if (!string.IsNullOrEmpty(_value))
            {
                // Splits at the first colon only, e.g. "printer:631" gives "printer" and port 631;
                // an IPv6 literal such as "fe80::1" stays whole because ":1" does not parse as a
                // ushort.
                if (_value!.Contains(':'))
                {
                    var valuePort = _value.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (valuePort.Count() == 2 && ushort.TryParse(valuePort[1],out ushort port))
                    {
                        _value = valuePort[0];
                        _port = port;
                    }
                }
                // Name matching is case-insensitive; on a match _value takes the stored casing and
                // the full name "value.domain" is resolved through the cache.
                var valueAvailable = AvailableValue.Where(s => s.ToLower() == _value?.ToLower()).FirstOrDefault();
                if (valueAvailable != null)
                {
                    _value = valueAvailable;
                    var domainName = new DomainName($"{valueAvailable}.{DomainName?.ToString()}");
                    ParseDomainName(domainName);
                }
                else if (IPAddress.TryParse(_value, out IPAddress ipAddress))
                {
                    _ipAddresses.Add(new Tuple<IPAddress, ushort?>(ipAddress,null));
                }
            }
            // A port change is raised here; an address change is raised inside
            // CheckIfIPHasChanged.
            if (Port != oldPort)
                RaisePropertyChanged(nameof(Port));
            CheckIfIPHasChanged();
        }

        private void ParseDomainName(DomainName domainName , ushort? port = null)
        {
            lock (_RecordsCache)
            foreach (var record in _RecordsCache.Where(s =>
            {
                return s.Name == domainName;
            }))
            {
                if (record is TargetRecord target)
                {
                    // Only SRV records set the port; other target records pass the inherited port
                    // down unchanged.
                    if (record is SRVRecord srv)
                        port = srv.Port;
                    _usedRecords.Add(record);
                    ParseDomainName(target.Target,port);
                }
                else if (record is AddressRecord address)
                {
                    _usedRecords.Add(record);
                    _ipAddresses.Add(new Tuple<IPAddress, ushort?>(address.Address,port));
                }
            }
        }

        /// <summary>
        /// Fires when a first address appears, or when the old address is no longer among the
        /// resolved ones, including when none remain. If the old address is still present but no
        /// longer first, no event is raised.
        /// </summary>
        private void CheckIfIPHasChanged()
        {
            if (oldIPAddress == null && _ipAddresses.Count > 0 || (oldIPAddress!=null && _ipAddresses.Where(t=>t.Item1.Equals(oldIPAddress)).FirstOrDefault() == null))
            {
                oldIPAddress = IPAddress;
                RaisePropertyChanged(nameof(IPAddress));
                IPAddressChanged?.Invoke(this, "");
            }
        }
        /// <summary>
        /// Order follows the cache order in which records were found.
        /// </summary>
        public IPAddress? IPAddress => _ipAddresses?.FirstOrDefault()?.Item1;
        /// <summary>
        /// Compares raw address bytes against every local interface address, so an IPv6 scope id is
        /// ignored.
        /// </summary>
        public bool IsLocalAddress => IPAddress != null && _localAddress.Where(ip =>
        {
            if(ip.AddressFamily != IPAddress.AddressFamily)
                return false;
            var laAddress = ip.GetAddressBytes();
            var ipAddress = IPAddress.GetAddressBytes();
            if (laAddress.Length != ipAddress.Length)
                return false;
            for (int i = 0; i < laAddress.Length; i++)
                if (laAddress[i] != ipAddress[i])
                    return false;
            return true;
        }).FirstOrDefault() != null;
        /// <summary>
        /// An explicit port wins; otherwise the SRV port attached to the first resolved address is
        /// used.
        /// </summary>
        public ushort? Port
        {
            get
            {
                if (_port != null)
                    return _port;
                return _ipAddresses?.FirstOrDefault()?.Item2;
            }
        }
        /// <summary>
        /// Raised with an empty string as the argument.
        /// </summary>
        public event EventHandler<string>? IPAddressChanged;
        #region Handle available value list change
        /// <summary>
        /// When a name equal to the current value (ignoring case) appears, the value is re-parsed
        /// so it can now resolve. When names disappear, cache records whose full name is
        /// "name.domain" are dropped too.
        /// </summary>
        private void AvailableValue_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (string newItem in e.NewItems)
                {
                    if (_value?.ToLower() == newItem.ToLower())
                        ParseValue();
                }
            }
            if (e.OldItems != null)
            {
                foreach (string oldItem in e.OldItems)
                {
                    lock (_RecordsCache)
                    foreach (var record in _RecordsCache.Where(record => record.Name.ToString() == oldItem + "." + DomainName?.ToString()).ToArray())
                        _RecordsCache.Remove(record);
                }
            }
        }
        #endregion // Handle available value list change
        #region MDNSAddress represention as string
        public override string ToString()
        {
            string serverInstanceName = Value!;
            // The domain is appended unless Value is exactly the address text.
            if (serverInstanceName != IPAddress?.ToString())
                serverInstanceName += "." + DomainName?.ToString();
            if ((Port ?? 0) > 0)
                serverInstanceName += ":" + Port.ToString();
            if (IPAddress != null)
                serverInstanceName += " " + string.Join(";", _ipAddresses);
            return serverInstanceName;
        }
        #region Dispose
        /// <summary>
        /// Leaving the static list stops the refresh timer once no instances remain.
        /// </summary>
        public void Dispose()
        {
            UnRegister(this);
            AvailableValue.CollectionChanged -= AvailableValue_CollectionChanged;
        }
        #endregion // Dispose
        #region Parse
        public static MDNSAddress Parse(string addressString)
        {
            List<Tuple<IPAddress, ushort?>> ipAddresses = new List<Tuple<IPAddress, ushort?>>();
            //addressString = Value.IPAddress+":Value.port service.domain ipaddress
            string addressSrv, addressSd = addressString;
            ushort port = 0;
            string ipAddressesString = "";
            //PTR part
            int index = addressString.LastIndexOf(".local");
            index = addressString.IndexOf(" ", Math.Max(index, 0));
            if (index > -1)
            {
                ipAddressesString = addressString.Substring(index + 1);
                addressSd = addressString.Substring(0, index);
            }
            foreach (var ipAddressString in ipAddressesString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only entries wrapped in parentheses are read; the text after the first comma is
                // trimmed and parsed as the port.
                if (ipAddressString.StartsWith("(") && ipAddressString.EndsWith(")")) //with port
                {
                    var values = ipAddressString.Substring(1, ipAddressString.Length - 2).Split(new char[] { ',' }, 2, StringSplitOptions.RemoveEmptyEntries);

                    if (IPAddress.TryParse(values[0], out IPAddress? address))
                    {
                        if (values.Count() == 2 && ushort.TryParse(values[1].Trim(), out port))
                            ipAddresses.Add(new Tuple<IPAddress, ushort?>(address, port));
                        else
                            ipAddresses.Add(new Tuple<IPAddress, ushort?>(address, null));
                    }
                }
            }
            index = addressSd.LastIndexOf(":");
            if (index > -1 && ushort.TryParse(addressSd.Substring(index + 1), out port))
                addressSd = addressSd.Substring(0, index);

            // The text must contain a dot after the instance name, since the second element is
            // used as the domain.
            var addressSds = addressSd.Split(new char[] { '.' }, 2);
            addressSrv = addressSds[0];

            var mdnsAddress = new MDNSAddress(addressSds[1], DnsType.SRV);
            // Setting Value runs the normal resolution against the cache first.
            if (!string.IsNullOrEmpty(addressSrv))
                mdnsAddress.Value = addressSrv;
            if (port > 0)
                mdnsAddress._port = port;
            // Parsed addresses then replace whatever the resolution found, without raising
            // IPAddressChanged.
            mdnsAddress._ipAddresses = ipAddresses;
            return mdnsAddress;
        }

        #endregion // Parse
        #endregion // Instance actual representation as string
        #region INotifyPropertyChanged implementation
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Exceptions thrown by handlers are swallowed, so a failing subscriber never interrupts
        /// parsing or cache updates.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null!)
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch
            {
                // Happens if running on background thread
            }
        }
        #endregion
        #region MDNS communication


        /// <summary>
        /// Records this host announces: additions and removals are multicast by
        /// AuthorityRecords_CollectionChanged, and incoming queries are answered from this
        /// collection.
        /// </summary>
        public static ObservableCollection<ResourceRecord> AuthorityRecords { get; } = new ObservableCollection<ResourceRecord>();
        /// <summary>
        /// Setting a new name removes the A/AAAA records of the old name (read before the field
        /// changes), then creates records for each sender address under the new name.
        /// </summary>
        public static string? LocalDNSName
        {
            get => _localDNSName;
            set
            {
                if (value != _localDNSName)
                {
                    // clean old value
                    foreach (var record in AuthorityRecords.Where(record => record.CanonicalName.ToLower() == LocalDNSName?.ToLower() && (record is ARecord || record is AAAARecord)).ToArray())
                        AuthorityRecords.Remove(record);
                    _localDNSName = value;
                    UpdateLocalARecords();
                }
            }
        }
        /// <summary>
        /// Standard mDNS multicast groups and port 5353 for IPv4 and IPv6.
        /// </summary>
        private static readonly IPAddress MulticastAddressIp4 = IPAddress.Parse("224.0.0.251");
        private static readonly IPAddress MulticastAddressIp6 = IPAddress.Parse("FF02::FB");
        private static readonly IPEndPoint MdnsEndpointIp6 = new IPEndPoint(MulticastAddressIp6, 5353);
        private static readonly IPEndPoint MdnsEndpointIp4 = new IPEndPoint(MulticastAddressIp4, 5353);
        /// <summary>
        /// Receivers bound to the any-address on port 5353; they join the group on each local
        /// interface.
        /// </summary>
        private static UdpClient? _multicastReceiver4 = null;
        private static UdpClient? _multicastReceiver6 = null;
        /// <summary>
        /// One send socket per local address, bound to that address on port 5353; its keys are also
        /// the addresses announced for LocalDNSName.
        /// </summary>
        private static readonly ConcurrentDictionary<IPAddress, UdpClient> _multicastSenders = new ConcurrentDictionary<IPAddress,UdpClient>();
        /// <summary>
        /// Every unicast address of the chosen interfaces, kept even when its send socket failed to
        /// set up.
        /// </summary>
        private static readonly List<IPAddress> _localAddress = new List<IPAddress>();
        private static string? _localDNSName;
        /// <summary>
        /// Exists only while at least one instance is registered.
        /// </summary>
        private static Timer? _refreshTimer = null;
        private static readonly List<MDNSAddress> _addresses = new List<MDNSAddress>();
        private static readonly List<ResourceRecord> _RecordsCache = new List<ResourceRecord>();

        public delegate void AdditionalRecordReceivedEventHandler(ResourceRecord record);
        /// <summary>
        /// Raised for additional records whose canonical name matches one of this host's authority
        /// records.
        /// </summary>
        public static event AdditionalRecordReceivedEventHandler? AdditionalRecordReceived;

        /// <summary>
        /// Builds the sockets once, rebuilds them whenever local addresses change, and starts
        /// announcing authority record changes.
        /// </summary>
        static MDNSAddress()
        {
            UpdateNetworkInterfaces();
            NetworkChange.NetworkAddressChanged += UpdateNetworkInterfaces;
            AuthorityRecords.CollectionChanged += AuthorityRecords_CollectionChanged;
        }

        #region MDNS Communication
        #region Update network interfaces
        /// <summary>
        /// Tears down every socket and rebuilds from the current interfaces. Disposing a receiver
        /// faults its pending receive, which ends that listen chain.
        /// </summary>
        private static void UpdateNetworkInterfaces(object? sender = null, EventArgs? e = null)
        {
            _multicastReceiver4?.Dispose();
            _multicastReceiver4 = null;
            _multicastReceiver6?.Dispose();
            _multicastReceiver6 = null;
            // Keys is a snapshot, so removing entries while looping over it is allowed.
            foreach (var address in _multicastSenders.Keys)
            {
                if (_multicastSenders.TryRemove(address, out UdpClient? client))
                {
                    if (client is null)
                    {
                        continue;
                    }
                    client.Dispose();
                }
            }
            _multicastSenders.Clear();
            _localAddress.Clear();
            if (Socket.OSSupportsIPv4)
            {
                _multicastReceiver4 = new UdpClient(AddressFamily.InterNetwork);
                // ReuseAddress must be set before Bind so the receiver and the per-address senders
                // can all use port 5353.
                _multicastReceiver4.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _multicastReceiver4.Client.Bind(new IPEndPoint(IPAddress.Any, 5353));
                Listen(_multicastReceiver4);
            }
            if (Socket.OSSupportsIPv6)
            {
                _multicastReceiver6 = new UdpClient(AddressFamily.InterNetworkV6);
                _multicastReceiver6.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _multicastReceiver6.Client.Bind(new IPEndPoint(IPAddress.IPv6Any, 5353));
                Listen(_multicastReceiver6);
            }
            var nics = GetNetworkInterfaces().ToArray();
            foreach (var nic in nics)
            {
                var ipProperties = nic.GetIPProperties();
                // Only address families the OS supports are used.
                foreach (var addr in ipProperties.UnicastAddresses.Select(x => x.Address).Where(x =>(Socket.OSSupportsIPv4 && x.AddressFamily == AddressFamily.InterNetwork) || (Socket.OSSupportsIPv6 && x.AddressFamily == AddressFamily.InterNetworkV6)))
                {
                    _localAddress.Add(addr);
                    var localEndpoint = new IPEndPoint(addr, 5353);
                    var client = new UdpClient(addr.AddressFamily);
                    try
                    {

                        switch (addr.AddressFamily)
                        {
                            case AddressFamily.InterNetwork:
                                // The shared receiver joins the group on this interface, while the
                                // sender joins too and enables loopback so this host hears its own
                                // messages.
                                _multicastReceiver4!.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(MulticastAddressIp4, addr));
                                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                                client.Client.Bind(localEndpoint);
                                client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(MulticastAddressIp4));
                                client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);
                                break;

                            case AddressFamily.InterNetworkV6:
                                // For IPv6 the interface is chosen by the address's scope id.
                                _multicastReceiver6!.Client.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, new IPv6MulticastOption(MulticastAddressIp6, addr.ScopeId));
                                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                                client.Client.Bind(localEndpoint);
                                client.Client.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, new IPv6MulticastOption(MulticastAddressIp6));
                                client.Client.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.MulticastLoopback, true);
                                break;
                            default:
                                throw new NotSupportedException($"Address family {addr.AddressFamily}.");
                        }
                        // The add fails when the same address shows up twice; the extra socket is
                        // then disposed.
                        if (!_multicastSenders.TryAdd(addr, client))
                            client.Dispose();
                    }
                    catch
                    {
                        // Any socket failure drops the sender for this address only; the address
                        // stays in _localAddress.
                        client.Dispose();
                    }
                }
            }
            if (!string.IsNullOrEmpty(LocalDNSName))
                UpdateLocalARecords();
        }
        /// <summary>
        /// Removes records of LocalDNSName whose address is no longer a sender key, then adds one
        /// record per sender key unless an equal one exists; each change fires the announcement
        /// handler.
        /// </summary>
        private static void UpdateLocalARecords()
        {
            // clean old value
            foreach (var record in AuthorityRecords.Where(record => record.CanonicalName.ToLower() == LocalDNSName!.ToLower() && ((record is ARecord && !_multicastSenders.Keys.Contains(((ARecord)record).Address)) || (record is AAAARecord && !_multicastSenders.Keys.Contains(((AAAARecord)record).Address)))).ToArray())
                AuthorityRecords.Remove(record);
            // Add new one
            foreach (var address in _multicastSenders.Keys)
            {
                var recordAddress = AddressRecord.Create(LocalDNSName!, address);
                if (!AuthorityRecords.Contains(recordAddress))
                    AuthorityRecords.Add(recordAddress);
            }
        }
        /// <summary>
        /// Only interfaces that are up count; loopback ones are used only when no other interface
        /// is up.
        /// </summary>
        private static IEnumerable<NetworkInterface> GetNetworkInterfaces()
        {
            var nics = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up).ToArray();
            var candidates = nics.Where(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            if (candidates.Count() != 0)
            {
                return candidates;
            }
            return nics;
        }
        #endregion
        /// <summary>
        /// Keeps one receive pending per socket. On success, the first continuation starts the next
        /// Listen and returns at once, and the second, chained onto it, handles the message. A
        /// faulted or cancelled receive stops the chain.
        /// </summary>
        private static void Listen(UdpClient receiver)
        {
            Task.Run(async () =>
            {
                try
                {
                    var task = receiver.ReceiveAsync();
                    task.ContinueWith(x => Listen(receiver), TaskContinuationOptions.RunContinuationsAsynchronously | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled)
                        .ContinueWith(x => MessageReceived(task.Result), TaskContinuationOptions.RunContinuationsAsynchronously | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled);
                    await task.ConfigureAwait(false);
                }
                catch
                {
                    //Dispose or interrupted
                }
            });
        }
        /// <summary>
        /// Parses the datagram, merges its records into the cache under the lock, then answers any
        /// questions; any exception drops the rest of the message.
        /// </summary>
        private static void MessageReceived(UdpReceiveResult result)
        {
            Message msg = new Message();
            try
            {
                msg.Read(result.Buffer, 0, result.Buffer.Length);
                lock (_RecordsCache)
                {
                    for (int i = 0; i < msg.AdditionalRecords.Count; i++)
                        if (AuthorityRecords.FirstOrDefault(r => r.CanonicalName == msg.AdditionalRecords[i].CanonicalName) != null)
                            AdditionalRecordReceived?.Invoke(msg.AdditionalRecords[i]);
                    foreach (var record in msg.AuthorityRecords.Concat(msg.Answers).Concat(msg.AdditionalRecords))
                    {
                        bool recordIsNew = false;
                        List<ResourceRecord> toDeleteRecords = new List<ResourceRecord>();
                        // Compares against cached records with the same canonical name and type,
                        // using a copy because DeleteRecord edits the cache.
                        foreach (var oldRecord in _RecordsCache.ToList().Where(s => s.CanonicalName == record.CanonicalName && s.Type == record.Type))
                        {
                            // a pointer to another instance of the same name is not this record
                            if ((record is PTRRecord recordPTR && oldRecord is PTRRecord oldPTRRecord && recordPTR.DomainName != oldPTRRecord.DomainName))
                                continue;
                            //delete old record if duration is over
                            if (record.CreationTime + record.TTL <= DateTime.Now)
                            {
                                toDeleteRecords.Add(oldRecord);
                                continue;
                            }
                            // Set when a live cached match exists; that suppresses adding the
                            // incoming record as a new entry.
                            recordIsNew = true;

                            bool UpdateRecordNeeded = false;

                            // The cached entry takes the new time and TTL, so its expiry counts
                            // from this message.
                            if (oldRecord.CreationTime != record.CreationTime)
                                oldRecord.CreationTime = record.CreationTime;
                            if (oldRecord.TTL != record.TTL)
                                oldRecord.TTL = record.TTL;

                            TargetRecord? targetRecord;
                            if (record is TargetRecord rtarget && (targetRecord = oldRecord as TargetRecord) != null && targetRecord.Target != rtarget.Target)
                            {
                                UpdateRecordNeeded = true;
                                targetRecord!.Target = rtarget.Target;
                            }
                            if (record is SRVRecord rsrv && oldRecord is SRVRecord osrv && (osrv.Port != rsrv.Port))
                            {
                                UpdateRecordNeeded = true;
                                osrv.Port = rsrv.Port;
                            }
                            else if (record is AddressRecord raddress && oldRecord is AddressRecord oaddress && raddress.Type == oaddress.Type && oaddress.Address.ToString() != raddress.Address.ToString())
                            {
                                UpdateRecordNeeded = true;
                                oaddress.Address = raddress.Address;
                            }
                            if ((record is TXTRecord rtxt) && (oldRecord is TXTRecord otxt) && !otxt.Strings.SequenceEqual(rtxt.Strings))
                                otxt.Strings = rtxt.Strings;
                            // Only target, port or address changes notify instances; TXT changes
                            // are copied without notifying.
                            if(UpdateRecordNeeded)
                                UpdateRecord(oldRecord);
                        }
                        foreach (var toDelete in toDeleteRecords)
                            DeleteRecord(toDelete);
                        // Add new one
                        if (!recordIsNew && record.CreationTime + record.TTL > DateTime.Now)
                            AddRecord(record);
                    }
                }
                // someone is watching AuthorityRecords
                if (msg.Opcode == MessageOperation.Query)
                {
                    foreach (var question in msg.Questions)
                        SendUpdate(AddRecordAndRelative(question.Name, question.Type, true));
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Adds to the cache, then notifies instances exactly as for a changed record.
        /// </summary>
        private static void AddRecord(ResourceRecord record)
        {
            _RecordsCache.Add(record);
            UpdateRecord(record);
        }
        /// <summary>
        /// For each registered instance: a PTR naming its domain triggers a query for that instance
        /// name with the instance's type; a matching record under the domain adds its name and
        /// record to the lists, and a new name may re-parse the value through the list handler;
        /// otherwise, a record used by the resolution re-parses the value.
        /// </summary>
        private static void UpdateRecord(ResourceRecord record)
        {
            foreach (var address in _addresses.ToArray())
            {
                if (record is PTRRecord recordPTR && recordPTR.Name == address.DomainName)
                    SendQuery(recordPTR.DomainName, DnsClass.IN, address.Type);
                if (record.Name.IsSubdomainOf(address.DomainName!) && (record.Type == address.Type || address.Type == DnsType.ANY))
                {
                    // Keep a cache
                    var recordName = record.Name.ToString().Substring(0, record.Name.ToString().Length - (address.DomainName!.ToString().Length + 1));
                    if (!address.AvailableValue.Contains(recordName))
                        address.AvailableValue.Add(recordName);
                    if (!address.AvailableRecords.Contains(record))
                        address.AvailableRecords.Add(record);
                }
                else if (address._usedRecords.Contains(record) || address._usedRecords.OfType<TargetRecord>().Any(r => r.Target == record.Name))
                    address.ParseValue();
            }
        }
        /// <summary>
        /// Removes from the cache, drops the name and record from each matching instance, and
        /// re-parses instances whose resolution used the record. Removing the name also fires the
        /// list handler, which removes cache records with that full name.
        /// </summary>
        private static void DeleteRecord(ResourceRecord record)
        {
            _RecordsCache.Remove(record);
            foreach (var address in _addresses.ToArray())
            {
                if (record.Name.IsSubdomainOf(address.DomainName!) && (record.Type == address.Type || address.Type == DnsType.ANY))
                {
                    // remove from local cache
                    var recordName = record.Name.ToString().Substring(0, record.Name.ToString().Length - (address.DomainName!.ToString().Length + 1));
                    if (address.AvailableValue.Contains(recordName))
                    {
                        var oldValue = address.Value;
                        address.AvailableValue.Remove(recordName);
                        // trick to force refresh value
                        address.Value = oldValue;
                    }
                    if (address.AvailableRecords.Contains(record))
                        address.AvailableRecords.Remove(record);
                }
                if (address._usedRecords.Contains(record))
                    address.ParseValue();
            }
        }
        /// <summary>
        /// The timer is created with the first registration and fires every 5000 ms; a query for
        /// the domain goes out immediately.
        /// </summary>
        private static void Register(MDNSAddress address)
        {
            _addresses.Add(address);
            if (_refreshTimer == null)
            {
                _refreshTimer = new Timer(5000) {Enabled = true};
                _refreshTimer.Elapsed += RefreshTimer_Elapsed;
            }
            SendQuery(address.DomainName!);
        }
        private static void UnRegister(MDNSAddress address)
        {
            _addresses.Remove(address);
            if (_addresses.Count == 0)
            {
                _refreshTimer?.Dispose();
                _refreshTimer = null;
            }
        }
        /// <summary>
        /// Sends one query per distinct domain, then deletes expired records; runs on a timer
        /// thread, so cache access takes the lock.
        /// </summary>
        private static void RefreshTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            List<DomainName> domains = new List<DomainName>();
            foreach (var address in _addresses.ToArray())
            {
                if(!domains.Contains(address.DomainName))
                {
                    domains.Add(address.DomainName);
                    SendQuery(address.DomainName!);
                }
            }
            // check outdated records
            lock (_RecordsCache)
            foreach (var record in _RecordsCache.ToList())
                if (record.CreationTime + record.TTL < DateTime.Now)
                    DeleteRecord(record);
        }

        /// <summary>
        /// Builds a single-question query; by default class IN and type ANY.
        /// </summary>
        private static void SendQuery(DomainName name, DnsClass dnsClass = DnsClass.IN, DnsType type = DnsType.ANY)
        {
            Message message = new Message
            {
                Opcode = MessageOperation.Query,
                QR = false,
            };
            message.Questions.Add(new Question
            {
                Name = name,
                Class = dnsClass,
                Type = type
            });
            SendMessage(message);
        }
        /// <summary>
        /// Nothing is sent for an empty set; records go in the authority section of an Update with
        /// the response flag set.
        /// </summary>
        private static void SendUpdate(IEnumerable<ResourceRecord> records)
        {
            if (records.Count() > 0)
            {
                Message message = new Message
                {
                    Opcode = MessageOperation.Update,
                    QR = true,
                };
                foreach (var record in records)
                    message.AuthorityRecords.Add(record);
                SendMessage(message);
            }
        }
        /// <summary>
        /// Serializes once and sends through every per-address socket to the group of its family;
        /// send errors are ignored per socket.
        /// </summary>
        public static void SendMessage(Message msg)
        {
            byte[] buffer = msg.ToByteArray();
            foreach (var m in _multicastSenders)
            {
                try
                {
                    var mdnsEndpoint = (m.Key.AddressFamily == AddressFamily.InterNetwork) ? MdnsEndpointIp4 : MdnsEndpointIp6;
                    m.Value.Send(buffer, buffer.Length, mdnsEndpoint);
                }
                catch
                {
                    // Dispose
                }
            }
        }


        /// <summary>
        /// New authority records are announced together with their subdomain records and target
        /// chains. Removed ones are resent with TTL zero, which the merge in MessageReceived treats
        /// as expired; the removed record object itself is changed.
        /// </summary>
        private static void AuthorityRecords_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems?.Count > 0)
            {
                foreach (ResourceRecord record in e.NewItems)
                    SendUpdate(AddRecordAndRelative(record.Name, DnsType.ANY, true));
            }
            if (e.OldItems?.Count > 0)
            {
                List<ResourceRecord> messageRecords = new List<ResourceRecord>();
                foreach (ResourceRecord record in e.OldItems)
                {
                    record.TTL = TimeSpan.FromMilliseconds(0);
                    messageRecords.Add(record);
                }
                SendUpdate(messageRecords);
            }
        }
        /// <summary>
        /// Lazily yields records named exactly name, whatever their type, plus subdomain records of
        /// the asked type when includeSubDomain is true. After each target record it yields the
        /// records for its target, e.g. an SRV for "printer._ipp._tcp.local" is followed by the A
        /// records of "host.local". Nested calls search exact names only.
        /// </summary>
        private static IEnumerable<ResourceRecord> AddRecordAndRelative(DomainName name, DnsType type, bool includeSubDomain = false)
        {
            foreach (var record in AuthorityRecords.Where(record => ((record.Type == type || type == DnsType.ANY) && includeSubDomain && record.Name.IsSubdomainOf(name)) || record.Name == name))
            {
                yield return record;
                // A record targeting its own name is not followed when type is ANY, because the
                // nested search would return that same record again.
                if(record is TargetRecord targetRecord && ! (type == DnsType.ANY && record.Name == targetRecord.Target))
                {
                    foreach (var childRecord in AddRecordAndRelative(targetRecord.Target, DnsType.ANY))
                        yield return childRecord;
                }

            }
        }
        #endregion // MDNS Communication
        #endregion // MDNS communication
    }
}
