namespace Cysaren.Utils
{
    using System;
    using System.Linq;

    /// <summary>
    /// Parameters of the command line
    /// </summary>
    public static class CommandLineParser
    {
        /// <summary>
        /// Gets a value indicating whether /install is given
        /// </summary>
        public static bool IsInstallParam
        {
            get { return HasParam("/install"); }
        }

        /// <summary>
        /// Gets a value indicating whether /uninstall is given
        /// </summary>
        public static bool IsUninstallParam
        {
            get { return HasParam("/uninstall"); }
        }

        private static bool HasParam(string pParam)
        {
            return Environment.GetCommandLineArgs().Skip(1).Any(arg => string.Equals(arg, pParam, StringComparison.OrdinalIgnoreCase));
        }
    }
}
