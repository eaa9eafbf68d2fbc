using System;
using System.Collections.ObjectModel;

namespace Parametrics2
{
    /// <summary>
    /// A display server of the list, first (Server_v1) or second (Server_v2) generation
    /// </summary>
    public abstract class Server : BaseViewModel
    {
        public static ObservableCollection<Server> Servers { get; } = new ObservableCollection<Server>();

        public static Communications Comms { get; set; }

        public string Id { get; set; }

        public abstract string Name { get; set; }

        public abstract string Mode { get; set; }

        public abstract string CurrentIp { get; set; }

        private string _SerialNumber;
        public virtual string SerialNumber
        {
            get => _SerialNumber;
            protected set
            {
                if (string.Equals(_SerialNumber, value))
                    return;
                _SerialNumber = value;
                RaisePropertyChanged(nameof(SerialNumber));
            }
        }

        // Value and text of each mode
        public ObservableCollection<Tuple<string, string>> AvailableModes { get; } = new ObservableCollection<Tuple<string, string>>();
    }
}
