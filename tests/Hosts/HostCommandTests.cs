using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Daldevik.Acad;
using Daldevik.RevitEntryPoint;
using LicenseService;
using MelbeNix.Licensing;
using Xunit;

namespace Daldevik.Tests.Hosts
{
    /// <summary>
    /// The hosts' Help, Mail and License commands, run as the example runs them (Revit:
    /// IExternalCommand.Execute; AutoCAD: the [CommandMethod] methods).
    /// </summary>
    public class HostCommandTests
    {
        // The licence service address Msg reads from Daldevik.dll.config (LicenseServiceUrl): the
        // test output's copy points at a port of the tests' own (Daldevik.Tests.csproj).
        const string ServicePrefix = "http://127.0.0.1:8791/";

        static UIApplication Revit() => new UIApplication(new Autodesk.Revit.ApplicationServices.Application("2024"));

        static Result Run(IExternalCommand command, out string message)
        {
            message = null;
            return command.Execute(new ExternalCommandData(Revit()), ref message, new ElementSet());
        }

        /// <summary>
        /// Runs the commands and returns the targets opened (waiting for count of them). Mono 6.8
        /// opens a URL by running it as a program, from the working directory (cwd/https://host)
        /// or PATH; its xdg-open fallback never runs. So fake programs named like the expected targets stand for the browser and
        /// the mail client, and write down what they were started as. Without them nothing can
        /// open a target (PATH is emptied too).
        /// </summary>
        static List<string> Opened(Action commands, int count, params string[] targets)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string log = Path.Combine(dir, "opened.txt");
            Directory.CreateDirectory(dir);
            foreach (var target in targets)
            {
                string fake = Path.Combine(dir, target.Replace("//", "/"));
                Directory.CreateDirectory(Path.GetDirectoryName(fake));
                File.WriteAllText(fake, "#!/bin/sh\necho \"${0#" + dir + "/}\" >> " + log + "\n");
                Process.Start(new ProcessStartInfo("chmod", "+x \"" + fake + "\"") { UseShellExecute = false }).WaitForExit();
            }
            string cwd = Environment.CurrentDirectory, path = Environment.GetEnvironmentVariable("PATH");
            Environment.CurrentDirectory = dir;
            if (targets.Length == 0)
                Environment.SetEnvironmentVariable("PATH", dir);
            try
            {
                commands();
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Environment.SetEnvironmentVariable("PATH", path);
            }
            for (int i = 0; i < 100 && (File.Exists(log) ? File.ReadAllLines(log).Length : 0) < count; i++)
                Thread.Sleep(50);
            return File.Exists(log) ? File.ReadAllLines(log).ToList() : new List<string>();
        }

        [Fact]
        public void HelpAndMail_OpenTheirTargets()
        {
            var opened = Opened(() =>
            {
                Assert.Equal(Result.Succeeded, Run(new HelpCommand(), out _));
                Assert.Equal(Result.Succeeded, Run(new MailCommand(), out _));
                MyCommands.DaldevikHelp();
                MyCommands.DaldevikMail();
            }, 4, "https://support.vendor.example", "mailto:sales@vendor.example", "https://support.example");

            // Revit Help, AutoCAD MX_HELP, and both Mail commands (the openers run side by side).
            Assert.Equal(new[] { "https://support.example", "https://support.vendor.example", "mailto:sales@vendor.example", "mailto:sales@vendor.example" },
                opened.OrderBy(o => o, StringComparer.Ordinal));
        }

        [Fact]
        public void NothingToOpenTheTarget_RevitReportsFailure_AutoCadHelpThrows_MailIsLogged()
        {
            string message = null;
            var opened = Opened(() =>
            {
                Assert.Equal(Result.Failed, Run(new HelpCommand(), out message));
                Assert.Throws<Win32Exception>(() => MyCommands.DaldevikHelp());
                MyCommands.DaldevikMail();
            }, 0);

            Assert.Empty(opened);
            Assert.Equal("Cannot find the specified file", message);
        }

        static void OnUiThread(Action action)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// License → Msg.ShowLicenseDialog → Licenca.ShowLicensingDialog → LicenseForm: a timer
        /// fills the dialog, clicks Activate, waits for the outcome, reads it and closes the dialog.
        /// </summary>
        [Fact]
        public void LicenceCommand_ActivationIsRefusedByTheService()
        {
            using (var service = new LicenseServer(ServicePrefix, "2.1", "3.2", "4.3", "5.4"))
            {
                string status = null, message = null;
                var result = Result.Failed;
                OnUiThread(() =>
                {
                    int ticks = 0;
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (s, e) =>
                    {
                        var form = System.Windows.Forms.Application.OpenForms.OfType<LicenseForm>().FirstOrDefault();
                        if (form == null)
                            return;
                        var label = form.Controls.OfType<Label>().First(l => l.GetType() == typeof(Label) && !l.AutoSize);
                        if (ticks++ == 0)
                        {
                            var boxes = form.Controls.OfType<TextBox>().ToList();
                            boxes[0].Text = "Ana";
                            boxes[1].Text = "Firm";
                            boxes[2].Text = "ana@example.org";
                            boxes[3].Text = "ABC-123";
                            form.Controls.OfType<Button>().First(b => b.Text == "Activate").PerformClick();
                        }
                        else if (label.Text != "Activating..." || ticks > 200)
                        {
                            status = label.Text;
                            timer.Stop();
                            form.Close();
                        }
                    };
                    timer.Start();
                    result = Run(new LicenceCommand(), out message);
                    timer.Dispose();
                });

                Assert.Equal(Result.Succeeded, result);
                Assert.Equal("Activation refused: no licence can be issued here.", status);
                Assert.Contains("ABC-123", service.LastActivationInput);
                Assert.Contains("Ana;~;Firm;~;ana@example.org", service.LastActivationInput);
                Assert.False(Msg.License);
            }
        }

        [Fact]
        public void LatestVersion_IsTheHostsVersionFromTheService()
        {
            using (new LicenseServer(ServicePrefix, "2.1", "3.2", "4.3", "5.4"))
            {
                Globals.PlatformType = Platform.REVIT;
                Assert.EndsWith("\nLatest version: 2.1", Msg.GetLatestVersion());
                Globals.PlatformType = Platform.ACAD;
                Assert.EndsWith("\nLatest version: 4.3", Msg.GetLatestVersion());
            }
            Assert.EndsWith("\nLatest version: not available", Msg.GetLatestVersion());
        }
    }
}
