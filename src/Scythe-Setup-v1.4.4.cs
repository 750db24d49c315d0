/*
 * Installs a program for the current Windows user from a dialog. The form shows a logo, two
 * shortcut check boxes and an install button. A click copies embedded resources into a folder
 * under the user's local application data, then creates or removes shortcuts to match the check
 * boxes. It then writes an uninstall entry under the current user's registry hive, closes the
 * dialog and launches the installed program. An exception at any step stops the rest, shows its
 * message and re-enables the button so the user can retry.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

internal sealed class InstallerForm : Form
{
    /// <summary>
    /// Both boxes start checked; their state is read only when Install is clicked, so each click
    /// applies whatever the user has set at that moment.
    /// </summary>
    private readonly CheckBox desktop = new CheckBox();
    private readonly CheckBox startMenu = new CheckBox();
    private readonly Button install = new Button();
    private readonly Label status = new Label();

    public InstallerForm()
    {
        Text = "Scythe Setup";
        // Controls are placed at fixed pixel positions in this 440-wide client area; for example,
        // the 370-wide panel and button at x=35 leave 35 pixels on each side (35+370+35=440).
        ClientSize = new Size(440, 590);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(8, 8, 9);
        ForeColor = Color.White;
        Font = new Font("Segoe UI", 10F);

        PictureBox logo = new PictureBox();
        logo.Image = LoadLogo(); logo.SizeMode = PictureBoxSizeMode.Zoom; logo.Size = new Size(190, 190); logo.Location = new Point(125, 25); logo.BackColor = Color.Black;
        Label title = new Label(); title.Text = "scythe"; title.Font = new Font("Segoe UI Semibold", 24F); title.TextAlign = ContentAlignment.MiddleCenter; title.Size = new Size(440, 42); title.Location = new Point(0, 218);
        Label subtitle = new Label(); subtitle.Text = "Gorilla Tag mod manager"; subtitle.ForeColor = Color.FromArgb(132, 138, 148); subtitle.TextAlign = ContentAlignment.MiddleCenter; subtitle.Size = new Size(440, 24); subtitle.Location = new Point(0, 260);
        Panel options = new Panel(); options.BackColor = Color.FromArgb(20, 21, 24); options.Size = new Size(370, 126); options.Location = new Point(35, 310);
        Label optionsHeading = new Label(); optionsHeading.Text = "OPTIONS"; optionsHeading.Font = new Font("Segoe UI Semibold", 9F); optionsHeading.ForeColor = Color.FromArgb(126, 132, 142); optionsHeading.AutoSize = true; optionsHeading.Location = new Point(18, 15);
        desktop.Text = "Create a desktop shortcut"; desktop.Checked = true; desktop.AutoSize = true; desktop.Location = new Point(20, 49); desktop.FlatStyle = FlatStyle.Flat;
        startMenu.Text = "Create a Start Menu shortcut"; startMenu.Checked = true; startMenu.AutoSize = true; startMenu.Location = new Point(20, 82); startMenu.FlatStyle = FlatStyle.Flat;
        options.Controls.AddRange(new Control[] { optionsHeading, desktop, startMenu });
        install.Text = "Install Scythe"; install.Size = new Size(370, 50); install.Location = new Point(35, 497); install.BackColor = Color.White; install.ForeColor = Color.Black; install.Font = new Font("Segoe UI Semibold", 10.5F); install.FlatStyle = FlatStyle.Flat; install.FlatAppearance.BorderSize = 0; install.Click += InstallClick;
        // The status label sits between the options panel, which ends at 310+126=436, and the
        // button at 497; InstallClick rewrites its text to report progress and outcome.
        status.Text = "Installs for your Windows account · No administrator required"; status.ForeColor = Color.FromArgb(102, 108, 118); status.TextAlign = ContentAlignment.MiddleCenter; status.AutoSize = false; status.Size = new Size(370, 32); status.Location = new Point(35, 452);
        Controls.AddRange(new Control[] { logo, title, subtitle, options, status, install });
    }

    /// <summary>
    /// Returns null when the resource is absent, so the PictureBox stays empty instead of the form
    /// failing. The image is copied into a new Bitmap so the result does not depend on the stream,
    /// which is disposed when the method returns.
    /// </summary>
    private static Image LoadLogo()
    {
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Scythe.InstallerLogo"))
        {
            if (stream == null) return null;
            using (Image image = Image.FromStream(stream)) return new Bitmap(image);
        }
    }

    private void InstallClick(object sender, EventArgs e)
    {
        // Disabling the button blocks a second click while the synchronous install runs, and
        // DoEvents lets the disabled state and new status text paint before the copying occupies
        // the UI thread.
        install.Enabled = false;
        status.Text = "Installing…";
        Application.DoEvents();
        try
        {
            // A per-user location, so no elevation is needed. Each Extract below overwrites an
            // existing file of the same name, so running setup again replaces the installed files
            // in place.
            string appDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Scythe");
            Directory.CreateDirectory(appDir);
            Extract("Scythe.App", Path.Combine(appDir, "Scythe.exe"));
            Extract("Scythe.Script", Path.Combine(appDir, "Scythe.ps1"));
            Extract("Scythe.Uninstall", Path.Combine(appDir, "Uninstall.cmd"));
            Extract("Scythe.Icon", Path.Combine(appDir, "Scythe.ico"));
            Extract("Scythe.Logo", Path.Combine(appDir, "Scythe-logo.png"));
            Extract("Scythe.YouTube", Path.Combine(appDir, "youtube.png"));
            Extract("Scythe.HoverSound", Path.Combine(appDir, "hover.wav"));
            Extract("Scythe.ClickSound", Path.Combine(appDir, "click.wav"));
            Extract("Scythe.StartupSound", Path.Combine(appDir, "startup.wav"));
            Extract("Scythe.WhooshSound", Path.Combine(appDir, "whoosh.wav"));
            // No separate step creates the catalog subfolder because Extract creates each
            // destination's parent directory.
            Extract("Scythe.UtillaDll", Path.Combine(appDir, "catalog", "Utilla.dll"));
            Extract("Scythe.UtillaImage", Path.Combine(appDir, "catalog", "Utilla.png"));

            string desktopShortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Scythe.lnk");
            string startDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Scythe");
            string startShortcut = Path.Combine(startDirectory, "Scythe.lnk");
            // An unchecked box deletes an existing shortcut, so reinstalling with a box cleared
            // removes the shortcut an earlier install made.
            SetShortcut(desktopShortcut, desktop.Checked, appDir);
            // The Start Menu folder is created before SetShortcut so the shortcut has a folder to
            // be saved into.
            if (startMenu.Checked) Directory.CreateDirectory(startDirectory);
            SetShortcut(startShortcut, startMenu.Checked, appDir);
            // With the Start Menu option off, the folder is removed only when it is empty, so
            // anything else placed there is left alone.
            if (!startMenu.Checked && Directory.Exists(startDirectory) && Directory.GetFileSystemEntries(startDirectory).Length == 0) Directory.Delete(startDirectory);
            // CreateSubKey opens the key when it already exists, so a reinstall overwrites these
            // values. The entry lives under the current user, matching the per-user install
            // folder. UninstallString is wrapped in quotes because the path may contain spaces.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Scythe"))
            {
                key.SetValue("DisplayName", "Scythe");
                key.SetValue("DisplayVersion", "1.4.4");
                key.SetValue("Publisher", "Scythe");
                key.SetValue("InstallLocation", appDir);
                key.SetValue("UninstallString", "\"" + Path.Combine(appDir, "Uninstall.cmd") + "\"");
                // A DWORD of 1 for both values tells the Windows programs list to offer only
                // uninstall, without modify or repair.
                key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            }
            status.Text = "Installation complete.";
            MessageBox.Show("Scythe was installed successfully.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
            Process.Start(Path.Combine(appDir, "Scythe.exe"));
        }
        catch (Exception ex)
        {
            // Files, shortcuts and registry values written before the failure stay in place; a
            // retry overwrites them.
            status.Text = "Installation failed.";
            MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            install.Enabled = true;
        }
    }

    /// <summary>
    /// Creates the destination's parent directory first, then copies the resource stream into a
    /// file that File.Create creates or truncates.
    /// </summary>
    private static void Extract(string resource, string destination)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(destination));
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
        {
            // A missing resource aborts the whole install through the catch in InstallClick, which
            // reports it and re-enables the button for another try; the file in place stays as it was.
            if (stream == null) throw new InvalidOperationException("Installer payload is missing: " + resource);
            using (FileStream output = File.Create(destination)) stream.CopyTo(output);
        }
    }

    /// <summary>
    /// When create is false it only deletes an existing shortcut, and a missing one is not an
    /// error. Otherwise it late-binds to the WScript.Shell COM object through dynamic to write a
    /// shortcut to Scythe.exe, with the install folder as working directory and the extracted icon.
    /// The COM objects are released explicitly after Save; an exception before that goes to
    /// InstallClick's catch.
    /// </summary>
    private static void SetShortcut(string path, bool create, string appDir)
    {
        if (!create)
        {
            if (File.Exists(path)) File.Delete(path);
            return;
        }
        Type shellType = Type.GetTypeFromProgID("WScript.Shell");
        dynamic shell = Activator.CreateInstance(shellType);
        dynamic shortcut = shell.CreateShortcut(path);
        shortcut.TargetPath = Path.Combine(appDir, "Scythe.exe");
        shortcut.WorkingDirectory = appDir;
        shortcut.Description = "Scythe";
        shortcut.IconLocation = Path.Combine(appDir, "Scythe.ico");
        shortcut.Save();
        Marshal.FinalReleaseComObject(shortcut);
        Marshal.FinalReleaseComObject(shell);
    }
}

internal static class InstallerProgram
{
    /// <summary>
    /// Windows Forms requires a single-threaded apartment on its UI thread, and the shortcut COM
    /// objects are created on this same thread.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new InstallerForm());
    }
}
