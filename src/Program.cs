/*
 * A borderless Windows Forms window asks for an install folder and three options, then writes an
 * embedded launcher executable, its icon and an updater.ini into that folder. It can also create
 * desktop and Start Menu shortcuts and start the launcher before closing. The progress bar moves
 * to 30, 70 and 100 as each stage is reached. An exception before the close re-enables the inputs
 * and reports the message instead. Program.Main runs the form on an STA thread, which Windows
 * Forms and the COM shell object used for shortcuts expect.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace QuaveDor
{
    public class SetupForm : Form
    {
        /// <summary>
        /// Shared palette for the background, accent text, the install button and the translucent
        /// border drawn in OnPaint.
        /// </summary>
        private static readonly Color ColorBg = Color.FromArgb(12, 6, 2);
        private static readonly Color ColorGold = Color.FromArgb(246, 194, 15);
        private static readonly Color ColorGoldLight = Color.FromArgb(255, 225, 120);

        private TextBox _txtPath;
        private CheckBox _chkDesktop;
        private CheckBox _chkStartMenu;
        private CheckBox _chkLaunchNow;
        private ProgressBar _progressBar;
        private Button _btnInstall;
        private Label _lblStatus;

        // Drag Form support
        private const int WM_NCLBUTTONDOWN = 0xA1;
        /// <summary>
        /// Sending WM_NCLBUTTONDOWN with HT_CAPTION makes Windows treat a click as one on a title
        /// bar, so dragging moves the window even though FormBorderStyle is None.
        /// </summary>
        private const int HT_CAPTION = 0x2;

        /// <summary>
        /// ReleaseCapture drops the mouse capture a control takes on MouseDown, so the synthesized
        /// caption click can start the window's move.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        public SetupForm()
        {
            // Double buffering to avoid flickering
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();
        }

        /// <summary>
        /// Builds every control in code at fixed pixel positions for the 620x390 client area, with
        /// layout suspended until all are added. A missing or unreadable app.ico leaves the default
        /// icon.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            // Form properties
            this.Text = "CalreTor — Instalação do Jogo";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(620, 390);
            this.BackColor = ColorBg;
            this.ForeColor = Color.FromArgb(240, 230, 210);
            this.Font = new Font("Segoe UI", 9.5f, FontStyle.Regular);

            // Try loading local file app.ico
            try
            {
                string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app.ico");
                if (File.Exists(iconPath))
                {
                    Icon = new Icon(iconPath);
                }
            }
            catch { }

            // Header Bar
            Panel headerPanel = new Panel();
            headerPanel.Location = new Point(0, 0);
            headerPanel.Size = new Size(620, 36);
            headerPanel.BackColor = Color.FromArgb(18, 9, 3);
            headerPanel.MouseDown += (s, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    ReleaseCapture();
                    SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
                }
            };

            Label headerLabel = new Label();
            headerLabel.Text = "CALRETOR  •  INSTALADOR OFICIAL";
            headerLabel.Location = new Point(16, 9);
            headerLabel.AutoSize = true;
            headerLabel.Font = new Font("Segoe UI", 8.5f, FontStyle.Bold);
            headerLabel.ForeColor = ColorGold;

            Button closeButton = new Button();
            closeButton.Text = "✕";
            closeButton.Location = new Point(585, 4);
            closeButton.Size = new Size(28, 26);
            closeButton.FlatStyle = FlatStyle.Flat;
            closeButton.ForeColor = Color.FromArgb(180, 160, 140);
            closeButton.BackColor = Color.Transparent;
            closeButton.Cursor = Cursors.Hand;
            closeButton.FlatAppearance.BorderSize = 0;
            closeButton.Click += (s, e) => { this.Close(); };

            headerPanel.Controls.Add(headerLabel);
            headerPanel.Controls.Add(closeButton);

            // Textos principais
            Label titleLabel = new Label();
            titleLabel.Text = "Instalação do CalreTor Interlude";
            titleLabel.Location = new Point(30, 56);
            titleLabel.AutoSize = true;
            titleLabel.Font = new Font("Segoe UI", 16f, FontStyle.Bold);
            titleLabel.ForeColor = Color.White;

            Label descLabel = new Label();
            descLabel.Text = "O instalador preparará a pasta padrão do jogo e o auto-updater oficial.\nOs arquivos do cliente serão baixados e verificados automaticamente.";
            descLabel.Location = new Point(32, 92);
            descLabel.Size = new Size(550, 42);
            descLabel.ForeColor = Color.FromArgb(175, 160, 140);

            // Seleção da pasta
            Label pathLabel = new Label();
            pathLabel.Text = "Pasta de Instalação do Jogo:";
            pathLabel.Location = new Point(32, 145);
            pathLabel.AutoSize = true;
            pathLabel.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            pathLabel.ForeColor = ColorGoldLight;

            string defaultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "CalreTor");
            _txtPath = new TextBox();
            _txtPath.Text = defaultPath;
            _txtPath.Location = new Point(32, 170);
            _txtPath.Size = new Size(460, 26);
            _txtPath.BackColor = Color.FromArgb(24, 13, 5);
            _txtPath.ForeColor = Color.White;
            _txtPath.BorderStyle = BorderStyle.FixedSingle;

            Button browseButton = new Button();
            browseButton.Text = "Procurar...";
            browseButton.Location = new Point(500, 168);
            browseButton.Size = new Size(88, 28);
            browseButton.FlatStyle = FlatStyle.Flat;
            browseButton.ForeColor = ColorGold;
            browseButton.BackColor = Color.FromArgb(32, 18, 7);
            browseButton.Cursor = Cursors.Hand;
            browseButton.FlatAppearance.BorderColor = Color.FromArgb(80, ColorGold);
            browseButton.Click += (s, e) =>
            {
                using (FolderBrowserDialog fbd = new FolderBrowserDialog())
                {
                    fbd.SelectedPath = _txtPath.Text;
                    if (fbd.ShowDialog() == DialogResult.OK)
                    {
                        _txtPath.Text = fbd.SelectedPath;
                    }
                }
            };

            // Checkboxes
            _chkDesktop = new CheckBox();
            _chkDesktop.Text = "Criar atalho na Área de Trabalho (Desktop)";
            _chkDesktop.Location = new Point(32, 215);
            _chkDesktop.AutoSize = true;
            _chkDesktop.Checked = true;
            _chkDesktop.ForeColor = Color.FromArgb(230, 220, 200);

            _chkStartMenu = new CheckBox();
            _chkStartMenu.Text = "Criar atalho no Menu Iniciar";
            _chkStartMenu.Location = new Point(32, 242);
            _chkStartMenu.AutoSize = true;
            _chkStartMenu.Checked = true;
            _chkStartMenu.ForeColor = Color.FromArgb(230, 220, 200);

            _chkLaunchNow = new CheckBox();
            _chkLaunchNow.Text = "Iniciar o Launcher automaticamente após instalar";
            _chkLaunchNow.Location = new Point(32, 269);
            _chkLaunchNow.AutoSize = true;
            _chkLaunchNow.Checked = true;
            _chkLaunchNow.ForeColor = Color.FromArgb(230, 220, 200);

            // Status e Instalação
            _lblStatus = new Label();
            _lblStatus.Text = "Pronto para instalar.";
            _lblStatus.Location = new Point(32, 305);
            _lblStatus.Size = new Size(550, 18);
            _lblStatus.ForeColor = Color.FromArgb(140, 125, 100);

            _progressBar = new ProgressBar();
            _progressBar.Location = new Point(32, 330);
            _progressBar.Size = new Size(390, 36);
            _progressBar.Style = ProgressBarStyle.Continuous;
            _progressBar.Value = 0;

            _btnInstall = new Button();
            _btnInstall.Text = "INSTALAR AGORA";
            _btnInstall.Location = new Point(435, 328);
            _btnInstall.Size = new Size(155, 40);
            _btnInstall.FlatStyle = FlatStyle.Flat;
            _btnInstall.BackColor = ColorGold;
            _btnInstall.ForeColor = Color.FromArgb(20, 10, 2);
            _btnInstall.Font = new Font("Segoe UI", 10.5f, FontStyle.Bold);
            _btnInstall.Cursor = Cursors.Hand;
            _btnInstall.FlatAppearance.BorderSize = 0;
            _btnInstall.Click += BtnInstall_Click;

            // Adicionar controles na Form
            this.Controls.Add(headerPanel);
            this.Controls.Add(titleLabel);
            this.Controls.Add(descLabel);
            this.Controls.Add(pathLabel);
            this.Controls.Add(_txtPath);
            this.Controls.Add(browseButton);
            this.Controls.Add(_chkDesktop);
            this.Controls.Add(_chkStartMenu);
            this.Controls.Add(_chkLaunchNow);
            this.Controls.Add(_lblStatus);
            this.Controls.Add(_progressBar);
            this.Controls.Add(_btnInstall);

            // Drag form anywhere
            this.MouseDown += (s, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    ReleaseCapture();
                    SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
                }
            };

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The base paints the background first, then a 1-pixel gold border at alpha 80 is drawn on
        /// top.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen borderPen = new Pen(Color.FromArgb(80, ColorGold), 1))
            {
                // DrawRectangle with a 1-pixel pen covers one extra pixel right and below, so a
                // 620-wide form uses width 619 to keep the edge at x 619.
                e.Graphics.DrawRectangle(borderPen, 0, 0, this.Width - 1, this.Height - 1);
            }
        }

        private void BtnInstall_Click(object sender, EventArgs e)
        {
            // Trim turns an all-space entry into an empty string, so it is rejected too; no other
            // check is made on the path before writing.
            string installPath = _txtPath.Text.Trim();
            if (string.IsNullOrEmpty(installPath))
            {
                MessageBox.Show(this, "Escolha uma pasta válida.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Disabling the button and path box keeps a second click from starting another install
            // while this handler runs synchronously on the UI thread.
            _btnInstall.Enabled = false;
            _txtPath.Enabled = false;
            _lblStatus.Text = "Criando pastas e instalando launcher...";
            _progressBar.Value = 30;

            try
            {
                // CreateDirectory also creates missing parent folders. Under Program Files it can
                // throw without elevation, which the catch below reports with the Administrator
                // hint.
                if (!Directory.Exists(installPath))
                {
                    Directory.CreateDirectory(installPath);
                }

                string launcherExePath = Path.Combine(installPath, "CalreTorUpdater.exe");
                string appIconPath = Path.Combine(installPath, "app.ico");
                string launcherIniPath = Path.Combine(installPath, "updater.ini");

                // Escreve o embutido
                byte[] exeBytes = Convert.FromBase64String(PayloadData.LauncherExeBase64);
                // WriteAllBytes overwrites existing files, so reinstalling into the same folder
                // replaces the launcher and icon.
                File.WriteAllBytes(launcherExePath, exeBytes);

                byte[] iconBytes = Convert.FromBase64String(PayloadData.AppIconBase64);
                File.WriteAllBytes(appIconPath, iconBytes);

                // Configura updater.ini
                string iniContent = "[Updater]\r\nurl=https://updates.example/\r\n";
                // The ini is written in full each time with a fixed Updater section, replacing any
                // earlier settings.
                File.WriteAllText(launcherIniPath, iniContent);

                _progressBar.Value = 70;
                _lblStatus.Text = "Configurando atalhos...";

                // Atalhos
                if (_chkDesktop.Checked)
                {
                    string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    string shortcutDesktopLnk = Path.Combine(desktopPath, "CalreTor.lnk");
                    // CreateShortcut swallows its own errors, so a shortcut that cannot be made
                    // does not stop the install or show an error.
                    CreateShortcut(launcherExePath, shortcutDesktopLnk, "Jogar Lineage II — CalreTor", appIconPath);
                }

                if (_chkStartMenu.Checked)
                {
                    string programsPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                    string l2Folder = Path.Combine(programsPath, "CalreTor");
                    if (!Directory.Exists(l2Folder))
                    {
                        Directory.CreateDirectory(l2Folder);
                    }
                    string shortcutStartLnk = Path.Combine(l2Folder, "CalreTor.lnk");
                    CreateShortcut(launcherExePath, shortcutStartLnk, "Jogar Lineage II — CalreTor", appIconPath);
                }

                _progressBar.Value = 100;
                _lblStatus.Text = "Instalação concluída com sucesso!";

                // The file check skips the launch if the executable is absent.
                if (_chkLaunchNow.Checked && File.Exists(launcherExePath))
                {
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.FileName = launcherExePath;
                    psi.WorkingDirectory = installPath;
                    psi.UseShellExecute = true;
                    // The files are already installed, so an updater that fails to start or whose
                    // prompt is cancelled does not turn the install into a failure.
                    try
                    {
                        Process.Start(psi);
                    }
                    catch { }
                }

                // Closing the only form ends Application.Run and with it the process.
                this.Close();
            }
            catch (Exception ex)
            {
                // Inputs are restored so the user can pick another folder and retry; the progress
                // bar keeps the value it had reached.
                _btnInstall.Enabled = true;
                _txtPath.Enabled = true;
                _lblStatus.Text = "Erro: " + ex.Message;
                MessageBox.Show(this, "Falha na instalação:\n" + ex.Message + "\n\nSe necessário, execute o instalador como Administrador.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Uses late binding through the WScript.Shell ProgID and reflection instead of a compiled
        /// COM reference. A missing target, an unregistered ProgID, a null shortcut object or any
        /// exception all return without a shortcut and without notice.
        /// </summary>
        private static void CreateShortcut(string targetExe, string shortcutPath, string description, string iconPath)
        {
            try
            {
                if (string.IsNullOrEmpty(targetExe) || !File.Exists(targetExe)) return;
                targetExe = Path.GetFullPath(targetExe);
                shortcutPath = Path.GetFullPath(shortcutPath);
                string workingDir = Path.GetDirectoryName(targetExe);

                // Without a usable icon file the target executable serves as the icon source.
                if (string.IsNullOrEmpty(iconPath) || !File.Exists(iconPath))
                    iconPath = targetExe;
                else
                    iconPath = Path.GetFullPath(iconPath);

                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                if (shellType == null) return;

                object shellInstance = Activator.CreateInstance(shellType);
                object shortcutObj = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shellInstance, new object[] { shortcutPath });
                if (shortcutObj == null) return;

                Type shortcutType = shortcutObj.GetType();
                shortcutType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, shortcutObj, new object[] { targetExe });
                shortcutType.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, shortcutObj, new object[] { workingDir });
                shortcutType.InvokeMember("Description", BindingFlags.SetProperty, null, shortcutObj, new object[] { description ?? "CalreTor" });
                // The ",0" suffix selects the first icon resource in the given file.
                shortcutType.InvokeMember("IconLocation", BindingFlags.SetProperty, null, shortcutObj, new object[] { iconPath + ",0" });
                shortcutType.InvokeMember("Save", BindingFlags.InvokeMethod, null, shortcutObj, null);
            }
            catch { }
        }
    }

    static class Program
    {
        /// <summary>
        /// STAThread puts the UI thread in a single-threaded apartment, which the form and the
        /// late-bound shell object run in.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SetupForm());
        }
    }
}
