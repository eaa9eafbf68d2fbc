/*
 * A remote-screen viewer: on load it opens a TCP connection to port 5900 at the server's
 * ConnectedIp, then a background thread reads length-prefixed image frames and shows each one in
 * ScreenImage. Mouse and keyboard events on the window are turned into text commands and written
 * back on the same stream. The receive thread and the UI handlers share one stream; StopSharing
 * ends both directions and closes the window.
 */
using Microsoft.Win32;
using Parametrics2;
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace Parametrics2
{
    /// <summary>
    /// Logique d'interaction pour RemoteWindow.xaml
    /// </summary>
    public partial class RemoteWindow : Window, IComponentConnector
	{
		/// <summary>
		/// Supplies the address to connect to and is the DataContext for the window's bindings.
		/// </summary>
		private Server_v2 _server;

		private TcpClient client;
		/// <summary>
		/// Null until StartClient connects, which is why every input handler checks it before
		/// sending.
		/// </summary>
		private NetworkStream stream;
		/// <summary>
		/// Loop flag for ReceiveScreens; StopSharing clears it.
		/// </summary>
		private bool running = false;
		/// <summary>
		/// Set by a press inside the image, so a release is only sent when the press was seen here.
		/// </summary>
		private bool isMouseDown = false;
		public RemoteWindow(Server_v2 server_v2)
       {
            InitializeComponent();
			Width = SystemParameters.PrimaryScreenWidth;
			// Fills the primary screen width and leaves 45 pixels of its height uncovered.
			Height = SystemParameters.PrimaryScreenHeight - 45;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;  // Optionnel, centre la fenêtre
			_server = server_v2;
            this.DataContext = _server;
            this.Loaded += Window_Loaded;
			this.KeyDown += Window_KeyDown;
			this.KeyUp += Window_KeyUp;
			// The window must be focusable and focused so KeyDown and KeyUp reach it.
			this.Focusable = true;
			this.Focus();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				StartClient(_server.ConnectedIp, 5900);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Erreur au démarrage du client : " + ex.Message);
			}
		}

		public void StartClient(string host, int port)
		{
			try
			{
				// This constructor connects synchronously, so the UI thread waits until the
				// connect succeeds or fails.
				client = new TcpClient(host, port);
				stream = client.GetStream();

				// Must be true before the thread starts, or the receive loop would exit at once.
				running = true;

				Thread thread = new Thread(ReceiveScreens);
				// A background thread does not keep the process alive once the window and app
				// close.
				thread.IsBackground = true;
				thread.Start();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Erreur connexion : " + ex.Message);
			}
		}

		private void ReceiveScreens()
		{
			try
			{
				while (running)
				{
					// Lire la taille de l'image envoyée
					byte[] sizeData = new byte[4];
					int bytesRead = 0;
					// Read may return fewer bytes than asked, so the 4-byte header is gathered in
					// a loop; a zero return means the peer closed.
					while (bytesRead < 4)
					{
						int headerRead = stream.Read(sizeData, bytesRead, 4 - bytesRead);
						if (headerRead == 0)
							break;
						bytesRead += headerRead;
					}

					if (bytesRead < 4) // connexion fermée proprement
					{
						StopSharing();
						break;
					}

					// BitConverter uses the machine's byte order; on little-endian, header bytes
					// 00 10 00 00 give 4096.
					int imageSize = BitConverter.ToInt32(sizeData, 0);

					// Lire l'image
					byte[] imageData = new byte[imageSize];
					int totalRead = 0;

					// Same partial-read loop for the frame body, exactly imageSize bytes.
					while (totalRead < imageSize)
					{
						int read = stream.Read(imageData, totalRead, imageSize - totalRead);

						if (read == 0) // connexion fermée
						{
							StopSharing();
							return;
						}

						totalRead += read;
					}

					// Afficher l'image
					Dispatcher.Invoke(() =>
					{
						// Dispatcher.Invoke blocks this thread until the frame is shown, so frames
						// never queue up; a frame that fails to decode is skipped and reading goes
						// on.
						try
						{
							var image = new System.Windows.Media.Imaging.BitmapImage();
							image.BeginInit();
							image.StreamSource = new System.IO.MemoryStream(imageData);
							// OnLoad decodes everything during EndInit, so the MemoryStream is not
							// needed afterwards.
							image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
							image.EndInit();
							image.Freeze();

							ScreenImage.Source = image;
						}
						catch { }
					});
				}
			}
			catch
			{
				// Socket fermé ou serveur coupé
				StopSharing();
			}
		}
        /// <summary>
        /// Can run on the receive thread or the UI thread; closing the stream makes a pending Read
        /// on the receive thread fail and leave its loop.
        /// </summary>
        private void StopSharing()
        {
            running = false;

            try { stream?.Close(); } catch { }
            try { client?.Close(); } catch { }

            Dispatcher.Invoke(() =>
            {
                // stopper l'affichage
                ScreenImage.Source = null;

                // fermer la fenêtre
                this.Close();
            });
        }
		private void Close_Click(object sender, RoutedEventArgs e)
		{
			StopSharing();
		}

		private void Minimize_Click(object sender, RoutedEventArgs e)
		{
			this.WindowState = WindowState.Minimized;
		}

		private void Screen_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (stream == null || !stream.CanWrite) return;

			isMouseDown = true;

			// Positions are taken relative to ScreenImage, not the window.
			if (e.ChangedButton == MouseButton.Left)
				SendMouseCommand("DOWN_LEFT", e.GetPosition(ScreenImage));

			else if (e.ChangedButton == MouseButton.Right)
				SendMouseCommand("DOWN_RIGHT", e.GetPosition(ScreenImage));

			else if (e.ChangedButton == MouseButton.Middle)
				SendMouseCommand("DOWN_MIDDLE", e.GetPosition(ScreenImage));
		}

		private void Screen_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (stream == null || !stream.CanWrite) return;
			if (isMouseDown)
			{
				if (e.ChangedButton == MouseButton.Left)
					SendMouseCommand("UP_LEFT", e.GetPosition(ScreenImage));

				else if (e.ChangedButton == MouseButton.Right)
					SendMouseCommand("UP_RIGHT", e.GetPosition(ScreenImage));

				else if (e.ChangedButton == MouseButton.Middle)
					SendMouseCommand("UP_MIDDLE", e.GetPosition(ScreenImage));
				isMouseDown = false;
			}
		}

		private void Screen_MouseMove(object sender, MouseEventArgs e)
		{
			if (stream == null || !stream.CanWrite) return;

			if (isMouseDown || true)
			{
				SendMouseCommand("MOVE", e.GetPosition(ScreenImage));
			}
		}

		private void Screen_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (stream == null || !stream.CanWrite) return;
			// Sends the raw wheel delta without a position, e.g. "MOUSE WHEEL 120".
			SendCommand($"MOUSE WHEEL {e.Delta}");
		}
		/// <summary>
		/// A click at (480, 270) in a 960×540 image gives "MOUSE DOWN_LEFT 0.5 0.5";
		/// InvariantCulture keeps a dot as decimal separator under a French culture.
		/// </summary>
		private void SendMouseCommand(string action, Point pos)
		{
			// ratio pour être indépendant de la résolution
			double xRatio = pos.X / ScreenImage.ActualWidth;
			double yRatio = pos.Y / ScreenImage.ActualHeight;

			SendCommand($"MOUSE {action} {xRatio.ToString(System.Globalization.CultureInfo.InvariantCulture)} {yRatio.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (stream != null && stream.CanWrite)
				SendKeyboardCommand("DOWN", e.Key);
		}

		private void Window_KeyUp(object sender, KeyEventArgs e)
		{
			if (stream != null && stream.CanWrite)
				SendKeyboardCommand("UP", e.Key);
		}

		private void SendKeyboardCommand(string action, Key key)
		{
			// The Key enum name is sent as text, e.g. "KEY DOWN A".
			SendCommand($"KEY {action} {key}");
		}

		// Each command goes out as its length, then its UTF-8 bytes; a write that fails ends the session
		private void SendCommand(string command)
		{
			byte[] data = System.Text.Encoding.UTF8.GetBytes(command);
			// For "KEY UP A", 8 bytes, the prefix is 08 00 00 00 on a little-endian machine.
			byte[] size = BitConverter.GetBytes(data.Length);

			try
			{
				stream.Write(size, 0, size.Length);
				stream.Write(data, 0, data.Length);
			}
			catch (IOException)
			{
				StopSharing();
			}
		}

	}

}
