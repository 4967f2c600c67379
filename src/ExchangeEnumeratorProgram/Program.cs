/*
 * Registers or unregisters the executing assembly's file depending on command-line switches, and
 * only registration reports its outcome on the console.
 */
namespace ExchangeEnumeratorProgram
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;

    using Cysaren.Enumerators;
    using Cysaren.Enumerators.Exchange;
    using Cysaren.Utils;

    /// <summary>
    /// Program for interoperation
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Main function of Interoperation Program
        /// </summary>
        public static void Main()
        {
            // The two checks are independent, so if both switches are given, registration runs
            // first and unregistration follows.
            if (CommandLineParser.IsInstallParam)
            {
                if (Installation.RegisterAssembly(Assembly.GetExecutingAssembly().Location, true))
                {
                    Console.WriteLine(Resources.Resource.SuccessfullyRegistered);
                }
                else
                {
                    Console.WriteLine(Resources.Resource.RegistrationFailed);
                }
            }

            if (CommandLineParser.IsUninstallParam)
            {
                // No result is read here, so unregistering prints nothing.
                Installation.UnRegisterAssembly(Assembly.GetExecutingAssembly().Location);
            }
        }
    }
}
