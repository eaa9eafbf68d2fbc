/*
 * Lets the user browse EDIDs, pick one, or add entries to the EDID database. The constructor fills
 * one observable list from the database. It then merges each server output's connected and
 * emulated EDIDs into that list, either flagging existing entries or appending new ones. A
 * collection view over the list applies the text filter and puts connected, then emulated, entries
 * first. Buttons close the dialog through SelectedEDID and DialogResult or add entries to the
 * database, and a double click opens a detail window.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;

namespace Parametrics2
{
/// <summary>
/// Interaction logic for EdidListWindow_v2.xaml
/// </summary>
	public partial class EdidListWindow_v2 : Window
	{
		/// <summary>
		/// Default view over EDIDListView's items; Filter and SortDescriptions are set on it, and
		/// Refresh reapplies the filter after _filters or the flags change.
		/// </summary>
		private readonly ICollectionView _resultDataView;
		/// <summary>
		/// Set only when the dialog closes: the chosen EDID from SelectEDID_Click, or null from
		/// RemoveEDID_Click.
		/// </summary>
		public Parametrics.EDID.EDID SelectedEDID { get; private set; }
		private readonly Server_v2 _server;
		private readonly ObservableCollection<LocalEDID> _EDIDList;


		/// <summary>
		/// Wraps one EDID with the flags that the list shows and sorts on; each setter raises
		/// change notifications only when the value actually changes.
		/// </summary>
		private class LocalEDID : INotifyPropertyChanged
		{
			#region INotifyPropertyChanged implementation

			public event PropertyChangedEventHandler PropertyChanged;

			public void RaisePropertyChanged(string propertyName) {
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
			}

			#endregion

			private Parametrics.EDID.EDID _edid;
			public Parametrics.EDID.EDID EDID
			{
				get { return _edid; }
				set { if (_edid != value) { _edid = value; RaisePropertyChanged("EDID"); } }
			}

			bool _isInDatabase = false;
			public bool IsInDatabase
			{
				get { return _isInDatabase; }
				// Notifies under both the upper-case and the lower-case name, so bindings written
				// with either spelling refresh.
				set { if (_isInDatabase != value) { _isInDatabase = value; RaisePropertyChanged("IsInDatabase"); RaisePropertyChanged("isInDatabase"); } }
			}

			bool _isEmulated = false;
			public bool IsEmulated
			{
				get { return _isEmulated; }
				set { if (_isEmulated != value) { _isEmulated = value; RaisePropertyChanged("IsEmulated"); RaisePropertyChanged("isEmulated"); } }
			}

			bool _isConnected = false;
			public bool IsConnected
			{
				get { return _isConnected; }
				set { if (_isConnected != value) { _isConnected = value; RaisePropertyChanged("IsConnected"); RaisePropertyChanged("isConnected"); } }
			}
		}

		/// <summary>
		/// Both arguments are optional: with no server only database entries are listed, and with
		/// no selectEDID nothing is preselected.
		/// </summary>
		public EdidListWindow_v2(Server_v2 server = null, Parametrics.EDID.EDID selectEDID = null)
		{
			InitializeComponent();
			_server = server;

			DataContext = new ServerListViewModel(this);
			_EDIDList = new ObservableCollection<LocalEDID>();
			foreach (Parametrics.EDID.EDID edid in Parametrics.EDID.EDID.Database)
			{
				_EDIDList.Add(new LocalEDID { EDID = edid, IsInDatabase = true });
			}
			EDIDListView.ItemsSource = _EDIDList;
			_resultDataView = CollectionViewSource.GetDefaultView(EDIDListView.ItemsSource);

			if (_server != null)
			{
				foreach (VideoOutput output in _server.VideoOutputsList)
				{
					bool foundEmulated = false;
					bool foundConnected = false;
					bool addEmu = false;
					bool addCon = false;
					Parametrics.EDID.EDID newEmu = null;
					Parametrics.EDID.EDID newCon = null;
					if (output.ConnectedEdid != null)
					{
						newCon = output.ConnectedEdid;
						addCon = true;
					}
					// An emulated EDID equal (by ==) to the connected one is not queued again, so
					// an output whose two EDIDs are the same adds at most one entry.
					if (output.EmulatedEdid != null && output.EmulatedEdid != output.ConnectedEdid)
					{
						newEmu = output.EmulatedEdid;
						addEmu = true;
					}
					// The scan includes entries appended for earlier outputs, so an EDID shared by
					// several outputs is flagged on the existing entry rather than added twice.
					foreach (LocalEDID edid in _EDIDList)
					{
						if (edid.EDID == output.EmulatedEdid)
						{
							foundEmulated = true;
							if (edid.EDID == output.EmulatedEdid) edid.IsEmulated = true;
						}
						if (edid.EDID == output.ConnectedEdid)
						{
							foundConnected = true;
							if (edid.EDID == output.ConnectedEdid) edid.IsConnected = true;
						}
					}
					// Only EDIDs absent from the list are appended; they carry IsInDatabase false,
					// which enables AddToDatabaseButton when they are selected.
					if (!foundConnected && newCon != null)
					{
						var con = new LocalEDID { EDID = newCon, IsConnected = addCon };
						_EDIDList.Add(con);
					}
					if (!foundEmulated && newEmu != null)
					{
						var emu = new LocalEDID { EDID = newEmu, IsEmulated = addEmu };
						_EDIDList.Add(emu);
					}
				}
			}

			if (selectEDID != null)
			{
				foreach (LocalEDID listEdid in _EDIDList)
				{
					if (listEdid.EDID == selectEDID)
					{
						EDIDListView.SelectedItem = listEdid;
						// The container for the preselected row may not exist yet, so focusing
						// waits until the generator reports its containers.
						EDIDListView.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGeneratorOnStatusChanged);
						break;
					}
				}
			}

			// Descending sorts on the booleans put true first: connected entries on top, then
			// emulated ones.
			_resultDataView.Filter = CustomFilter;
			_resultDataView.SortDescriptions.Add(new SortDescription("IsConnected", ListSortDirection.Descending));
			_resultDataView.SortDescriptions.Add(new SortDescription("IsEmulated", ListSortDirection.Descending));
		}

		private void ItemContainerGeneratorOnStatusChanged(object sender, EventArgs eventArgs)
		{
			// StatusChanged fires for several generator states; the selected row can be fetched
			// and focused only once containers exist.
			if (EDIDListView.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) return;
			int selectedIndex = EDIDListView.SelectedIndex;
			if (selectedIndex >= 0)
			{
				var lvi = EDIDListView.ItemContainerGenerator.ContainerFromIndex(selectedIndex) as ListViewItem;
				if (lvi != null) lvi.Focus();
			}
		}

		private void SelectEDID_Click(object sender, RoutedEventArgs e)
		{
			// Requires exactly one selected row; otherwise the click does nothing and the dialog
			// stays open.
			if (EDIDListView.SelectedItems.Count == 1)
			{
				this.SelectedEDID = ((LocalEDID)EDIDListView.SelectedItem).EDID;
				this.DialogResult = true;
				this.Close();
			}
		}
		private void RemoveEDID_Click(object sender, RoutedEventArgs e)
		{
			// Closes with SelectedEDID null; DialogResult is true when at least one listed entry
			// is marked emulated, and false otherwise.
			bool emulated = _EDIDList.Any(edid => edid.IsEmulated);
			this.SelectedEDID = null;
			this.DialogResult = emulated;
			this.Close();
		}
		private void EDIDListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var list = (ListView)sender;
			if (list.SelectedItem != null)
			{
				var win = new EdidDetailWindow(((LocalEDID)list.SelectedItem).EDID);
				win.Show();
			}
		}

		private void AddToDatabase_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Entries already in the database are skipped; if addToDatabase throws partway,
				// earlier entries stay added and flagged, and the view is not refreshed.
				foreach (var sel in EDIDListView.SelectedItems)
				{
					LocalEDID le = (LocalEDID)sel;
					if (le.IsInDatabase) continue;
					Parametrics.EDID.EDID.addToDatabase(le.EDID);
					le.IsInDatabase = true;
				}
				EDIDListView_Filter_Apply();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void AddFileEDID_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new OpenFileDialog
			{
				Filter = "EDID Files (*.edid)|*.edid|BIN Files (*.bin)|*.bin|TXT Files (*.txt)|*.txt|ALL Files (*.*)|*.*",
				FilterIndex = 0,
				DefaultExt = "edid",
				Title = "Open EDID File"
			};

			if (dlg.ShowDialog() == true)
			{
				try
				{
					Parametrics.EDID.EDID.addToDatabase(dlg.FileName);
					// Takes the last Database entry as the one just loaded from the file.
					var edid = Parametrics.EDID.EDID.Database.Last();
					// A database entry with the same Name is replaced in place rather than
					// duplicated; otherwise a new flagged entry is appended.
					var listEdid = _EDIDList.FirstOrDefault(l => l.IsInDatabase && l.EDID.Name == edid.Name);
					if (listEdid != null) listEdid.EDID = edid;
					else _EDIDList.Add(new LocalEDID { EDID = edid, IsInDatabase = true });
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
		}

		private string[] _filters = new string[0];

		// Custom Filter function
		private bool CustomFilter(object item)
		{
			LocalEDID listEdid = (LocalEDID)item;
			// Connected and emulated entries are always shown, whatever the filter text.
			if (listEdid.IsEmulated || listEdid.IsConnected) return true;

			var edid = listEdid.EDID;
			bool enabled = true;
			// Every filter word must match at least one field, compared case-insensitively. An
			// empty _filters keeps every entry, and an EDID with a null Name passes every word.
			// The resolution text is Item1, "x", Item2, then "i" or "p" by Item4, then Item3. So a
			// tuple (1920, 1080, 60, false) gives "1920x1080p60", which the word "1080p" matches.
			foreach (string s in _filters)
			{
				if (edid.Name != null && !edid.Name.ToUpper().Contains(s.ToUpper()) && 
					!edid.ManufacturerName.ToUpper().Contains(s.ToUpper()) && 
					!edid.MonitorName.ToUpper().Contains(s.ToUpper()) && 
					!(edid.DefaultResolution.Item1.ToString() + "x" + edid.DefaultResolution.Item2.ToString() + (edid.DefaultResolution.Item4 ? "i" : "p") + edid.DefaultResolution.Item3.ToString()).ToUpper().Contains(s.ToUpper()) &&
					!edid.DefaultResolutionName.ToUpper().Contains(s.ToUpper())) enabled = false;
			}

			return enabled;
		}

		private void EDIDListView_Filter_Modify(object sender, KeyEventArgs e)
		{
			// The words are stored on every key, but the view refreshes only on Return or through
			// EDIDListView_Filter_Apply.
			_filters = ((TextBox)sender).Text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (e.Key == Key.Return) EDIDListView_Filter_Apply();
		}
		private void EDIDListView_Filter_Apply(object sender = null, RoutedEventArgs e = null)
		{
			_resultDataView.Refresh();
		}

		private void EDIDListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// The Add button is enabled as soon as one selected entry is not yet in the database;
			// an empty selection disables it.
			foreach (var sel in EDIDListView.SelectedItems)
			{
				LocalEDID le = (LocalEDID)sel;
				if (!le.IsInDatabase)
				{
					AddToDatabaseButton.IsEnabled = true;
					return;
				}
			}
			AddToDatabaseButton.IsEnabled = false;
		}

		private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Any key reaching this handler moves focus to the filter box.
			FilterTextBox.Focus();
		}
	}
}
