using System.Reflection;

namespace Melmevo.Core
{
    /// <summary>
    /// Version and copyright text of an assembly.
    /// </summary>
    public static class AssemblyInformation
    {
        /// <summary>
        /// The assembly's version, e.g. "3.0.0.0".
        /// </summary>
        public static string Version(Assembly assembly)
        {
            return assembly?.GetName().Version?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// The assembly's copyright text.
        /// </summary>
        public static string Copyright(Assembly assembly)
        {
            return assembly?.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty;
        }
    }

    /// <summary>
    /// The company and title of an assembly, used to name the program's folders.
    /// </summary>
    public class AssemblyInfo
    {
        public AssemblyInfo(Assembly assembly)
        {
            this.Company = assembly?.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;
            this.Title = assembly?.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? assembly?.GetName().Name ?? string.Empty;
        }

        public string Company { get; }

        public string Title { get; }
    }
}
