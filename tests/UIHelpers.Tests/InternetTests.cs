/*
 * Runs the command-line proxy switch and the main screen's update check against local test
 * services and checks the text each one reports. Proxy tests call Support.Uiu5 with an
 * address:port:user:password argument and read its output. Update tests build a release container,
 * point the default web proxy and the UIU_SAS_UIU variable at it, and capture the first final
 * progress message from Controller.Instance. The last two tests drive the real main screen and
 * menu on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using UIHelpers.Controls;
using Xunit;

namespace UIHelpers.Tests
{
    /// <summary>The proxy switch and the update check, against the stand-in internet and update server.</summary>
    public class InternetTests
    {
        /// <summary>
        /// Each test gets its own temporary folder, because xUnit creates a new instance of the
        /// class for every test.
        /// </summary>
        private readonly string folder = Support.TempDir();

        [Fact]
        public void ProxySwitchConnectsThroughTheStandInAndMasksThePassword()
        {
            // The port is the text after the last colon of ProxyUrl. The user and password fields
            // are left empty, which gives the trailing "::".
            string port = Support.ProxyUrl.Split(':').Last();
            string output = Support.Uiu5(folder, "-proxy", "127.0.0.1:" + port + "::");

            Assert.Contains("Address:\t127.0.0.1", output);
            Assert.Contains("Port:\t\t" + port, output);
            Assert.Contains("Connected successfully.", output);
        }

        [Fact]
        public void ProxySwitchSendsTheCredentialsTheProxyAsksFor()
        {
            const string port = "18181";
            string state = Support.TempDir();
            // The proxy gets its own state folder, with the CA certificate and key copied in from
            // the shared run folder.
            File.Copy(Path.Combine(Support.Root, "stubs/internet/run/ca.pem"), Path.Combine(state, "ca.pem"));
            File.Copy(Path.Combine(Support.Root, "stubs/internet/run/ca.key"), Path.Combine(state, "ca.key"));
            using (Process proxy = Process.Start("python3", string.Join(" ", Path.Combine(Support.Root, "stubs/internet/proxy.py"), port, state, "--auth", "alice:pw1")))
            {
                try
                {
                    // Polls until a TCP connect to the port succeeds, so the switch is never run
                    // before the proxy is listening. The attempt is bounded by the 20 passed to
                    // PumpUntil.
                    Assert.True(Support.PumpUntil(() =>
                    {
                        try { using (new System.Net.Sockets.TcpClient("127.0.0.1", int.Parse(port))) return true; }
                        catch (System.Net.Sockets.SocketException) { return false; }
                    }, 20), "the proxy did not start");
                    // The correct credentials must connect, and the password may appear only as
                    // asterisks. The wrong password must then produce the failure line.
                    string good = Support.Uiu5(folder, "-proxy", "127.0.0.1:" + port + ":alice:pw1");
                    Assert.Contains("Password:\t********", good);
                    Assert.DoesNotContain("pw1", good);
                    Assert.Contains("Connected successfully.", good);
                    Assert.Contains("Connection failed: ", Support.Uiu5(folder, "-proxy", "127.0.0.1:" + port + ":alice:wrong"));
                }
                finally
                {
                    // Killing the proxy in finally stops it from outliving a failed assertion and
                    // holding the port.
                    proxy.Kill();
                }
            }
        }

        [Fact]
        public void ProxySwitchClearsWithFourColonsAndReportsABadPort()
        {
            string cleared = Support.Uiu5(folder, "-proxy", "::::");
            // Four colons clear every field, so the Address line is printed with nothing after the
            // tab. Stripping carriage returns lets the check work with either line ending.
            Assert.Contains("Address:\t\n", cleared.Replace("\r", ""));
            Assert.Contains("Connection failed: ", cleared);

            // "http" is not a number, so the failure message carries the integer parse error text.
            Assert.Contains("Connection failed: Input string was not in a correct format", Support.Uiu5(folder, "-proxy", "127.0.0.1:http::"));
        }

        /// <summary>Shows the main screen with the proxy and update container given, and returns the update check's message.</summary>
        private static string UpdateCheckMessage(string proxy, string sas)
        {
            string result = null;
            // Every WebRequest without its own proxy now goes through this proxy, so one argument
            // can make the internet reachable or not.
            WebRequest.DefaultWebProxy = new WebProxy(proxy);
            Environment.SetEnvironmentVariable("UIU_SAS_UIU", sas);
            BigBang.Delegates.ProgressChangedDelegate handler = (current, total, indeterminate, message) =>
            {
                // Only the final outcome is kept: messages naming UIU 5, or those starting with
                // "Unable". Intermediate progress text is ignored.
                if (message.Contains("UIU 5") || message.StartsWith("Unable"))
                    result = message;
            };
            // The handler is removed in finally, so a later test cannot receive a result from this
            // one.
            Controller.Instance.ProgressChanged += handler;
            try
            {
                Support.OnUiThread(() =>
                {
                    using (var form = new Form())
                    {
                        form.Controls.Add(new MainControl());
                        form.Show();
                        // The form is disposed only after a result arrives, so the check runs
                        // while the screen is shown.
                        Assert.True(Support.PumpUntil(() => result != null), "no update check result");
                    }
                });
            }
            finally
            {
                Controller.Instance.ProgressChanged -= handler;
            }
            return result;
        }

        private static Tuple<string, string, byte[]> Release(string version, byte[] content) => Tuple.Create("Stable/UIU5-" + version + ".exe", version, content);

        private static byte[] ThisBuild => File.ReadAllBytes(Controller.Instance.ExecutionPath);

        [Fact]
        public void UpdateCheckReportsUpToDateForThisBuild()
        {
            string sas = Support.UpdateContainer(Release(Controller.Instance.Version, ThisBuild), Release("0.9.0.0", new byte[] { 1 }));

            Assert.Equal("The UIU 5 is up to date. (Version " + new Version(Controller.Instance.Version).ToString(3) + ")", UpdateCheckMessage(Support.ProxyUrl, sas));
        }

        [Fact]
        public void UpdateCheckReportsTheNewestVersionOfTheChannel()
        {
            string sas = Support.UpdateContainer(Release("99.1.0.0", new byte[] { 1 }), Release("99.2.0.1", new byte[] { 2 }), Tuple.Create("Beta/UIU5-99.3.0.0.exe", "99.3.0.0", new byte[] { 3 }));

            Assert.Equal("An upgrade for UIU 5 is available. (Version 99.2.0.1)", UpdateCheckMessage(Support.ProxyUrl, sas));
        }

        [Fact]
        public void UpdateCheckReportsANewerRevisionOfTheSameVersion()
        {
            // Same version as this build but different bytes is reported as a newer revision, not
            // as up to date.
            string sas = Support.UpdateContainer(Release(Controller.Instance.Version, new byte[] { 1, 2, 3 }));

            Assert.StartsWith("A newer revision of UIU 5 is available.", UpdateCheckMessage(Support.ProxyUrl, sas));
        }

        [Fact]
        public void UpdateCheckReportsNoInternetOrAnUnreachableUpdateServer()
        {
            string sas = Support.UpdateContainer(Release("99.0.0.0", new byte[] { 1 }));

            Assert.Equal("Unable to check for updates: An internet connection is not available.", UpdateCheckMessage("http://127.0.0.1:9", sas));
            // The proxy works here, but changing the container's port makes the update server
            // itself unreachable. This gives the second message, distinct from the no-internet
            // one.
            Assert.Equal("Unable to reach the update server. Please check the internet connection.", UpdateCheckMessage(Support.ProxyUrl, sas.Replace(":10000/", ":9/")));
        }

        [Fact]
        public void MainScreenShowsItsTextAndPictureAndItsLinksReachTheBrowser()
        {
            string log = Path.Combine(Path.GetTempPath(), "xdg-open.log");
            // The log is deleted first, so only lines written by this test's two clicks are
            // counted.
            File.Delete(log);
            Support.OnUiThread(() =>
            {
                using (var form = new Form())
                {
                    var main = new MainControl();
                    form.Controls.Add(main);
                    form.Show();
                    Assert.StartsWith("Welcome to the Universal Imaging Utility.", Support.Field<Label>(main, "label2").Text);
                    Assert.NotNull(Support.Field<PictureBox>(main, "pictureBox1").Image);
                    // The private link handlers are invoked by reflection with a null sender and
                    // null arguments.
                    foreach (string link in new[] { "linkLabelUIU5UserGuide_LinkClicked", "linkLabelSupport_LinkClicked" })
                        typeof(MainControl).GetMethod(link, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(main, new object[] { null, null });
                }
            });

            Assert.True(Support.PumpUntil(() => File.Exists(log) && File.ReadAllLines(log).Length == 2, 10));
            // The two URLs can be logged in either order, so they are sorted before comparing.
            Assert.Equal(new[] { "https://www.vendor.example/Support", "https://www.vendor.example/User-Guides/UIU-5-User-Guide" }, File.ReadAllLines(log).OrderBy(url => url));
        }

        [Fact]
        public void CheckForUpdatesStopsAtTheLicenseCheck()
        {
            var seen = new List<string>();
            bool menuEnabled = false;
            Support.OnUiThread(() =>
            {
                MenuStrip menu = Support.Field<MenuStrip>(Support.MainWindow(), "menu");
                // A Windows Forms timer ticks on the UI thread while PerformClick's dialog is
                // open, and it closes that dialog.
                var timer = new Timer { Interval = 200 };
                timer.Tick += (sender, e) =>
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Universal Imaging Utility").ToList())
                    {
                        seen.Add(open.Text);
                        open.Close();
                    }
                };
                timer.Start();
                menu.Items[2].PerformClick();
                timer.Stop();
                Application.DoEvents();
                menuEnabled = menu.Enabled;
            });

            // Exactly one window with that title was closed. Afterwards the controller must be
            // idle, the menu enabled again, and no UIU5.exe downloaded to the temp folder.
            Assert.Single(seen);
            Assert.False(Controller.Instance.IsBusy);
            Assert.True(menuEnabled);
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "UIU5.exe")));
        }
    }
}
