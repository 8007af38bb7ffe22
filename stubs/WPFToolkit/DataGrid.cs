// Stand-in for the WPF Toolkit's DataGrid: the toolkit's xmlns and the members the program uses,
// passed on to the DataGrid built into .NET 4.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]

namespace Microsoft.Windows.Controls
{
    public enum DataGridRowDetailsVisibilityMode
    {
        Collapsed = 0,
        VisibleWhenSelected = 2
    }

    public class DataGrid : System.Windows.Controls.DataGrid
    {
        public new DataGridRowDetailsVisibilityMode RowDetailsVisibilityMode
        {
            get { return (DataGridRowDetailsVisibilityMode)base.RowDetailsVisibilityMode; }
            set { base.RowDetailsVisibilityMode = (System.Windows.Controls.DataGridRowDetailsVisibilityMode)value; }
        }
    }
}
