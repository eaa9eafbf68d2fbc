/*
 * Shows every known server in a sortable, searchable list and opens a detail window for a server
 * on double click. The constructor binds the list to the shared Server.Servers collection and
 * forces the Server_v1 and Server_v2 static constructors to run; the Server_v1 one starts
 * communications over that same collection. It then attaches CustomFilter to the collection's
 * default view. Search text becomes the terms in _filters, and each change refreshes the view so
 * CustomFilter runs again over every item. Closing the window stops network listening and shuts
 * the application down.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Parametrics2
{
    /// <summary>
    /// Logique d'interaction pour ServerListWindow.xaml
    /// </summary>
    public partial class ServerListWindow : Window
    {
        private ICollectionView _resultDataView;
        private ListSortDirection _sortDirection;
        /// <summary>
        /// Header that currently shows the sort arrow. A click on this same header toggles the
        /// direction, while a click on any other header starts a new ascending sort.
        /// </summary>
        private GridViewColumnHeader _sortColumn;

        string[] _filters = new string[0];

        public ServerListWindow()
        {
            InitializeComponent();

            this.DataContext = new ServerListViewModel(this);

            ServerListView.ItemsSource = Server.Servers;

            //// Run static Server constructors
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Server_v1).TypeHandle);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Server_v2).TypeHandle);

            //// Apply filter from item source
            _resultDataView = CollectionViewSource.GetDefaultView(ServerListView.ItemsSource);
            // CustomFilter runs for each item of the default view whenever the view is refreshed.
            _resultDataView.Filter = CustomFilter;

            VersionTextBox.Text = $"Version : {App.Current.GetType().Assembly.GetName().Version.ToString(3)}";
        }

        private void StopNetworkListening(object sender, CancelEventArgs e)
        {
            Server.Comms?.network?.StopListening();
            App.Current.Shutdown();
        }

        #region Header Sort ListView

        private void ServerListViewColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader column = (e.OriginalSource as GridViewColumnHeader);
            if (column == null || column.Column == null)
                return;

            if (_sortColumn == column)
            {
                // Toggle sorting direction
                _sortDirection = _sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }
            else
            {
                // Remove arrow from previously sorted header
                if (_sortColumn != null && _sortColumn.Column != null)
                    _sortColumn.Column.HeaderTemplate = null;

                _sortColumn = column;
                _sortDirection = ListSortDirection.Ascending;
            }

            // Add arrow to new header
            if (_sortDirection == ListSortDirection.Ascending)
                column.Column.HeaderTemplate = Resources["ArrowUp"] as DataTemplate;
            else
                column.Column.HeaderTemplate = Resources["ArrowDown"] as DataTemplate;

            string header = string.Empty;
            string h = column.Column.Header.ToString();
            // Only the last space-separated word of the header picks the property, so a header
            // "Server Name" sorts by Name. Any last word other than Mode, Name or Status sorts by
            // CurrentIp, and the chosen string must be a public property of the items.
            h = h.Split(' ').Last();
            if (h == "Mode" || h == "Name" || h == "Status")
            {
                header = h;
            }
            else
            {
                header = nameof(Server.CurrentIp);
            }

            // Clearing first keeps exactly one sort key instead of adding one per click.
            _resultDataView.SortDescriptions.Clear();
            _resultDataView.SortDescriptions.Add(new SortDescription(header, _sortDirection));
        }
        #endregion

        #region ServerListView Item
        private void ServerListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            Server s = (Server)ServerListView.SelectedItem;

            // An open window found by the server's Id is brought back instead of opening a second
            // one. The window type created depends on the concrete server class, and other
            // subclasses open nothing.
            Window w = Helpers.FindWindow<Window>(s.Id);
            if (w == null)
            {
                if (s is Server_v1 server_v1)
                    new ServerDetailWindow(server_v1).Show();
                else if (s is Server_v2 server_v2)
                    new ServerDetailWindow_v2(server_v2).Show();
            }
            else
            {
                w.WindowState = WindowState.Normal;
                w.Activate();
            }
        }
        #endregion

        #region ListView Filter
        private bool CustomFilter(object item)
        {
            // If there is no filter strings
            if (_filters.Count() == 0)
                return true;

            var s = item as Server;
            if (s != null)
            {
                bool found = false;
                //// Search for filter (name, ip, serial number)
                foreach (string filter in _filters)
                {
                    if ((s.Name != null && s.Name.ToUpper().Contains(filter.ToUpper())) ||
                        (s.CurrentIp != null && s.CurrentIp.Contains(filter)) ||
                        (s.SerialNumber != null && s.SerialNumber.ToUpper().Contains(filter.ToUpper())))
                    {
                        found = true;
                        break;
                    }
                }
                return found;
            }

            return false;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key pressed in the window moves focus to the search box, so typing lands there.
            SearchBarBox.Focus();
        }

        private void ServerListView_Filter_Apply(object sender = null, RoutedEventArgs e = null)
        {
            _resultDataView.Refresh();
        }

        private void SearchBarBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchPlaceholder.Visibility = String.IsNullOrWhiteSpace(SearchBarBox.Text) ? Visibility.Visible : Visibility.Collapsed;
            // RemoveEmptyEntries drops extra spaces: "  abc  12 " gives ["abc","12"], and blank
            // text gives no terms, which shows every item.
            _filters = SearchBarBox.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            _resultDataView.Refresh();
        }
        #endregion
    }
}
