using System.Windows;

namespace Parametrics2
{
    /// <summary>
    /// DataContext of the server list and of the EDID lists
    /// </summary>
    public class ServerListViewModel
    {
        private readonly Window _window;

        public ServerListViewModel(Window window)
        {
            _window = window;
        }
    }
}
