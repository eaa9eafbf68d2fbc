using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Parametrics.EDID;

namespace Parametrics2
{
  /// <summary>
  /// One video output of a Server_v2: its emulated and connected EDIDs and its last screenshot.
  /// </summary>
  public class VideoOutput : BaseViewModel
  {
    private readonly Server_v2 _server;
    private EDID _emulatedEdid;
    private EDID _connectedEdid;
    private bool _isLoadingEdid;
    private ImageSource _screenImage;
    private int _screenImageTTL;

    public VideoOutput(string id, Server_v2 server)
    {
      Id = id;
      _server = server;
    }

    public string Id { get; }

    /// <summary>
    /// Emulated EDID; setting it sends it to the server ("" for none).
    /// </summary>
    public EDID EmulatedEdid
    {
      get { return _emulatedEdid; }
      set
      {
        if (_emulatedEdid != value)
        {
          _emulatedEdid = value;
          RaisePropertyChanged("EmulatedEdid");
        }
        IsLoadingEdid = true; // until the server sends this output back
        _server.Write("{\"Parameter\":\"VideoOutput\", \"Id\":" + JsonConvert.ToString(Id) + ", \"EmulatedEdid\":" + JsonConvert.ToString(value?.ToString() ?? "") + "}\r\n");
      }
    }

    public EDID ConnectedEdid
    {
      get { return _connectedEdid; }
      private set
      {
        if (_connectedEdid != value)
        {
          _connectedEdid = value;
          RaisePropertyChanged("ConnectedEdid");
        }
      }
    }

    public bool IsLoadingEdid
    {
      get { return _isLoadingEdid; }
      set
      {
        if (_isLoadingEdid != value)
        {
          _isLoadingEdid = value;
          RaisePropertyChanged("IsLoadingEdid");
        }
      }
    }

    /// <summary>
    /// Last screenshot; it goes when ScreenImageTTL, counted down by the screenshot timer, reaches 0.
    /// </summary>
    public ImageSource ScreenImage
    {
      get { return _screenImage; }
      set
      {
        if (_screenImage != value)
        {
          _screenImage = value;
          RaisePropertyChanged("ScreenImage");
        }
        if (value != null)
          ScreenImageTTL = 3;
      }
    }

    public int ScreenImageTTL
    {
      get { return _screenImageTTL; }
      set
      {
        _screenImageTTL = Math.Max(value, 0);
        RaisePropertyChanged("ScreenImageTTL");
        if (_screenImageTTL == 0)
          ScreenImage = null;
      }
    }

    /// <summary>
    /// Reads a "VideoOutput" message of the server.
    /// </summary>
    public void update(JObject obj)
    {
      string emulated = obj["EmulatedEdid"]?.Value<string>();
      _emulatedEdid = string.IsNullOrEmpty(emulated) ? null : EDID.Parse(emulated);
      RaisePropertyChanged("EmulatedEdid");
      string connected = obj["ConnectedEdid"]?.Value<string>();
      ConnectedEdid = string.IsNullOrEmpty(connected) ? null : EDID.Parse(connected);
      IsLoadingEdid = false;
    }

    public static BitmapImage ConvertBase64ToImage(string b64)
    {
      if (string.IsNullOrEmpty(b64))
        return null;
      var image = new BitmapImage();
      image.BeginInit();
      image.StreamSource = new MemoryStream(Convert.FromBase64String(b64));
      image.CacheOption = BitmapCacheOption.OnLoad;
      image.EndInit();
      image.Freeze(); // made on the TCP thread, shown on the UI thread
      return image;
    }
  }
}
