namespace Cysaren.Utils
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    using Cysaren.Enumerators.Exchange;

    /// <summary>
    /// COM registration of an assembly
    /// </summary>
    public static class Installation
    {
        /// <summary>
        /// Registers the COM classes of an assembly
        /// </summary>
        /// <param name="pPath">Path of the assembly</param>
        /// <param name="pCodeBase">Whether the registry gets the assembly's code base</param>
        /// <returns>true if registered</returns>
        public static bool RegisterAssembly(string pPath, bool pCodeBase)
        {
            try
            {
                return new RegistrationServices().RegisterAssembly(Assembly.LoadFrom(pPath), pCodeBase ? AssemblyRegistrationFlags.SetCodeBase : AssemblyRegistrationFlags.None);
            }
            catch (Exception e)
            {
                Helper.Log("Registration of " + pPath + " failed: " + e);
                return false;
            }
        }

        /// <summary>
        /// Unregisters the COM classes of an assembly
        /// </summary>
        /// <param name="pPath">Path of the assembly</param>
        /// <returns>true if unregistered</returns>
        public static bool UnRegisterAssembly(string pPath)
        {
            try
            {
                return new RegistrationServices().UnregisterAssembly(Assembly.LoadFrom(pPath));
            }
            catch (Exception e)
            {
                Helper.Log("Unregistration of " + pPath + " failed: " + e);
                return false;
            }
        }
    }
}
