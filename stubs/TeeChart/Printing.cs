// Stand-in for Steema TeeChart for .NET, not served by any package registry; computes axis ranges, zoom/pan,
// pixel/value conversion, series statistics, cursor and export; drawing is plain.
namespace Steema.TeeChart.Printing
{
    /// <summary>
    /// The page of a printed chart. The program only names it in an alias; printing goes through TChart.Printer.
    /// </summary>
    public class ChartPage
    {
    }
}
