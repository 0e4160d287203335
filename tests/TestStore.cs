using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// The tests' own Mono certificate store (XDG_CONFIG_HOME): a trusted test CA with its CRL, the
    /// user "Jan Testowy" signed by it and the self-signed "Samodzielny Testowy", both with keys in My.
    /// </summary>
    internal static class TestStore
    {
        internal const string ProviderTypeKey = @"SOFTWARE\Microsoft\Cryptography\Defaults\Provider Types\Type 001";
        internal const string DefaultProvider = "Microsoft Strong Cryptographic Provider";
        internal static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        static TestStore()
        {
            string home = Path.Combine(Path.GetTempPath(), "security-tests-" + Process.GetCurrentProcess().Id);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(home, true);
            Certmgr(home, "-add -c -p test My user.pfx");
            Certmgr(home, "-add -c -p test My self.pfx");
            Certmgr(home, "-add -c Trust ca.cer");
            Directory.CreateDirectory(Path.Combine(home, ".mono", "certs", "CA"));
            File.Copy(Path.Combine(Data, "ca.crl"), Path.Combine(home, ".mono", "certs", "CA", "testowe-ca.crl"));
            SetProvider(DefaultProvider);
        }

        internal static void Ensure()
        {
        }

        private static void Certmgr(string home, string arguments)
        {
            var info = new ProcessStartInfo("certmgr", arguments) { UseShellExecute = false, WorkingDirectory = Data, RedirectStandardOutput = true };
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
            using (Process process = Process.Start(info))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Names the default provider of type 1 in Mono's registry, as the stand-in script does.
        /// </summary>
        internal static void SetProvider(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProviderTypeKey))
                key.SetValue("Name", name);
        }
    }

    /// <summary>
    /// Drives the modal dialogs as a user would: a Windows Forms timer finds the open form and
    /// presses a button on it. Each step handles one form; Seen lists every form it handled.
    /// </summary>
    internal sealed class DialogDriver : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 300 };
        private readonly Queue<KeyValuePair<string, Action<Form>>> steps = new Queue<KeyValuePair<string, Action<Form>>>();
        internal readonly List<string> Seen = new List<string>();
        private int unexpectedTicks;

        internal DialogDriver Then(string formName, string button, Action<Form> before = null)
        {
            return Then(formName, form =>
            {
                before?.Invoke(form);
                ((Button)form.Controls.Find(button, true)[0]).PerformClick();
            });
        }

        internal DialogDriver Then(string formName, Action<Form> action)
        {
            steps.Enqueue(new KeyValuePair<string, Action<Form>>(formName, action));
            return this;
        }

        internal DialogDriver Start()
        {
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (form == null)
                    return;
                if (steps.Count == 0 || steps.Peek().Key != form.Name)
                {
                    // A form no step expects is closed after a while, so that a failing test ends.
                    if (++unexpectedTicks > 50)
                    {
                        Seen.Add("unexpected " + form.Name + ": " + form.Text);
                        form.Close();
                    }
                    return;
                }
                unexpectedTicks = 0;
                Seen.Add(form.Name + ": " + form.Text);
                try
                {
                    steps.Dequeue().Value(form);
                }
                catch (Exception ex)
                {
                    Seen.Add("failed: " + ex.Message);
                    form.Close();
                }
            };
            timer.Start();
            return this;
        }

        internal static void SelectCertificate(Form grid, string commonName)
        {
            var view = (DataGridView)grid.Controls.Find("dataGridView2", true)[0];
            view.ClearSelection();
            view.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == commonName).Selected = true;
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
