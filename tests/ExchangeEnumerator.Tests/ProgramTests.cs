/*
 * Runs the program as a separate process with the install or uninstall switch and checks its
 * printed output against the program's own resource strings. Run starts the assembly directly, or
 * through the mono launcher when the tests run on Mono, and requires a zero exit code either way.
 */
namespace ExchangeEnumerator.Tests
{
    using System;
    using System.Diagnostics;
    using System.Resources;

    using Xunit;

    /// <summary>
    /// Registration for COM from the command line
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Reads the same resource strings the program prints, so the expected text follows any
        /// change to them.
        /// </summary>
        private static readonly ResourceManager Messages = new ResourceManager("ExchangeEnumeratorProgram.Resources.Resource", typeof(ExchangeEnumeratorProgram.Program).Assembly);

        private static string Run(string pArguments)
        {
            string exe = typeof(ExchangeEnumeratorProgram.Program).Assembly.Location;
            bool mono = Type.GetType("Mono.Runtime") != null;
            // Under Mono the launcher gets the quoted assembly path ahead of the switches.
            var start = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : string.Empty) + pArguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(start))
            {
                // Output is read to the end before waiting, so a full output pipe cannot stall the
                // child process.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output.Trim();
            }
        }

        [Fact]
        public void InstallPrintsTheOutcomeOfTheRegistration()
        {
            // Either message passes, since registration may succeed or fail on the test machine,
            // but the exit code must still be zero.
            Assert.Contains(Run("/install"), new[] { Messages.GetString("SuccessfullyRegistered"), Messages.GetString("RegistrationFailed") });
        }

        [Fact]
        public void UninstallReportsNothing()
        {
            Assert.Equal(string.Empty, Run("/uninstall"));
        }
    }
}
