// Stand-in for Steema TeeChart for .NET, not served by any package registry; computes axis ranges, zoom/pan,
// pixel/value conversion, series statistics, cursor and export; drawing is plain.
namespace Steema.TeeChart.Themes
{
    /// <summary>
    /// Base of the chart themes. The program imports this namespace but uses no theme; this type only makes the
    /// namespace exist.
    /// </summary>
    public abstract class Theme
    {
    }
}
