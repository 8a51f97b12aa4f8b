using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Melmevo.DataTypes;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Steema.TeeChart.Styles;
using ChartPage = Steema.TeeChart.Printing.ChartPage;
using WinChart = Steema.TeeChart.TChart;
using WinControlForm = System.Windows.Forms.Form;

namespace CircuitTools
{
    /// <summary>
    /// A data structure holding information about data channels in a FileData object.
    /// </summary>
    public class GraphRun
    {
        /// <summary>
        /// The length is read from the Constants application resource each time a GraphRun is
        /// built; every slot starts null.
        /// </summary>
        public FastLine[] Channels = new FastLine[((Constants)System.Windows.Application.Current.Resources["Constants"]).MaxChannels];
    }
}
