/*
 * Shows a selectable, filterable list that merges EDIDs from the shared database and, when a
 * server is given, its emulated and connected EDID collections. Each source's CollectionChanged
 * events feed one CollectionChanged method, which keeps one LocalEDID wrapper per EDID and flags
 * which sources currently hold it. A wrapper is dropped once no source holds it. The list is shown
 * through a collection view with a text filter and a sort that puts connected, then emulated
 * entries first. The handlers are subscribed in the constructor and removed on Closing, so each
 * window must be closed for its handlers to go.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using Network;
using Parametrics.EDID;

namespace Parametrics2
{
    public partial class EdidListWindow : Window
    {
        /// <summary>
        /// Set only by SelectEDID_Click, just before the window closes with a true DialogResult.
        /// </summary>
        public EDID SelectedEDID { get; private set; }

        /// <summary>
        /// Search terms split from the filter box. Starts empty, so CustomFilter keeps every entry
        /// until the user types.
        /// </summary>
        private string[] _filters = new string[0];

        /// <summary>
        /// Default view over _EDIDList. Filtering and sorting run here, not on the list itself.
        /// </summary>
        private readonly ICollectionView _resultDataView;
        private readonly Server_v1 _server;
        /// <summary>
        /// One-shot timer: its Tick handler stops it, so ReadConnectedButton comes back on 5
        /// seconds after ConnectedEdids_Click.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer connectedEdidsTimer;

        private readonly ObservableCollection<LocalEDID> _EDIDList;

        /// <summary>
        /// The handlers are kept in fields so OnClose can unsubscribe the very same delegate
        /// instances it subscribed.
        /// </summary>
        private readonly NotifyCollectionChangedEventHandler emulatedEdidsEventHandler = null;
        private readonly NotifyCollectionChangedEventHandler connectedEdidsEventHandler = null;
        private readonly NotifyCollectionChangedEventHandler databaseEdidsEventHandler = null;

        public EdidListWindow(Server_v1 server = null, EDID selectEDID = null)
        {
            InitializeComponent();

            this._server = server;
            DataContext = new ServerListViewModel(this);

            _EDIDList = new ObservableCollection<LocalEDID>();
            EDIDListView.ItemsSource = _EDIDList;

            // Initialize the timer for asynchronous HV requests
            connectedEdidsTimer = new System.Windows.Threading.DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(5)
            };
            connectedEdidsTimer.Tick += new EventHandler((sender, args) =>
            {
                ReadConnectedButton.IsEnabled = true;
                connectedEdidsTimer.Stop();
            });

            // Taken after ItemsSource is set so the view is the one the ListView shows.
            _resultDataView = CollectionViewSource.GetDefaultView(EDIDListView.ItemsSource);

            // Each handler passes exactly one true flag, naming the source whose collection
            // changed.
            emulatedEdidsEventHandler = (sender, e) => { CollectionChanged(e, false, true, false); };
            connectedEdidsEventHandler = (sender, e) => { CollectionChanged(e, false, false, true); };
            databaseEdidsEventHandler = (sender, e) => { CollectionChanged(e, true, false, false); };


            // Seeds the list by treating the whole current database as one Add, before subscribing
            // for later changes.
            CollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, EDID.Database, 0), true, false, false);
            EDID.Database.CollectionChanged += databaseEdidsEventHandler;

            // If it's the server version add the emulated and connected sections
            if (server != null)
            {
                // Emulated and connected sections exist only when a server is supplied; seeding
                // works as for the database.
                CollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, server.EmulatedEdids, 0), false, true, false);
                server.EmulatedEdids.CollectionChanged += emulatedEdidsEventHandler;
                CollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, server.ConnectedEdids, 0), false, false, true);
                server.ConnectedEdids.CollectionChanged += connectedEdidsEventHandler;
            }

            // The match uses the == operator on EDID. When nothing matches, nothing is selected
            // and no focus handler is attached.
            if (selectEDID != null)
            {
                foreach (LocalEDID ledid in _EDIDList)
                {
                    if (ledid.EDID == selectEDID)
                    {
                        EDIDListView.SelectedItem = ledid;
                        // Items have no containers yet, so focusing must wait until the generator
                        // reports them as built.
                        EDIDListView.ItemContainerGenerator.StatusChanged += ItemContainerGeneratorOnStatusChanged;
                        break;
                    }
                }
            }

            // Sort the results
            _resultDataView.Filter = CustomFilter;
            // Descending on a bool puts true first: connected entries lead, then emulated ones,
            // then the rest.
            _resultDataView.SortDescriptions.Add(new SortDescription("IsConnected", ListSortDirection.Descending));
            _resultDataView.SortDescriptions.Add(new SortDescription("IsEmulated", ListSortDirection.Descending));

            Closing += (sender, args) => OnClose(sender, args);
        }

        /// <summary>
        /// Moves keyboard focus to the selected row once its ListViewItem exists. An item filtered
        /// out or not yet built yields no ListViewItem and is skipped.
        /// </summary>
        private void ItemContainerGeneratorOnStatusChanged(object sender, EventArgs eventArgs)
        {
            if (EDIDListView.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                var pos = EDIDListView.SelectedIndex;
                if (pos >= 0)
                {
                    if (EDIDListView.ItemContainerGenerator.ContainerFromIndex(pos) is ListViewItem listViewItem)
                        listViewItem.Focus();
                }
            }
        }

        /// <summary>
        /// Folds one source's change into _EDIDList. Reset clears that source's flag on every
        /// entry, removed items clear it on matching entries, and new items set it or add a
        /// wrapper. For example, an EDID that is both connected and in the database stays listed
        /// when the connected collection drops it, with only IsConnected turned off.
        /// </summary>
        private void CollectionChanged(NotifyCollectionChangedEventArgs e, bool databaseCollectionChanged, bool emulatedCollectionChanged, bool connectedCollectionChanged)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // i-- after RemoveAt keeps the loop from skipping the element that moved into slot
                // i.
                for (int i = 0; i < _EDIDList.Count; i++)
                {
                    if (databaseCollectionChanged) _EDIDList[i].IsInDatabase = false;
                    if (emulatedCollectionChanged) _EDIDList[i].IsEmulated = false;
                    if (connectedCollectionChanged) _EDIDList[i].IsConnected = false;
                    if (!_EDIDList[i].IsInDatabase && !_EDIDList[i].IsEmulated && !_EDIDList[i].IsConnected)
                    {
                        _EDIDList.RemoveAt(i);
                        i--;
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (EDID item in e.OldItems)
                {
                    for (int i = 0; i < _EDIDList.Count; i++)
                    {
                        if (_EDIDList[i].EDID == item)
                        {
                            if (databaseCollectionChanged) _EDIDList[i].IsInDatabase = false;
                            if (emulatedCollectionChanged) _EDIDList[i].IsEmulated = false;
                            if (connectedCollectionChanged) _EDIDList[i].IsConnected = false;
                            if (!_EDIDList[i].IsInDatabase && !_EDIDList[i].IsEmulated && !_EDIDList[i].IsConnected) _EDIDList.RemoveAt(i);
                        }
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (EDID item in e.NewItems)
                {
                    // Stays false only if no wrapper holds this EDID, in which case a new one is
                    // made with just this source's flag set.
                    bool alreadyStored = false;
                    foreach (LocalEDID ledid in _EDIDList)
                    {
                        if (ledid.EDID == item)
                        {
                            alreadyStored = true;
                            if (databaseCollectionChanged) ledid.IsInDatabase = true;
                            if (emulatedCollectionChanged) ledid.IsEmulated = true;
                            if (connectedCollectionChanged) ledid.IsConnected = true;
                        }
                    }
                    if (!alreadyStored)
                    {
                        LocalEDID l = new LocalEDID { EDID = item, IsInDatabase = databaseCollectionChanged, IsEmulated = emulatedCollectionChanged, IsConnected = connectedCollectionChanged };
                        // Only wrappers made here get the handler, so flag changes can re-run the
                        // filter.
                        l.PropertyChanged += Ledid_PropertyChanged;
                        _EDIDList.Add(l);
                    }
                }
            }
        }

        /// <summary>
        /// Listens to the lowercase names, which LocalEDID raises alongside the capitalized ones,
        /// and re-applies filter and sort when a connected or emulated flag changes.
        /// </summary>
        private void Ledid_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "isConnected" || e.PropertyName == "isEmulated") EDIDListView_Filter_Apply();
        }

        #region User wants to assign item in main window

        /// <summary>
        /// Wraps one EDID with three flags for the sources that hold it. Each setter raises only on
        /// a real change and raises both spellings of its name.
        /// </summary>
        private class LocalEDID : System.ComponentModel.INotifyPropertyChanged
        {
            private bool _isInDatabase = false;
            private bool _isEmulated = false;
            private bool _isConnected = false;

            private EDID _edid;
            public EDID EDID
            {
                get => _edid;
                set { if (_edid != value) { _edid = value; RaisePropertyChanged("EDID"); } }
            }
            public bool IsInDatabase
            {
                get { return _isInDatabase; }
                set { if (_isInDatabase != value) { _isInDatabase = value; RaisePropertyChanged("IsInDatabase"); RaisePropertyChanged("isInDatabase"); } }
            }
            public bool IsEmulated
            {
                get { return _isEmulated; }
                set { if (_isEmulated != value) { _isEmulated = value; RaisePropertyChanged("IsEmulated"); RaisePropertyChanged("isEmulated"); } }
            }
            public bool IsConnected
            {
                get { return _isConnected; }
                set { if (_isConnected != value) { _isConnected = value; RaisePropertyChanged("IsConnected"); RaisePropertyChanged("isConnected"); } }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public void RaisePropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private void SelectEDID_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless exactly one row is selected.
            if (EDIDListView.SelectedItems.Count == 1)
            {
                this.SelectedEDID = ((LocalEDID)EDIDListView.SelectedItem).EDID;
                DialogResult = true;
                Close();
            }
        }

        private void EDIDListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListView lv = (ListView)sender;
            if (lv.SelectedItem != null)
            {
                EdidDetailWindow edidDetail = new EdidDetailWindow(((LocalEDID)lv.SelectedItem).EDID);
                edidDetail.Show();
            }
        }

        #endregion

        #region Add to database and load from file functionality

        private void AddToDatabase_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only entries not yet in the database are added. If one add throws, the ones
                // before it stay added and the rest are skipped.
                foreach (LocalEDID item in EDIDListView.SelectedItems)
                {
                    if (!item.IsInDatabase)
                    {
                        EDID.addToDatabase(item.EDID);
                    }
                }
                // Refresh re-runs filter and sort so the view matches the current flags.
                EDIDListView_Filter_Apply();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }

        private void AddFileEDID_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog()
            {                
                Filter = "EDID Files (*.edid)|*.edid|BIN Files (*.bin)|*.bin|TXT Files (*.txt)|*.txt|ALL Files (*.*)|*.*",
                FilterIndex = 0,
                DefaultExt = "edid",
                Title = "Open EDID File"
            };

            if (openFileDlg.ShowDialog() == true)
            {
                try
                {
                    // The file path is passed as is. Any error from reading or adding shows in a
                    // message box.
                    EDID.addToDatabase(openFileDlg.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        #endregion

        #region Filtering

        /// <summary>
        /// Connected and emulated entries always pass. Otherwise each search term must match at
        /// least one field, so terms combine as AND. An entry whose Name is null passes every term.
        /// With no terms, every entry passes.
        /// </summary>
        private bool CustomFilter(object item)
        {
            LocalEDID l = (LocalEDID)item;

            if (l.IsEmulated || l.IsConnected) return true;

            EDID edid = l.EDID;

            bool keep = true;
            foreach (string filter in _filters)
            {
                // The resolution text is built as Item1 x Item2, then i or p from Item4, then
                // Item3. Values 1920, 1080, false and 60 give "1920x1080p60", so a term "1080P"
                // matches it case-insensitively.
                if (edid.Name == null ||
                    edid.Name.ToUpper().Contains(filter.ToUpper()) == true ||
                    edid.ManufacturerName.ToUpper().Contains(filter.ToUpper()) == true ||
                    edid.MonitorName.ToUpper().Contains(filter.ToUpper()) == true ||
                    (edid.DefaultResolution.Item1.ToString() + "x" + edid.DefaultResolution.Item2.ToString() + (edid.DefaultResolution.Item4 ? "i" : "p") + edid.DefaultResolution.Item3.ToString()).ToUpper().Contains(filter.ToUpper()) == true ||
                    edid.DefaultResolutionName.ToUpper().Contains(filter.ToUpper()) == true)
                { /* nothing to remove */ }
                else
                {
                    keep = false;
                }
            }
            return keep;
        }

        private void EDIDListView_Filter_Modify(object sender, KeyEventArgs e)
        {
            // Terms are rebuilt on every key, split on spaces with empty parts dropped, but the
            // view only refreshes on Return.
            this._filters = ((TextBox)sender).Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (e.Key == Key.Return) EDIDListView_Filter_Apply();
        }

        /// <summary>
        /// Defaults let it serve both as an event handler and as a plain call.
        /// </summary>
        private void EDIDListView_Filter_Apply(object sender = null, RoutedEventArgs e = null)
        {
            _resultDataView.Refresh();
        }

        #endregion

        private void EDIDListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The button is enabled as soon as any selected entry is outside the database, and
            // disabled otherwise, including when nothing is selected.
            foreach (LocalEDID item in EDIDListView.SelectedItems)
            {
                if (!item.IsInDatabase)
                {
                    AddToDatabaseButton.IsEnabled = true;
                    return;
                }
            }
            AddToDatabaseButton.IsEnabled = false;
        }

        private void ConnectedEdids_Click(object sender, RoutedEventArgs e)
        {
            // Asks the server identified by _server.Id for its connected EDIDs. Any reply would
            // come through the server's ConnectedEdids collection. The button then stays off until
            // the timer fires.
            NetworkProtocol.Send(new Request(Request.CommandType.SET, _server.Id, "ConnectedEdids", "None"), NetworkProtocol.CLIENT_SEND_PORT);
            ReadConnectedButton.IsEnabled = false;
            connectedEdidsTimer.Start();
        }

        private void OnClose(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Remove local events as the window is closed
            // otherwise there would be 100 * 10 handlers after 10 openings.
            EDID.Database.CollectionChanged -= databaseEdidsEventHandler;
            // Mirrors the constructor: the server handlers were only subscribed when a server was
            // given.
            if (_server != null)
            {
                _server.EmulatedEdids.CollectionChanged -= emulatedEdidsEventHandler;
                _server.ConnectedEdids.CollectionChanged -= connectedEdidsEventHandler;
            }
        }

        /// <summary>
        /// Any key pressed in the window sends focus to the filter box, so typing goes to the
        /// search.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            this.FilterTextBox.Focus();
        }
    }
}
