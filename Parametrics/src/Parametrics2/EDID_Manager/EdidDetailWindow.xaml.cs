/*
 * Shows one EDID in its own window, titled from its manufacturer and monitor names and bound to
 * the EDID as data context.
 */
using System.Windows;
using Parametrics.EDID;

namespace Parametrics2
{
    /// <summary>
    /// Interaction logic for EdidDetailWindow.xaml
    /// </summary>
    public partial class EdidDetailWindow : Window
    {
        public EdidDetailWindow(EDID edid)
        {
            InitializeComponent();
            Title = edid.ManufacturerName + " " + edid.MonitorName;
            this.DataContext = edid;
        }
    }
}
