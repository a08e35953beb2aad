/*
 * Tests LoginCustomAction against a local Python stub of the FreeDNS API. The Install helper
 * starts the stub, reads its port from its first output line, points apiurl at it, and runs
 * Install. The tests then check the config file beside the dummy executable.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace LoginCustomAction.Tests
{
    public class LoginCustomActionTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty temporary
        /// directory.
        /// </summary>
        private readonly string path = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        [Fact]
        public void CalculateSHA1GivesUpperCaseHex()
        {
            // SHA-1 of "abc" is a standard test vector; the expected form is uppercase hex without
            // separators.
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", new LoginCustomAction().CalculateSHA1("abc"));
        }

        [Fact]
        public void InstallWritesTheHostsAndCredentials()
        {
            Install("Secret");
            // The second run writes over the first run's config, which must still read back the
            // same values.
            Install("Secret");
            KeyValueConfigurationCollection settings = ConfigurationManager.OpenExeConfiguration(path + "/FreeDNSUpdateService.exe").AppSettings.Settings;
            Assert.Equal("a.mooo.com;b.mooo.com", settings["Domains"].Value);
            Assert.Equal("bob", settings["FreeDNSUserName"].Value);
            Assert.Equal("Secret", settings["FreeDNSPassword"].Value);
        }

        [Fact]
        public void InstallRefusesAWrongPassword()
        {
            // This password differs only by case from the "Secret" that succeeds in the test
            // above.
            InstallException error = Assert.Throws<InstallException>(() => Install("secret"));
            Assert.Equal("ERROR: Could not authenticate into FreeDNS", error.Message);
            Assert.False(File.Exists(path + "/FreeDNSUpdateService.exe.config"));
        }

        private void Install(string password)
        {
            // OpenExeConfiguration needs the executable file to exist, so an empty one is created.
            File.WriteAllText(path + "/FreeDNSUpdateService.exe", "");
            string stub = AppDomain.CurrentDomain.BaseDirectory + "/../../../../stubs/freedns.py";
            ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + stub + "\" 0 bob:Secret:a.mooo.com,b.mooo.com");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process api = Process.Start(start))
            {
                LoginCustomAction action = new LoginCustomAction();
                action.Context = new InstallContext();
                action.Context.Parameters["username"] = "bob";
                action.Context.Parameters["password"] = password;
                action.Context.Parameters["path"] = path;
                action.Context.Parameters["apiurl"] = "http://127.0.0.1:" + api.StandardOutput.ReadLine() + "/api/";
                try
                {
                    action.Install(new Hashtable());
                }
                finally
                {
                    // Kill runs in finally so the stub stops even when Install throws, and the
                    // exception still reaches Assert.Throws.
                    api.Kill();
                }
            }
        }
    }
}
