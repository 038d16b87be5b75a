/*
 * These tests drive a real SetupForm on screen: they set its private controls by reflection, click
 * install, then check what lands in a fresh temporary folder. Each test gets its own form and
 * folder. The constructor creates the folder, makes it the working directory and shows the form;
 * Dispose closes the form, restores the old directory and deletes the folder with everything in
 * it. A message box from a click blocks PerformClick, so a WinForms timer, which still ticks
 * inside the box's message loop, finds and closes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace QuaveDor.Tests
{
    /// <summary>
    /// Drives the real SetupForm, shown on the display (Xvfb), as a user does.
    /// </summary>
    public class SetupFormTests : IDisposable
    {
        /// <summary>
        /// The GUID gives each test instance its own folder; the name also contains spaces.
        /// </summary>
        private readonly string _tempRoot = Path.Combine(Path.GetTempPath(), "quavedor tests " + Guid.NewGuid().ToString("N"));
        private readonly string _previousDirectory = Environment.CurrentDirectory;
        private readonly SetupForm _form = new SetupForm();

        public SetupFormTests()
        {
            Directory.CreateDirectory(_tempRoot);
            // On Mono the Start-menu folder is "", so its shortcut folder lands in the working directory.
            Environment.CurrentDirectory = _tempRoot;
            _form.Show();
            // Pumps pending window messages so the form finishes showing before a test touches its
            // controls.
            Application.DoEvents();
        }

        public void Dispose()
        {
            _form.Dispose();
            Environment.CurrentDirectory = _previousDirectory;
            Directory.Delete(_tempRoot, true);
        }

        private T Field<T>(string name)
        {
            // Reads a private instance field by name; if the field is renamed, GetField returns
            // null and the GetValue call throws.
            return (T)typeof(SetupForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form);
        }

        private void Install(string path)
        {
            Field<TextBox>("_txtPath").Text = path;
            Field<Button>("_btnInstall").PerformClick();
        }

        // Installs and closes the message box that the click shows; returns its caption.
        private string InstallAndCloseDialog(string path)
        {
            string caption = null;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Any open form other than the one under test is taken to be the dialog.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != _form);
                    if (dialog != null)
                    {
                        // Stopping first keeps a later tick from closing something else.
                        timer.Stop();
                        caption = dialog.Text;
                        dialog.Close();
                    }
                };
                timer.Start();
                Install(path);
            }
            // Stays null if no dialog appeared before Install returned.
            return caption;
        }

        [Fact]
        public void InstallWritesUpdaterIconAndIniThenCloses()
        {
            string installPath = Path.Combine(_tempRoot, "Jogo CalreTor");
            // Unchecked so no updater process starts; the launch test leaves the box as the form
            // sets it.
            Field<CheckBox>("_chkLaunchNow").Checked = false;

            Install(installPath);

            Assert.True(File.Exists(Path.Combine(installPath, "CalreTorUpdater.exe")));
            Assert.True(File.Exists(Path.Combine(installPath, "app.ico")));
            string ini = File.ReadAllText(Path.Combine(installPath, "updater.ini"));
            Assert.Contains("[Updater]", ini);
            Assert.Contains("url=https://updates.example/", ini);
            Assert.Equal(100, Field<ProgressBar>("_progressBar").Value);
            // A successful install is expected to close and dispose the form itself.
            Assert.True(_form.IsDisposed);
        }

        [Fact]
        public void LaunchNowRunsUpdaterInInstallFolder()
        {
            string installPath = Path.Combine(_tempRoot, "Jogo CalreTor");
            string logPath = Path.Combine(installPath, "updater.log");

            Install(installPath);

            string log = "";
            // The updater runs as a separate process, so the log is polled up to 200 times at 100
            // ms, about 20 seconds in all.
            for (int i = 0; i < 200 && !log.Contains("https://updates.example/"); i++)
            {
                Thread.Sleep(100);
                log = File.Exists(logPath) ? File.ReadAllText(logPath) : "";
            }
            Assert.Contains("https://updates.example/", log);
        }

        [Fact]
        public void WhitespacePathWarnsAndCreatesNothing()
        {
            Assert.Equal("Aviso", InstallAndCloseDialog("   "));
            // An empty temporary folder means not even a shortcut folder was created in the
            // working directory.
            Assert.Empty(Directory.GetFileSystemEntries(_tempRoot));
            Assert.True(Field<Button>("_btnInstall").Enabled);
        }

        [Fact]
        public void PathThatIsAFileReportsErrorAndReenablesInputs()
        {
            string filePath = Path.Combine(_tempRoot, "arquivo");
            // A file at the chosen path makes creating the install folder fail.
            File.WriteAllText(filePath, "");

            Assert.Equal("Erro", InstallAndCloseDialog(filePath));
            Assert.StartsWith("Erro: ", Field<Label>("_lblStatus").Text);
            Assert.True(Field<Button>("_btnInstall").Enabled);
            Assert.True(Field<TextBox>("_txtPath").Enabled);
        }

        [Fact]
        public void CloseButtonClosesForm()
        {
            // The close button is looked up by its text inside the form's first child control;
            // Single throws unless exactly one button matches.
            Button closeButton = _form.Controls[0].Controls.OfType<Button>().Single(b => b.Text == "✕");

            closeButton.PerformClick();

            Assert.True(_form.IsDisposed);
        }

        [Fact]
        public void LeftMouseDownOnFormDoesNotThrow()
        {
            // OnMouseDown is protected, so the test reaches it through reflection.
            MethodInfo onMouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);

            onMouseDown.Invoke(_form, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 300, 200, 0) });

            Assert.False(_form.IsDisposed);
        }
    }
}
