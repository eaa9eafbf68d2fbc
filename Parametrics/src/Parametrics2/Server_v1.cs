/*
 * Client-side model of one remote server that keeps local fields in step with values received as
 * text and sends SET requests when editable properties change. An incoming update names a property
 * and carries its text to UpdateValue. UpdateValue finds the "_"-prefixed backing field by
 * reflection, parses the text by the field's type, and queues the write and notification on the
 * application dispatcher. Editable setters do the reverse: they store the value, notify, and send
 * it with the server's Id. The static constructor creates the shared Communications over
 * Server.Servers and captures the dispatcher, and RaisePropertyChanged folds five health statuses
 * into Status.
 */
using Network;
using Parametrics.EDID;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Parametrics2
{
    public class Server_v1 : Server
    {
        /// <summary>
        /// Captured once. UpdateValue posts field writes and collection changes through it, so
        /// bound views change on the UI thread.
        /// </summary>
        protected static readonly Dispatcher dispatcher;

        static Server_v1()
        {
            // Runs once per application before the first Server_v1 is used. Communications gets
            // the same collection that the server list window shows.
            Server.Comms = new Communications(Server.Servers); // Create && Listen network
            dispatcher = Application.Current.Dispatcher; // Used in "UpdateValue"
        }

        public Server_v1()
        {
            // Every Server_v1 instance offers these three pairs, an upper-case key and a readable
            // label, in AvailableModes.
            AvailableModes.Add(new Tuple<string, string>("PRODUCER", "Producer"));
            AvailableModes.Add(new Tuple<string, string>("PLAYER", "Watchout Player v6"));
            AvailableModes.Add(new Tuple<string, string>("PLAYER_V7", "Watchout Player v7"));
        }

        #region Infos
        /// <summary>
        /// Backing fields are named "_" plus their property name, and UpdateValue depends on this.
        /// If a field or its property is renamed without the other, incoming updates for it are
        /// silently dropped.
        /// </summary>
        private string _Name = "";
        private string _Model = "";
        private string _Fbwf = "";
        private string _Version = "";
        private string _ParametricsVersion = "";
        private string _Date = "";
        private string _IsWOInstalled = "";
        private string _CurrentGenLockFreq = "";
        /// <summary>
        /// The only ObservableCollection&lt;bool&gt; field; the bool branch of UpdateValue writes
        /// to it by name.
        /// </summary>
        private ObservableCollection<bool> _CurrentGenLock = new ObservableCollection<bool>();

        private int _CpuUsage = 0;
        private int _DiskUsage = 0;
        private int _MaxBandwidth = 0;
        private ServerDetailWindow _Window;
        private bool _StartVNC = false;

        private string _Mode;
        private bool _KeepWinIpConfig;
        private string _XmlIp;
        private string _XmlMask;
        private string _XmlGateway;
        private string _XmlDns1;
        private string _XmlDns2;
        private bool _KeepWinDisplayConfig;
        private int _Outputs;
        private int _NumberOfConnectors = 0;
        private ServerStatus _DiskStatus;
        private string _MemoryUsage;
        private ServerStatus _PSUStatus;
        private ServerStatus _FanStatus;
        private ServerStatus _TempStatus;
        private ServerStatus _MemoryStatus;
        private ServerStatus _Status;
        private EDID _XmlEdid = null;
        private EDID _XmlEdid2 = null;
        private EDID _XmlEdid3 = null;
        private EDID _XmlEdid4 = null;
        private EDID _XmlEdid5 = null;
        private EDID _XmlEdid6 = null;
        private EDID _XmlEdid7 = null;
        private EDID _XmlEdid8 = null;
        private ObservableCollection<EDID> _EmulatedEdids = new ObservableCollection<EDID>();
        private ObservableCollection<EDID> _ConnectedEdids = new ObservableCollection<EDID>();
        private ObservableCollection<DisplayResolution> _DisplayInfo = new ObservableCollection<DisplayResolution>();
        private ObservableCollection<HDBaseTLinkStatus> _HDBaseTStatus = new ObservableCollection<HDBaseTLinkStatus>();
        private string _CurrentIp;
        private string _CurrentMask;
        private string _CurrentGateway;
        private string _CurrentDns1;
        private string _CurrentDns2;
        /// <summary>
        /// Named sw, so there is no "_lastSeenTime" field and UpdateValue can never reach it.
        /// </summary>
        private Stopwatch sw = new Stopwatch();

        public void UpdateValue(string property, string value)
        {
            object parsedValue;
            // A private instance field "_"+property and a public instance property must both
            // exist, or the update is ignored without error. For example, "CpuUsage" maps to
            // _CpuUsage.
            FieldInfo field = GetType().GetField("_" + property, BindingFlags.NonPublic | BindingFlags.Instance);
            if (field == null || GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance) == null)
                return;
            var fieldType = field.FieldType;

            // Collections are cleared and refilled in place, because their properties are get-only
            // and bindings keep the original instance.
            if (fieldType == typeof(ObservableCollection<HDBaseTLinkStatus>))
            {
                // HDBaseT status is refilled on every update, without the equality check the other
                // collections use.
                parsedValue = HDBaseTLinkStatus.ParseMultiple(value);
                var HDBaseTStatusCollection = field.GetValue(this) as ObservableCollection<HDBaseTLinkStatus>;
                dispatcher.BeginInvoke(new Action(() =>
                {
                    HDBaseTStatusCollection.Clear();
                    (parsedValue as List<HDBaseTLinkStatus>).ForEach(HDBaseTStatusCollection.Add);
                }));
                // Raised at once on the calling thread, while the refill above is only queued.
                RaisePropertyChanged("HasHDBaseT");
            }
            else if (fieldType == typeof(ObservableCollection<EDID>))
            {
                parsedValue = EDID.ParseMultiple(value);
                var EdidCollection = field.GetValue(this) as ObservableCollection<EDID>;
                // SequenceEqual compares element by element with EDID's Equals, so an unchanged
                // list queues no work and fires no collection events.
                if (!EdidCollection.SequenceEqual(parsedValue as List<EDID>))
                {
                    dispatcher.BeginInvoke(new Action(() =>
                    {

                        EdidCollection.Clear();
                        (parsedValue as List<EDID>).ForEach(EdidCollection.Add);
                    }));
                }
            }
            else
            {
                // A single EDID is parsed here and then falls through to the common
                // compare-and-set below.
                if (fieldType == typeof(EDID))
                    parsedValue = EDID.Parse(value);
                else if (fieldType == typeof(ObservableCollection<DisplayResolution>))
                {
                    parsedValue = DisplayResolution.ParseMultiple(value);
                    var ResolutionCollection = field.GetValue(this) as ObservableCollection<DisplayResolution>;
                    if (!ResolutionCollection.SequenceEqual(parsedValue as List<DisplayResolution>))
                    {
                        dispatcher.BeginInvoke(new Action(() =>
                        {
                            ResolutionCollection.Clear();
                            (parsedValue as List<DisplayResolution>).ForEach(ResolutionCollection.Add);
                        }));
                    }
                    // Returns early so the common field write below does not replace the
                    // collection instance that was just updated.
                    return;
                }
                else if (fieldType == typeof(ObservableCollection<bool>))
                {
                    // Values are booleans separated by 'Z': "TrueZFalseZtrue" gives [true, false,
                    // true]. Empty pieces are dropped, and any other word makes bool.Parse throw
                    // FormatException out of UpdateValue.
                    string[] valueArray = value.Split(new char[] { 'Z' }, StringSplitOptions.RemoveEmptyEntries);
                    bool[] parsedArray = new bool[valueArray.Count()];
                    for (int i = 0; i < valueArray.Length; ++i)
                    {
                        parsedArray[i] = bool.Parse(valueArray[i]);
                    }
                    if (!_CurrentGenLock.SequenceEqual(parsedArray))
                    {
                        dispatcher.BeginInvoke(new Action(() =>
                        {
                            _CurrentGenLock.Clear();
                            foreach (var b in parsedArray)
                            {
                                _CurrentGenLock.Add(b);
                            }
                        }));
                    }
                    return;
                }
                else if (fieldType.IsEnum)
                    parsedValue = Enum.Parse(fieldType, value);
                else
                    parsedValue = Convert.ChangeType(value, fieldType);
                // With a null current value the comparison yields null, which is not true, so the
                // field is written. Equal values skip both the write and the notification.
                if (field.GetValue(this)?.Equals(parsedValue) != true)
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Writes the field, not the property, so an incoming value is not sent
                        // back to the server as a SET request.
                        field.SetValue(this, parsedValue);
                        RaisePropertyChanged(property);
                        // XmlManageDisplay is computed from KeepWinDisplayConfig, so its bindings
                        // need their own notification.
                        if (property == nameof(KeepWinDisplayConfig))
                            RaisePropertyChanged(nameof(XmlManageDisplay));
                    }));
            }
        }

        /// <summary>
        /// Editable properties share one pattern: skip equal values, store, notify, and send a SET
        /// request to CLIENT_SEND_PORT with Id, a key and the value as text. Name sends before it
        /// notifies.
        /// </summary>
        public override string Name
        {
            get => _Name;
            set
            {
                if (value == _Name)
                    return;
                _Name = value;
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(Name), _Name), NetworkProtocol.CLIENT_SEND_PORT);
                RaisePropertyChanged(nameof(Name));
            }
        }
        /// <summary>
        /// Get-only properties like this one change only through UpdateValue.
        /// </summary>
        public string Model
        {
            get => _Model;
        }
        public string Fbwf
        {
            get => _Fbwf;
            set
            {
                if (string.Equals(_Fbwf, value))
                    return;
                _Fbwf = value;
                RaisePropertyChanged(nameof(Fbwf));
                // The key sent is "FBWF", not the property name.
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, "FBWF", _Fbwf), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public string Version
        {
            get => _Version;
        }
        public string ParametricsVersion
        {
            get => _ParametricsVersion;
        }
        public string Date
        {
            get => _Date;
        }
        public string IsWOInstalled
        {
            get => _IsWOInstalled;
        }
        public string CurrentGenLockFreq
        {
            get => _CurrentGenLockFreq;
        }
        public ObservableCollection<bool> CurrentGenLock
        {
            get => _CurrentGenLock;
        }

        public int CpuUsage
        {
            get => _CpuUsage;
        }
        public int DiskUsage
        {
            get => _DiskUsage;
        }
        public int MaxBandwidth
        {
            get => _MaxBandwidth;
        }
        /// <summary>
        /// Kept locally: setting it notifies bindings but sends nothing. StartVNC, Status and
        /// CurrentIp behave the same way.
        /// </summary>
        public ServerDetailWindow Window
        {
            get => _Window;
            set
            {
                if (object.Equals(_Window, value))
                    return;
                _Window = value;
                RaisePropertyChanged(nameof(Window));
            }
        }
        public override string Mode
        {
            get => _Mode;
            set
            {
                if (string.Equals(_Mode, value))
                    return;
                _Mode = value;
                RaisePropertyChanged(nameof(Mode));
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(Mode), _Mode.ToString()), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public bool StartVNC
        {
            get => _StartVNC;
            set
            {
                if (_StartVNC == value)
                    return;
                _StartVNC = value;
                RaisePropertyChanged(nameof(StartVNC));
            }
        }
        public bool KeepWinIpConfig
        {
            get => _KeepWinIpConfig;
            set
            {
                if (_KeepWinIpConfig == value)
                    return;
                _KeepWinIpConfig = value;
                RaisePropertyChanged(nameof(KeepWinIpConfig));
                // Booleans are sent upper-cased, as "TRUE" or "FALSE".
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(KeepWinIpConfig), _KeepWinIpConfig.ToString().ToUpper()), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public string XmlIp
        {
            get => _XmlIp;
            set
            {
                if (string.Equals(_XmlIp, value))
                    return;
                _XmlIp = value;
                RaisePropertyChanged(nameof(XmlIp));
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(XmlIp), _XmlIp), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public string XmlMask
        {
            get => _XmlMask;
            set
            {
                if (string.Equals(_XmlMask, value))
                    return;
                _XmlMask = value;
                RaisePropertyChanged(nameof(XmlMask));
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(XmlMask), _XmlMask), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public string XmlGateway
        {
            get => _XmlGateway;
            set
            {
                if (string.Equals(_XmlGateway, value))
                    return;
                _XmlGateway = value;
                RaisePropertyChanged(nameof(XmlGateway));
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(XmlGateway), _XmlGateway), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public string XmlDns1
        {
            get => _XmlDns1;
            set
            {
                if (string.Equals(_XmlDns1, value))
                    return;
                _XmlDns1 = value;
                RaisePropertyChanged(nameof(XmlDns1));
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(XmlDns1), _XmlDns1), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public string XmlDns2
        {
            get => _XmlDns2;
            set
            {
                if (string.Equals(_XmlDns2, value))
                    return;
                _XmlDns2 = value;
                RaisePropertyChanged(nameof(XmlDns2));
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(XmlDns2), _XmlDns2), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public bool KeepWinDisplayConfig
        {
            get => _KeepWinDisplayConfig;
            set
            {
                if (_KeepWinDisplayConfig == value)
                    return;
                _KeepWinDisplayConfig = value;
                RaisePropertyChanged(nameof(KeepWinDisplayConfig));
                RaisePropertyChanged(nameof(XmlManageDisplay));
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(KeepWinDisplayConfig), _KeepWinDisplayConfig.ToString().ToUpper()), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        /// <summary>
        /// Inverse of KeepWinDisplayConfig with no field of its own, so UpdateValue ignores this
        /// name. Setting it goes through the KeepWinDisplayConfig setter, which notifies both
        /// properties and sends the SET request.
        /// </summary>
        public bool XmlManageDisplay
        {
            get => !KeepWinDisplayConfig;
            set => KeepWinDisplayConfig = !value;
        }
        public int Outputs
        {
            get => _Outputs;
            set
            {
                if (_Outputs == value)
                    return;
                _Outputs = value;
                RaisePropertyChanged(nameof(Outputs));
                // Sent as decimal text, so 4 becomes "4".
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(Outputs), _Outputs.ToString()), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }

        public int NumberOfConnectors
        {
            get => _NumberOfConnectors;
        }

        public ServerStatus DiskStatus
        {
            get => _DiskStatus;
        }
        public string MemoryUsage
        {
            get => _MemoryUsage;
        }

        public ServerStatus PSUStatus
        {
            get => _PSUStatus;
        }

        public ServerStatus FanStatus
        {
            get => _FanStatus;
        }
        public ServerStatus TempStatus
        {
            get => _TempStatus;
        }
        public ServerStatus MemoryStatus
        {
            get => _MemoryStatus;
        }

        public ServerStatus Status
        {
            get => _Status;
            set
            {
                // Normally set from RaisePropertyChanged. Raising "Status" there does not recurse,
                // because Status is not one of the five health names.
                if (_Status == value)
                    return;
                _Status = value;
                RaisePropertyChanged(nameof(Status));
            }
        }

        public EDID XmlEdid
        {
            get => _XmlEdid;
            set
            {
                if (_XmlEdid == value)
                    return;
                _XmlEdid = value;
                RaisePropertyChanged(nameof(XmlEdid));
                // Clearing the EDID sends a null value instead of text.
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(XmlEdid), _XmlEdid?.ToString()), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public EDID XmlEdid2
        {
            get => _XmlEdid2;
            set
            {
                if (_XmlEdid2 == value)
                    return;
                _XmlEdid2 = value;
                RaisePropertyChanged(nameof(XmlEdid2));
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(XmlEdid2), _XmlEdid2?.ToString()), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public EDID XmlEdid3
        {
            get => _XmlEdid3;
            set
            {
                if (_XmlEdid3 == value)
                    return;
                _XmlEdid3 = value;
                RaisePropertyChanged(nameof(XmlEdid3));
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(XmlEdid3), _XmlEdid3?.ToString()), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public EDID XmlEdid4
        {
            get => _XmlEdid4;
            set
            {
                if (_XmlEdid4 == value)
                    return;
                _XmlEdid4 = value;
                RaisePropertyChanged(nameof(XmlEdid4));
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(XmlEdid4), _XmlEdid4?.ToString()), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public EDID XmlEdid5
        {
            get => _XmlEdid5;
            set
            {
                if (_XmlEdid5 == value)
                    return;
                _XmlEdid5 = value;
                RaisePropertyChanged(nameof(XmlEdid5));
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(XmlEdid5), _XmlEdid5?.ToString()), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public EDID XmlEdid6
        {
            get => _XmlEdid6;
            set
            {
                if (_XmlEdid6 == value)
                    return;
                _XmlEdid6 = value;
                RaisePropertyChanged(nameof(XmlEdid6));
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(XmlEdid6), _XmlEdid6?.ToString()), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public EDID XmlEdid7
        {
            get => _XmlEdid7;
            set
            {
                if (_XmlEdid7 == value)
                    return;
                _XmlEdid7 = value;
                RaisePropertyChanged(nameof(XmlEdid7));
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(XmlEdid7), _XmlEdid7?.ToString()), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public EDID XmlEdid8
        {
            get => _XmlEdid8;
            set
            {
                if (_XmlEdid8 == value)
                    return;
                _XmlEdid8 = value;
                RaisePropertyChanged(nameof(XmlEdid8));
                NetworkProtocol.Send(new Request(Request.CommandType.SET, Id, nameof(XmlEdid8), _XmlEdid8?.ToString()), NetworkProtocol.CLIENT_SEND_PORT);
            }
        }
        public ObservableCollection<EDID> EmulatedEdids
        {
            get => _EmulatedEdids;
        }
        public ObservableCollection<EDID> ConnectedEdids
        {
            get => _ConnectedEdids;
        }
        public ObservableCollection<DisplayResolution> DisplayInfo
        {
            get => _DisplayInfo;
        }
        public ObservableCollection<HDBaseTLinkStatus> HDBaseTStatus
        {
            get => _HDBaseTStatus;
        }

        public override string CurrentIp
        {
            get => _CurrentIp;
            set
            {
                if (string.Equals(_CurrentIp, value))
                    return;
                _CurrentIp = value;
                RaisePropertyChanged(nameof(CurrentIp));
            }
        }
        public string CurrentMask
        {
            get => _CurrentMask;
        }
        public string CurrentGateway
        {
            get => _CurrentGateway;
        }
        public string CurrentDns1
        {
            get => _CurrentDns1;
        }
        public string CurrentDns2
        {
            get => _CurrentDns2;
        }

        /// <summary>
        /// Exposes the Stopwatch field sw. Only assigning a different instance raises the
        /// lastSeenTime notification.
        /// </summary>
        public Stopwatch lastSeenTime
        {
            get => sw;
            set
            {
                if (object.Equals(sw, value))
                    return;
                sw = value;
                RaisePropertyChanged(nameof(lastSeenTime));
            }
        }

        private string _SerialNumber = "";
        public override string SerialNumber
        {
            get => _SerialNumber;
            // Only this class and its subclasses can set it through the property, but UpdateValue
            // can still write _SerialNumber by reflection.
            protected set
            {
                if (System.String.Equals(_SerialNumber, value))
                    return;
                _SerialNumber = value;
                RaisePropertyChanged(nameof(SerialNumber));
            }
        }
        #endregion

        /// <summary>
        /// Forwards to the base notification. For a change to any of the five health statuses, it
        /// ORs them as flags and sets Status to CRITICAL if every CRITICAL bit is present, else
        /// WARNING if every WARNING bit is present, else OK. A single CRITICAL among them yields
        /// CRITICAL whatever the others hold.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
            if (propertyName == nameof(TempStatus) ||
                propertyName == nameof(PSUStatus) ||
                propertyName == nameof(MemoryStatus) ||
                propertyName == nameof(DiskStatus) ||
                propertyName == nameof(FanStatus))
            {
                ServerStatus status =
                    TempStatus |
                    PSUStatus |
                    MemoryStatus |
                    FanStatus |
                    DiskStatus;

                // CRITICAL is tested first, so it wins over WARNING when both appear in the
                // combined flags.
                if ((status & ServerStatus.CRITICAL) == ServerStatus.CRITICAL)
                {
                    Status = ServerStatus.CRITICAL;
                }
                else if ((status & ServerStatus.WARNING) == ServerStatus.WARNING)
                {
                    Status = ServerStatus.WARNING;
                }
                else
                    Status = ServerStatus.OK;
            }
        }
    }
}
