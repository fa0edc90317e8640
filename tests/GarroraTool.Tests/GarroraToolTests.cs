/*
 * Runs GarroraTool.exe under mono as a child process, with MONO_REGISTRY_PATH pointed at a
 * temporary folder. The SystemGUID it writes is then read back through
 * CertificationRegistryLocalMachine. xUnit makes a new instance for each test, and each instance
 * creates its own folder and deletes it in Dispose, so every test starts with an empty registry.
 * The tests cover SETSYSTEMGUID, SETSYSTEMGUIDIFBLANK, and the exit codes for an unknown command
 * and for no command.
 */
using System;
using System.Diagnostics;
using System.IO;
using Core.Certification.Registry;
using Xunit;

namespace GarroraTool.Tests
{
    /// <summary>
    /// Runs the built GarroraTool.exe as its own process, with Mono's registry pointed at a temp
    /// folder, and reads the machine's GUID back through CertificationRegistryLocalMachine.
    /// </summary>
    public class GarroraToolTests : IDisposable
    {
        /// <summary>
        /// The GUID in the folder name keeps concurrent runs from sharing a registry.
        /// </summary>
        private readonly string _registry = Path.Combine(Path.GetTempPath(), "garroratool-tests-" + Guid.NewGuid().ToString("N"));

        public GarroraToolTests()
        {
            Directory.CreateDirectory(_registry);
        }

        public void Dispose()
        {
            Directory.Delete(_registry, true);
        }

        [Fact]
        public void SetSystemGuid_WritesANewGuidEachRun()
        {
            Assert.Equal(0, Run("SETSYSTEMGUID"));
            string first = ReadSystemGuid();
            Assert.True(Guid.TryParse(first, out _), "not a GUID: '" + first + "'");

            Assert.Equal(0, Run("SETSYSTEMGUID"));
            string second = ReadSystemGuid();
            Assert.True(Guid.TryParse(second, out _));
            // Each SETSYSTEMGUID run must replace the value, so two runs in a row give different
            // GUIDs.
            Assert.NotEqual(first, second);
        }

        [Fact]
        public void SetSystemGuidIfBlank_WritesWhereBlankAndKeepsAnExistingOne()
        {
            Assert.Equal(0, Run("SETSYSTEMGUIDIFBLANK"));
            string written = ReadSystemGuid();
            Assert.True(Guid.TryParse(written, out _), "not a GUID: '" + written + "'");

            Assert.Equal(0, Run("SETSYSTEMGUIDIFBLANK"));
            // The second SETSYSTEMGUIDIFBLANK run still exits 0 but leaves the first GUID in
            // place.
            Assert.Equal(written, ReadSystemGuid());
        }

        [Fact]
        public void UnknownCommand_ExitsTwoAndNoArgumentExitsOne()
        {
            Assert.Equal(2, Run("NOSUCHCOMMAND"));
            Assert.Equal(1, Run(""));
            Assert.Equal("", ReadSystemGuid());
        }

        private int Run(string arguments)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GarroraTool.exe");
            // The exe path is quoted so a base folder with spaces stays one argument. The
            // arguments are appended unquoted, so Run("") passes no command at all.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // This variable is set only in the child's environment. ReadSystemGuid sets the same
            // path in this process separately.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = _registry;
            using (Process process = Process.Start(start))
            {
                // Reading both redirected streams to the end before WaitForExit stops the child
                // from stalling on a full output pipe.
                process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Mono keeps registry keys it has read in memory for the life of an AppDomain, so each
        /// read is made in a new one, after the tool's process has written the value.
        /// </summary>
        private string ReadSystemGuid()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", _registry);
            // The new domain reuses the current setup information so that it can load the test's
            // assemblies.
            AppDomain domain = AppDomain.CreateDomain("registry-read", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // ReadInDomain runs inside the new domain and stores the GUID with SetData.
                // GetData carries that string back across the domain boundary.
                domain.DoCallBack(ReadInDomain);
                return (string)domain.GetData("SystemGUID");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void ReadInDomain()
        {
            AppDomain.CurrentDomain.SetData("SystemGUID", new CertificationRegistryLocalMachine().SystemGUID);
        }
    }
}
