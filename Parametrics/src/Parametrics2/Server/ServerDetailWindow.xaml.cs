using Network;
using Parametrics.EDID;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Parametrics2
{
    /// <summary>
    /// Logique d'interaction pour ServerDetailWindow.xaml
    /// </summary>
    public partial class ServerDetailWindow : Window
    {
        private Server_v1 _server;
        private Point _clickPoint;
        private bool m_inMouseMove;
        private EDID[] TempEdids = new EDID[8];
        private NotifyCollectionChangedEventHandler displayInfoEventHandler = null;
        private NotifyCollectionChangedEventHandler GenLockEventHandler = null;

        public List<Button> EmulatedEdidsButtonList { get; set; } = new List<Button>();
        public List<TextBlock> EdidButtonTextList { get; set; } = new List<TextBlock>();
        public List<Label> ResLabelList { get; set; } = new List<Label>();
        public List<Label> GenLockLabelList { get; set; } = new List<Label>();
        public List<Image> OutputIconList { get; set; } = new List<Image>();
        public List<TextBlock> HDBaseTStatusLabelList { get; set; } = new List<TextBlock>();

        public ServerDetailWindow(Server_v1 server)
        {
            InitializeComponent();

            _server = server;
            Title = server.Id;
            DataContext = server;
            server.Window = this;

            EmulatedEdidsButtonList.Add(EmulatedEdidButton1);
            EmulatedEdidsButtonList.Add(EmulatedEdidButton2);
            EmulatedEdidsButtonList.Add(EmulatedEdidButton3);
            EmulatedEdidsButtonList.Add(EmulatedEdidButton4);
            EmulatedEdidsButtonList.Add(EmulatedEdidButton5);
            EmulatedEdidsButtonList.Add(EmulatedEdidButton6);
            EmulatedEdidsButtonList.Add(EmulatedEdidButton7);
            EmulatedEdidsButtonList.Add(EmulatedEdidButton8);

            EdidButtonTextList.Add(Button1Text);
            EdidButtonTextList.Add(Button2Text);
            EdidButtonTextList.Add(Button3Text);
            EdidButtonTextList.Add(Button4Text);
            EdidButtonTextList.Add(Button5Text);
            EdidButtonTextList.Add(Button6Text);
            EdidButtonTextList.Add(Button7Text);
            EdidButtonTextList.Add(Button8Text);

            ResLabelList.Add(ResLabel1);
            ResLabelList.Add(ResLabel2);
            ResLabelList.Add(ResLabel3);
            ResLabelList.Add(ResLabel4);
            ResLabelList.Add(ResLabel5);
            ResLabelList.Add(ResLabel6);
            ResLabelList.Add(ResLabel7);
            ResLabelList.Add(ResLabel8);

            GenLockLabelList.Add(GenLockLabel1);
            GenLockLabelList.Add(GenLockLabel2);
            GenLockLabelList.Add(GenLockLabel3);
            GenLockLabelList.Add(GenLockLabel4);
            GenLockLabelList.Add(GenLockLabel5);
            GenLockLabelList.Add(GenLockLabel6);
            GenLockLabelList.Add(GenLockLabel7);
            GenLockLabelList.Add(GenLockLabel8);

            OutputIconList.Add(OutputIcon1);
            OutputIconList.Add(OutputIcon2);
            OutputIconList.Add(OutputIcon3);
            OutputIconList.Add(OutputIcon4);
            OutputIconList.Add(OutputIcon5);
            OutputIconList.Add(OutputIcon6);
            OutputIconList.Add(OutputIcon7);
            OutputIconList.Add(OutputIcon8);

            HDBaseTStatusLabelList.Add(HDBaseTStatusLabel1);
            HDBaseTStatusLabelList.Add(HDBaseTStatusLabel2);
            HDBaseTStatusLabelList.Add(HDBaseTStatusLabel3);
            HDBaseTStatusLabelList.Add(HDBaseTStatusLabel4);
            HDBaseTStatusLabelList.Add(HDBaseTStatusLabel5);
            HDBaseTStatusLabelList.Add(HDBaseTStatusLabel6);
            HDBaseTStatusLabelList.Add(HDBaseTStatusLabel7);
            HDBaseTStatusLabelList.Add(HDBaseTStatusLabel8);

            displayInfoEventHandler = (sender, args) => ResCollectionChanged();
            GenLockEventHandler = (sender, args) => GenLockChanged();
            Closing += (sender, args) => OnClose(sender, args);

            if (server.NumberOfConnectors > 0)
                server.Outputs = server.NumberOfConnectors;

            if (!server.KeepWinDisplayConfig)
            {
                if (AreAllEdidsSame())
                    SameEdid.IsChecked = true;
                ApplyButton.IsEnabled = CanApply();
            }

            ResCollectionChanged();
            GenLockChanged();
            HDBaseTStatus_CollectionChanged(null, null);

            server.DisplayInfo.CollectionChanged += displayInfoEventHandler;
            server.CurrentGenLock.CollectionChanged += GenLockEventHandler;
            server.HDBaseTStatus.CollectionChanged += HDBaseTStatus_CollectionChanged;
            CheckEdidsFreq();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnClose(object sender, CancelEventArgs e)
        {
            // /!\ warning : if a window is closed but not un-registered, it will continue getting notifications (and may crash the app)
            _server.DisplayInfo.CollectionChanged -= displayInfoEventHandler;
            _server.CurrentGenLock.CollectionChanged -= GenLockEventHandler;
            _server.HDBaseTStatus.CollectionChanged -= HDBaseTStatus_CollectionChanged;
        }

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            ApplyClick(sender, e);
            NetworkProtocol.Send(new Request(Request.CommandType.START, _server.Id, "LOADER", "None"), NetworkProtocol.CLIENT_SEND_PORT);
            lock (Server.Comms.ServersToBeRemoved) Server.Comms.ServersToBeRemoved.Add(_server);
            Server.Comms.TempRemovedServers.Add(_server);
            Close();
        }

        private void UnlockClick(object sender, RoutedEventArgs e)
        {
            if(_server.Fbwf == "UNLOCK") // change for "LOCK"
            {
                MessageBoxResult result = MessageBox.Show("Do you want to lock server disk ?", "Lock Disk", MessageBoxButton.YesNo);
                if(result == MessageBoxResult.Yes)
                {
                    ApplyClick(sender, e);
                    _server.Fbwf = "LOCK";
                }
            }
            else if(_server.Fbwf == "LOCK") // change for "UNLOCK"
            {
                MessageBoxResult result = MessageBox.Show("WARNING : If you unlock your disk, it will be vulnerable to changes made by users, applications and system. Do you want to unlock your disk ?", "Unlock Disk", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if(result == MessageBoxResult.Yes)
                {
                    ApplyClick(sender, e);
                    _server.Fbwf = "UNLOCK";
                }
            }
        }

        private void EmulatedEdidButton_Click(object sender, RoutedEventArgs e)
        {
            int index = int.Parse((string)((Button)sender).Tag);
            EDID serverEdid = TempEdids[index];
            if(serverEdid == null)
            {
                switch (index)
                {
                    case 0:
                        serverEdid = _server.XmlEdid;
                        break;
                    case 1:
                        serverEdid = _server.XmlEdid2;
                        break;
                    case 2:
                        serverEdid = _server.XmlEdid3;
                        break;
                    case 3:
                        serverEdid = _server.XmlEdid4;
                        break;
                    case 4:
                        serverEdid = _server.XmlEdid5;
                        break;
                    case 5:
                        serverEdid = _server.XmlEdid6;
                        break;
                    case 6:
                        serverEdid = _server.XmlEdid7;
                        break;
                    case 7:
                        serverEdid = _server.XmlEdid8;
                        break;
                }
            }

            EdidListWindow w = new EdidListWindow(_server, serverEdid);
            if(w.ShowDialog() == true && w.SelectedEDID != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0}x{1}{2}{3}", w.SelectedEDID.DefaultResolution.Item1, w.SelectedEDID.DefaultResolution.Item2, w.SelectedEDID.DefaultResolution.Item4 ? "i" : "p", w.SelectedEDID.DefaultResolution.Item3);
                sb.AppendLine();
                sb.Append(w.SelectedEDID.ManufacturerName);
                sb.AppendLine();
                sb.Append(w.SelectedEDID.MonitorName);
                EdidButtonTextList[index].Text = sb.ToString();
                TempEdids[index] = w.SelectedEDID;
                ApplyButton.IsEnabled = CanApply();
                CheckEdidsFreq();
            }
        }

        private bool AreAllEdidsSame()
        {
            if(_server.XmlEdid == null)
                return true;
            for(int i=1; i < _server.Outputs; i++)
            {
                switch (i)
                {
                    case 1:
                        if (!_server.XmlEdid.Equals(_server.XmlEdid2) && _server.XmlEdid2 != null)
                            return false;
                        break;
                    case 2:
                        if (!_server.XmlEdid.Equals(_server.XmlEdid3) && _server.XmlEdid3 != null)
                            return false;
                        break;
                    case 3:
                        if (!_server.XmlEdid.Equals(_server.XmlEdid4) && _server.XmlEdid4 != null)
                            return false;
                        break;
                    case 4:
                        if (!_server.XmlEdid.Equals(_server.XmlEdid5) && _server.XmlEdid5 != null)
                            return false;
                        break;
                    case 5:
                        if (!_server.XmlEdid.Equals(_server.XmlEdid6) && _server.XmlEdid6 != null)
                            return false;
                        break;
                    case 6:
                        if (!_server.XmlEdid.Equals(_server.XmlEdid7) && _server.XmlEdid7 != null)
                            return false;
                        break;
                    case 7:
                        if (!_server.XmlEdid.Equals(_server.XmlEdid8) && _server.XmlEdid8 != null)
                            return false;
                        break;
                }
            }
            return true;
        }

        private void ApplyClick(object sender, RoutedEventArgs e)
        {
            NameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            ModeBox.GetBindingExpression(Selector.SelectedValueProperty).UpdateSource();
            ConfigChangeBox.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateSource();
            XmlIpBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            XmlMaskBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            XmlGatewayBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            XmlDns1Box.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            XmlDns2Box.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            KeepDisplayBox.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateSource();
            if(KeepDisplayBox.IsChecked == true)
            {
                OutputsBox.GetBindingExpression(Selector.SelectedValueProperty).UpdateSource();
                if(SameEdid.IsChecked == true && TempEdids[0] != null)
                {
                    _server.XmlEdid = TempEdids[0];
                    _server.XmlEdid2 = TempEdids[0];
                    _server.XmlEdid3 = TempEdids[0];
                    _server.XmlEdid4 = TempEdids[0];
                    _server.XmlEdid5 = TempEdids[0];
                    _server.XmlEdid6 = TempEdids[0];
                    _server.XmlEdid7 = TempEdids[0];
                    _server.XmlEdid8 = TempEdids[0];
                }
                else
                {
                    for(int i=0; i < _server.Outputs; i++)
                    {
                        if (TempEdids[i] != null)
                        {
                            switch (i)
                            {
                                case 0: _server.XmlEdid = TempEdids[0]; break;
                                case 1: _server.XmlEdid2 = TempEdids[1]; break;
                                case 2: _server.XmlEdid3 = TempEdids[2]; break;
                                case 3: _server.XmlEdid4 = TempEdids[3]; break;
                                case 4: _server.XmlEdid5 = TempEdids[4]; break;
                                case 5: _server.XmlEdid6 = TempEdids[5]; break;
                                case 6: _server.XmlEdid7 = TempEdids[6]; break;
                                case 7: _server.XmlEdid8 = TempEdids[7]; break;
                            }
                        }
                    }
                }
            }
        }

        private void OutputsBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(((ComboBox)sender).SelectedItem == null)
                OutputsBox.SelectedItem = 1;
            if (KeepDisplayBox.IsChecked == true)
                ApplyButton.IsEnabled = CanApply();

            if (SameEdid.IsChecked == true)
                return;

            for (int i = 0; i < (int)((ComboBox)sender).SelectedItem; i++)
            {
                EmulatedEdidsButtonList[i].Visibility = Visibility.Visible;
            }
            for (int i = (int)((ComboBox)sender).SelectedItem; i <= 7; i++)
            {
                EmulatedEdidsButtonList[i].Visibility = Visibility.Hidden;
            }
        }

        private void SameEdidBox_Checked(object sender, RoutedEventArgs e)
        {
            for(int i =1; i < 8; i++)
            {
                EmulatedEdidsButtonList[i].Visibility = Visibility.Hidden;
                if(TempEdids[0] == null && this.IsLoaded)
                    TempEdids[0] = _server.XmlEdid;
            }
            ApplyButton.IsEnabled = CanApply();
            HelpImage.Visibility = Visibility.Hidden;
        }

        private void ResCollectionChanged()
        {
            for(int i =0; i < _server.DisplayInfo.Count(); i++)
            {
                ResLabelList[i].Content = _server.DisplayInfo[i].Width + "x" + _server.DisplayInfo[i].Height + (_server.DisplayInfo[i].Interlaced ? "i " : "p") + _server.DisplayInfo[i].Frequency + "\n";
            }
            for (int i = _server.DisplayInfo.Count(); i < 8; i++)
            {
                ResLabelList[i].Content = "";
            }
        }

        private void HDBaseTStatus_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            for (int i = 0; i < _server.HDBaseTStatus.Count(); i++)
            {
                if (_server.HDBaseTStatus[i].Status == true)
                    OutputIconList[i].Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Parametrics;component/Resources/icon_output_" + (i + 1) + "_G.png"));
                else
                    OutputIconList[i].Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Parametrics;component/Resources/icon_output_" + (i + 1) + "_R.png"));

                HDBaseTStatusLabelList[i].Text = _server.HDBaseTStatus[i].Detail;
            }
        }

        private void GenLockChanged()
        {
            for (int i = 0; i < _server.CurrentGenLock.Count(); i++)
            {
                GenLockLabelList[i].Content = _server.CurrentGenLock[i] ? "GenLock" : "FreeRun";
            }
            for (int i = _server.CurrentGenLock.Count(); i < 8; i++)
            {
                GenLockLabelList[i].Content = "";
            }
        }
        
        private bool CanApply()
        {
            int sel;
            if (OutputsBox.SelectedItem != null)
                sel = (int)OutputsBox.SelectedItem;
            else
                sel = _server.Outputs;

            if (sel == 0)
                return false;

            else
            {
                if (SameEdid.IsChecked == true)
                    sel = 1;
                for (int i = 0; i < sel; i++)
                {
                    if (TempEdids[i] == null)
                    {
                        switch (i)
                        {
                            case 0:
                                if (_server.XmlEdid == null)
                                    return false;
                                break;
                            case 1:
                                if (_server.XmlEdid2 == null)
                                    return false;
                                break;
                            case 2:
                                if (_server.XmlEdid3 == null)
                                    return false;
                                break;
                            case 3:
                                if (_server.XmlEdid4 == null)
                                    return false;
                                break;
                            case 4:
                                if (_server.XmlEdid5 == null)
                                    return false;
                                break;
                            case 5:
                                if (_server.XmlEdid6 == null)
                                    return false;
                                break;
                            case 6:
                                if (_server.XmlEdid7 == null)
                                    return false;
                                break;
                            case 7:
                                if (_server.XmlEdid8 == null)
                                    return false;
                                break;
                        }
                    }
                }
                return true;
            }
        }

        private void SameEdidBox_UnChecked(object sender, RoutedEventArgs e)
        {
            int output = OutputsBox.SelectedItem == null ? _server.Outputs : (int)OutputsBox.SelectedItem;
            for (int i = 0; i < output && i < 8; i++)
            {
                EmulatedEdidsButtonList[i].Visibility = Visibility.Visible;
            }
            ApplyButton.IsEnabled = CanApply();
            CheckEdidsFreq();
        }

        private void CheckEdidsFreq()
        {
            EDID tempEdid = null;
            if (TempEdids[0] == null && _server.XmlEdid == null)
                return;
            EDID mainEdid = TempEdids[0] == null ? _server.XmlEdid : TempEdids[0];
            bool shouldChange = false;


            int output = OutputsBox.SelectedItem == null ? _server.Outputs : (int)OutputsBox.SelectedItem;

            for (int i = 1; i < output; i++)
            {
                if (TempEdids[i] == null)
                {
                    switch (i)
                    {
                        case 1:
                            if (_server.XmlEdid2 == null)
                                continue;
                            tempEdid = _server.XmlEdid2;
                            break;
                        case 2:
                            if (_server.XmlEdid3 == null)
                                continue;
                            tempEdid = _server.XmlEdid3;
                            break;
                        case 3:
                            if (_server.XmlEdid4 == null)
                                continue;
                            tempEdid = _server.XmlEdid4;
                            break;
                        case 4:
                            if (_server.XmlEdid5 == null)
                                continue;
                            tempEdid = _server.XmlEdid5;
                            break;
                        case 5:
                            if (_server.XmlEdid6 == null)
                                continue;
                            tempEdid = _server.XmlEdid6;
                            break;
                        case 6:
                            if (_server.XmlEdid7 == null)
                                continue;
                            tempEdid = _server.XmlEdid7;
                            break;
                        case 7:
                            if (_server.XmlEdid8 == null)
                                continue;
                            tempEdid = _server.XmlEdid8;
                            break;
                    }
                }
                else
                    tempEdid = TempEdids[i];

                if(tempEdid != null)
                {
                    if (tempEdid.DefaultResolution.Item3 != mainEdid.DefaultResolution.Item3)
                    {
                        EdidButtonTextList[i].Foreground = Brushes.Red;
                        shouldChange = true;
                    }

                    else
                    {
                        EdidButtonTextList[i].Foreground = Brushes.Black;
                    }
                }

            }

            if (shouldChange && SameEdid.IsChecked == false)
                HelpImage.Visibility = Visibility.Visible;
            else
                HelpImage.Visibility = Visibility.Hidden;
        }

        private void VncButton_Click(object sender, EventArgs e)
        {
            _server.StartVNC = true;
            NetworkProtocol.Send(new Request(Request.CommandType.START, _server.Id, "VNC", "None"), NetworkProtocol.CLIENT_SEND_PORT);
        }

        private void RebootButton_Click(object sender, EventArgs e)
        {
            NetworkProtocol.Send(new Request(Request.CommandType.START, _server.Id, "REBOOT", "None"), NetworkProtocol.CLIENT_SEND_PORT);
        }

        private void KeepDisplayBox_Unchecked(object sender, RoutedEventArgs e)
        {
            ApplyButton.IsEnabled = true;
        }

        private void KeepDisplayBox_Checked(object sender, RoutedEventArgs e)
        {
            ApplyButton.IsEnabled = CanApply();
            if(OutputsBox.SelectedItem == null)
                OutputsBox.SelectedItem = 1;

            if (this.IsLoaded || AreAllEdidsSame())
                SameEdid.IsChecked = true;
        }

        private void SaveRestoreButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void MinimizeCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void EmulatedEdidButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _clickPoint = e.GetPosition(this);
        }

        private void EmulatedEdidButton_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!m_inMouseMove)
            {
                m_inMouseMove = true;
                if(e.LeftButton == MouseButtonState.Pressed)
                {
                    Point curPoint = e.GetPosition(this);

                    double dX = Math.Abs(_clickPoint.X - curPoint.X);
                    double dY = Math.Abs(_clickPoint.Y - curPoint.Y);

                    if (dX > 10 || dY > 10)
                    {
                        int index = int.Parse((string)((Button)sender).Tag);
                        EDID serverEdid = TempEdids[index];
                        if (serverEdid == null)
                        {
                            switch (index)
                            {
                                case 0:
                                    serverEdid = _server.XmlEdid;
                                    break;
                                case 1:
                                    serverEdid = _server.XmlEdid2;
                                    break;
                                case 2:
                                    serverEdid = _server.XmlEdid3;
                                    break;
                                case 3:
                                    serverEdid = _server.XmlEdid4;
                                    break;
                                case 4:
                                    serverEdid = _server.XmlEdid5;
                                    break;
                                case 5:
                                    serverEdid = _server.XmlEdid6;
                                    break;
                                case 6:
                                    serverEdid = _server.XmlEdid7;
                                    break;
                                case 7:
                                    serverEdid = _server.XmlEdid8;
                                    break;
                            }
                        }

                        if (serverEdid != null)
                            DragDrop.DoDragDrop(EmulatedEdidsButtonList[index], serverEdid, DragDropEffects.All);
                    }
                }
                m_inMouseMove = false;
            }
        }

        private void EmulatedEdidButton_Drop(object sender, DragEventArgs e)
        {
            EDID edid = e.Data.GetData(typeof(EDID)) as EDID;
            if (edid == null)
                return;
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}x{1}{2}{3}", edid.DefaultResolution.Item1, edid.DefaultResolution.Item2, edid.DefaultResolution.Item4 ? "i" : "p", edid.DefaultResolution.Item3);
            sb.AppendLine();
            sb.Append(edid.ManufacturerName);
            sb.AppendLine();
            sb.Append(edid.MonitorName);
            int index = int.Parse((string)((Button)sender).Tag);
            EdidButtonTextList[index].Text = sb.ToString();
            TempEdids[index] = edid;
            ApplyButton.IsEnabled = CanApply();
            CheckEdidsFreq();
        }

        private void EmulatedEdidButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            EmulatedEdidButton_Click(sender, e);
        }
    }
}
