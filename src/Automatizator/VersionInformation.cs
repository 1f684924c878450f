/*
 * Exposes the assembly name and fixed revision constants, and joins them into two display strings.
 */
using System.Reflection;
namespace Automatizator
{
    public static class VersionInformation
    {
        public static readonly string AssemblyName = typeof(VersionInformation).Assembly.GetName().Name;
        /// <summary>
        /// Produces, for example, "&lt;name&gt; rev. 1.0.0.12411 (1.0.0.12411) D". AssemblyName is
        /// read once by reflection.
        /// </summary>
        public static string FullVersionInfo => AssemblyName + " rev. " + AssemblyVersion + " (" + AssemblyFileVersion + ") " + ReleaseType;
        /// <summary>
        /// There is no space before ReleaseType, so the result is "&lt;name&gt; 1.0.0.12411D".
        /// </summary>
        public static string MojeVersionInfo => AssemblyName + " " + AssemblyFileVersion + ReleaseType;
        public const string WCREV = "12411";
        public const string MajorVersion = "1.0";
        public const string MinorVersion = "0.12411";
        public const string AssemblyFileVersion = "1.0.0.12411";
        public const string AssemblyVersion = "1.0.0.12411";
        public const string WCDATE = "2022/06/29 23:02:19";
        public const string WCBUILD = "2022/06/29 23:02:52";
        public const string ReleaseType = "D";
    }
}
