// Namespaces that first-commit files import but from which they use nothing.
namespace CircuitTools.Telemetry { }
namespace CircuitTools.ViewModels { }
namespace CircuitTools.Windows { }
namespace CircuitTools.Dashboards { }
namespace Melmevo.DataTypes.Win { }
namespace Melmevo.WPF.Controls.Graphing { }
namespace Melmevo.Video { }
namespace Melmevo.Video.GStreamer { }
namespace Melmevo.Video.GStreamer.Configuration { }
