using System.Windows.Controls;

namespace Parametrics2
{
    /// <summary>
    /// Box of an IP address of ServerDetailWindow
    /// </summary>
    public class IPControl : TextBox
    {
    }
}
