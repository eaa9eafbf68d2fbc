/*
 * A WPF window that shows one Server_v2 and edits it. The constructor connects to the server and
 * listens for its property changes; Window_Closing undoes both. Server changes arrive through
 * Server_PropertyChanged and are passed to the UI thread with Dispatcher.Invoke, which closes the
 * window or switches tabs. Screenshot polling uses a threading Timer that sends a request every 2
 * s. Network settings are read from StackPanels of per-octet TextBoxes, found by Tag in the visual
 * tree, and joined into dotted strings; the octet boxes move focus on overflow, '.' and backspace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Parametrics2
{
    /// <summary>
    /// Logique d'interaction pour ServerDetailWindow_v2.xaml
    /// </summary>
    public partial class ServerDetailWindow_v2 : Window
    {
        private Server_v2 _server;
        private Timer _ScreenShotTimer;

        /// <summary>
        /// Connect runs before the handler is attached, so changes raised synchronously during
        /// Connect are not handled here.
        /// </summary>
        public ServerDetailWindow_v2(Server_v2 server_v2)
        {
            InitializeComponent();
            server_v2.Connect();
            _server = server_v2;
            _server.PropertyChanged += Server_PropertyChanged;
            DataContext = _server;
        }

        /// <summary>
        /// Polling counts as on while the timer exists. Setting true starts a Timer that fires at
        /// once and then every 2000 ms on a thread-pool thread. Setting false disposes the timer
        /// and clears it.
        /// </summary>
        public bool DisplayScreenShot
        {
            get => _ScreenShotTimer != null;
            set
            {
                if (value)
                    _ScreenShotTimer = new Timer(GetScreenShot, this, 0, 2000);
                else
                {
                    _ScreenShotTimer?.Dispose();
                    _ScreenShotTimer = null;
                }
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread. Each tick sends one CRLF-terminated
        /// request line and lowers every video output's ScreenImageTTL by one; an output at 3
        /// reaches 0 after three ticks.
        /// </summary>
        private void GetScreenShot(object state)
        {
            _server.Write("{\"Parameter\":\"GetScreenshot\"}\r\n");
            foreach(var i in _server.VideoOutputsList)
                i.ScreenImageTTL--;
        }

        /// <summary>
        /// Polling is stopped first so the timer no longer writes to the server. The handler is
        /// removed before Disconnect so changes raised during disconnection no longer reach this
        /// closing window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DisplayScreenShot = false;
            _server.PropertyChanged -= Server_PropertyChanged;
            _server.Disconnect();
        }


        /// <summary>
        /// DragMove is only valid while the left button is held, hence the button check.
        /// </summary>
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The text is pushed to the bound source only when the user answers Yes. On No the box
        /// keeps its text but the source is unchanged. Focus is cleared in both cases.
        /// </summary>
        private void Apply_Name_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Le serveur va redémarrer.", "Déconnexion",
                                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                 var binding = NameTextBox.GetBindingExpression(TextBox.TextProperty);
                 binding.UpdateSource();
            }
            Keyboard.ClearFocus();
        }
        /// <summary>
        /// Anchored pattern: the whole input text must be letters, digits, '.', '_' or '-', so "a"
        /// passes while "é" or "/" is rejected. The trailing '-' is literal.
        /// </summary>
        private static readonly Regex allowedChars = new Regex("^[A-Za-z0-9._-]+$");

        private void NameTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!allowedChars.IsMatch(e.Text))
                e.Handled = true;
        }

        /// <summary>
        /// Space is also blocked at key level, in addition to the character filter.
        /// </summary>
        private void NameTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }


        /// <summary>
        /// The button's DataContext is the NetworkInterface row, and its nearest StackPanel
        /// ancestor bounds the search for the five tagged octet panels. A missing or all-zero field
        /// is passed to Apply as the string "null". The confirmation storyboard then plays.
        /// </summary>
        private void Apply_NetworkSettings_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is NetworkInterface networkInterface)
            {
                var stackPanel = FindVisualParent<StackPanel>(button);

                string ipAddress = GetIpFromPanelByTag("IPStackPanel", stackPanel);
                string subnetMask = GetIpFromPanelByTag("MaskStackPanel", stackPanel);
                string defaultGateway = GetIpFromPanelByTag("GatewayStackPanel", stackPanel);
                string dns = GetIpFromPanelByTag("DnsStackPanel", stackPanel);
                string altDns = GetIpFromPanelByTag("AltDnsStackPanel", stackPanel);

                networkInterface.Apply(subnetMask, ipAddress, defaultGateway, dns, altDns);

                Keyboard.ClearFocus();
                var sb = (Storyboard)FindResource("ShowConfirmationStoryboard");
                sb.Begin(this);
            }
        }

        private string GetIpFromPanelByTag(string panelTag, FrameworkElement origin)
        { 
            StackPanel panel = FindVisualChildren<StackPanel>(origin).FirstOrDefault(sp => (string)(sp.Tag ?? "") == panelTag);
            if (panel == null) return "null";
            List <TextBox> boxes =  panel.Children.OfType<TextBox>().ToList();
            string ip = string.Join(".", boxes.Select(tb => string.IsNullOrWhiteSpace(tb.Text) ? "0" : tb.Text));
            return ip == "0.0.0.0" ? "null" : ip;
        }

        /// <summary>
        /// Dispatcher.Invoke is used because the event may come from another thread. IsAlive
        /// turning false closes the window, which runs Window_Closing. IsConnected selects tab 0
        /// when true and tab 1 when false.
        /// </summary>
        private void Server_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "IsAlive")
            {
                if (!_server.IsAlive)
                    this.Dispatcher.Invoke(new Action(() => Close()));
            }
            else if (e.PropertyName == "IsConnected")
            {
                if (_server.IsConnected)
                    this.Dispatcher.Invoke(() => { MainTabControl.SelectedIndex = 0; });
                else
                    this.Dispatcher.Invoke(() => { MainTabControl.SelectedIndex = 1; });
            }
        }

        /// <summary>
        /// Returns unless the sender is a Button whose Tag parses as an int and whose DataContext
        /// is a VideoOutput. The output is only changed if the modal EDID list returns true.
        /// </summary>
        private void EdidButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            if (!(sender is Button btn && int.TryParse(btn.Tag?.ToString(), out int outputTag)))
                return;


            if (!(btn.DataContext is VideoOutput videoOutput))
                return;

            EdidListWindow_v2 window = new EdidListWindow_v2(_server, null);
            if (window.ShowDialog() == true)
            {
                videoOutput.EmulatedEdid = window.SelectedEDID;
                videoOutput.IsLoadingEdid = true;
            }
        }

        /// <summary>
        /// Toggles between the strings "unlock" and "lock" after confirmation. Any other LockStatus
        /// value does nothing.
        /// </summary>
        private void UnlockClick(object sender, RoutedEventArgs e)
        {
            if (_server.LockStatus == "unlock")
            {
                if (MessageBox.Show("Do you want to lock server disk ?", "Lock Disk", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    _server.LockStatus = "lock";
            }
            else if (_server.LockStatus == "lock")
                if (MessageBox.Show("WARNING : If you unlock your disk, it will be vulnerable to changes made by users, applications and system. Do you want to unlock your disk ?", "Unlock Disk", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    _server.LockStatus = "unlock";
        }

        /// <summary>
        /// The viewer path is relative, so it resolves against the process working directory. The
        /// server's connected IP is its first argument.
        /// </summary>
        private void RemoteAccess_Click(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "vnc\\vncviewer.exe",
                Arguments = $"{_server.ConnectedIp} -AllowUntrustedServers -nostatus",
                UseShellExecute = true
            };
            Process.Start(startInfo);
        }

        private void RebootClick(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to reboot server ?", "Server", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                _server.RestartServer();
        }


        /// <summary>
        /// Depth-first, and it yields depObj itself if it matches. A matching child is yielded but
        /// not descended into, so a StackPanel tagged for GetIpFromPanelByTag is not found if it
        /// sits inside another StackPanel below the origin.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                if (depObj is T t)
                {
                    yield return t;
                }

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child is T tChild)
                    {
                        yield return tChild;
                    }
                    else
                    {
                        foreach (T childOfChild in FindVisualChildren<T>(child))
                        {
                            yield return childOfChild;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts at the parent, so the child itself is never returned. Returns null once the root
        /// is passed without a match.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);
            if (parent == null) return null;

            if (parent is T correctlyTyped) return correctlyTyped;

            return FindVisualParent<T>(parent);
        }

        /// <summary>
        /// Non-numeric text other than "." is left to the TextBox; "." jumps to the next box and is
        /// swallowed. A digit typed into a box already holding three characters becomes the next
        /// box's text, so typing "1" after "192" fills the next box with "1". In the last box that
        /// digit is dropped. Selection is not considered in the length check.
        /// </summary>
        private void Ip_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var tb = sender as TextBox;
            if (!int.TryParse(e.Text, out int val))
            {
                if (e.Text == ".")
                {
                    MoveFocusToNextTextBox(tb);
                    e.Handled = true;
                }
                return;
            }
            if (tb.Text.Length == 3)
            {
                var next = GetNextTextBox(tb);
                if (next != null)
                {
                    next.Focus();
                    next.Text = e.Text;
                    next.CaretIndex = next.Text.Length;
                }
                e.Handled = true;
            }
            else e.Handled = false;
        }

        /// <summary>
        /// Only direct TextBox children of the nearest StackPanel ancestor count. Returns null for
        /// the last box or a box that is not a direct child.
        /// </summary>
        private TextBox GetNextTextBox(TextBox current)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(current);
            while (parent != null && !(parent is StackPanel))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent is StackPanel panel)
            {
                var textBoxes = panel.Children.OfType<TextBox>().ToList();
                int currentIndex = textBoxes.IndexOf(current);
                if (currentIndex >= 0 && currentIndex < textBoxes.Count - 1)
                    return textBoxes[currentIndex + 1];
            }
            return null;
        }

        /// <summary>
        /// Backspace in an empty box with the caret at 0 moves to the previous box with the caret
        /// at its end. It is marked handled so no character is deleted there.
        /// </summary>
        private void IpBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null && e.Key == Key.Back && tb.SelectionStart == 0 && string.IsNullOrEmpty(tb.Text))
            {
                // récupérer le parent StackPanel
                var parent = VisualTreeHelper.GetParent(tb);
                while (parent != null && !(parent is StackPanel))
                    parent = VisualTreeHelper.GetParent(parent);

                var panel = parent as StackPanel;
                if (panel != null)
                {
                    var textBoxes = panel.Children.OfType<TextBox>().ToList();
                    int currentIndex = textBoxes.IndexOf(tb);
                    if (currentIndex > 0)
                    {
                        var prev = textBoxes[currentIndex - 1];
                        prev.Focus();
                        // placer le curseur à la fin
                        prev.Select(prev.Text.Length, 0);
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search by Name that returns the first element matching both the type and the
        /// name, or null.
        /// </summary>
        private T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T t && child is FrameworkElement fe && fe.Name == childName)
                {
                    return t;
                }

                var result = FindChild<T>(child, childName);
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// Same sibling lookup as GetNextTextBox, but only moves focus. On the last box nothing
        /// happens.
        /// </summary>
        private void MoveFocusToNextTextBox(TextBox current)
        {
            if (current == null) return;
            DependencyObject parent = VisualTreeHelper.GetParent(current);
            while (parent != null && !(parent is StackPanel))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            if (parent is StackPanel panel)
            {
                var textBoxes = panel.Children.OfType<TextBox>().ToList();
                int currentIndex = textBoxes.IndexOf(current);
                if (currentIndex >= 0 && currentIndex < textBoxes.Count - 1)
                {
                    var nextTextBox = textBoxes[currentIndex + 1];
                    nextTextBox.Focus();
                }
            }
        }
    }
}
