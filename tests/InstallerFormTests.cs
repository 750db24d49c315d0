/*
 * Runs the installer form against a throwaway home folder. The constructor points the per-user
 * data and desktop variables at that folder, and Dispose removes the folder and the per-user
 * uninstall key. Controls are found by type and position, so the tests expect one panel of option
 * check boxes, one picture box, one button, and a status label that is the form's last label.
 * ClickInstall drives an install and captures the message box that ends it. The Extract test calls
 * a private static method through reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public sealed class InstallerFormTests : IDisposable
{
    private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Scythe";
    /// <summary>
    /// A random name under the temp path, so each test instance works in its own folder.
    /// </summary>
    private readonly string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly string appDir;

    public InstallerFormTests()
    {
        // Under Mono these move LocalApplicationData and the desktop into a temp folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
        Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", home);
        // The tests require the InstallLocation registry value to equal this exact path.
        appDir = Path.Combine(home, "Programs", "Scythe");
        Directory.CreateDirectory(home);
    }

    public void Dispose()
    {
        // Passing false stops the call from throwing when the key is absent, as after tests that
        // never complete an install.
        Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
        Directory.Delete(home, true);
    }

    [Fact]
    public void SetupOpensWithBothShortcutsTickedAndItsLogo()
    {
        using (InstallerForm form = new InstallerForm())
        {
            form.Show();
            Assert.Equal("Scythe Setup", form.Text);
            Assert.Equal(new[] { true, true }, Options(form).Select(option => option.Checked));
            Assert.NotNull(form.Controls.OfType<PictureBox>().Single().Image);
        }
    }

    [Fact]
    public void InstallPutsThePayloadInPlaceListsTheAppAndCloses()
    {
        // An empty file at the desktop shortcut path; a successful install must remove it.
        string oldShortcut = Path.Combine(home, "Scythe.lnk");
        File.WriteAllText(oldShortcut, "");
        InstallerForm form = new InstallerForm();
        // Taken before the click, because by the end the form is disposed and the label can only
        // be read through this reference.
        Label status = form.Controls.OfType<Label>().Last();

        // A caption equal to the form title shows that the installer's message box appeared and
        // the timer closed it.
        Assert.Equal(form.Text, ClickInstall(form));

        Assert.Equal("Installation complete.", status.Text);
        Assert.True(form.IsDisposed);
        Assert.False(File.Exists(oldShortcut));
        string[] files = { "Scythe.exe", "Scythe.ps1", "Uninstall.cmd", "Scythe.ico", "Scythe-logo.png", "youtube.png", "hover.wav", "click.wav", "startup.wav", "whoosh.wav", "catalog/Utilla.dll", "catalog/Utilla.png" };
        Assert.All(files, file => Assert.True(File.Exists(Path.Combine(appDir, file)), file));
        // Checks the installed executable byte for byte against the embedded Scythe.App resource.
        using (Stream app = typeof(InstallerForm).Assembly.GetManifestResourceStream("Scythe.App"))
        using (MemoryStream bytes = new MemoryStream())
        {
            app.CopyTo(bytes);
            Assert.Equal(bytes.ToArray(), File.ReadAllBytes(Path.Combine(appDir, "Scythe.exe")));
        }
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UninstallKey))
        {
            Assert.Equal("Scythe", key.GetValue("DisplayName"));
            Assert.Equal("1.4.4", key.GetValue("DisplayVersion"));
            Assert.Equal("Scythe", key.GetValue("Publisher"));
            Assert.Equal(appDir, key.GetValue("InstallLocation"));
            Assert.Equal("\"" + Path.Combine(appDir, "Uninstall.cmd") + "\"", key.GetValue("UninstallString"));
            foreach (string name in new[] { "NoModify", "NoRepair" })
            {
                Assert.Equal(RegistryValueKind.DWord, key.GetValueKind(name));
                // DWord values come back as a boxed int, so they compare equal to the literal 1.
                Assert.Equal(1, key.GetValue(name));
            }
        }
    }

    [Fact]
    public void AFailedInstallSaysSoAndEnablesInstallAgain()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(appDir));
        // A plain file sitting at the install folder's path blocks creating that folder, which
        // forces the install to fail.
        File.WriteAllText(appDir, "");
        using (InstallerForm form = new InstallerForm())
        {
            Label status = form.Controls.OfType<Label>().Last();

            Assert.Equal(form.Text, ClickInstall(form));

            Assert.Equal("Installation failed.", status.Text);
            // Unlike a success, a failure leaves the form open, with the single button usable
            // again.
            Assert.True(form.Controls.OfType<Button>().Single().Enabled);
        }
    }

    [Fact]
    public void AMissingPayloadLeavesTheInstalledFileAsItWas()
    {
        string installed = Path.Combine(home, "Scythe.exe");
        File.WriteAllText(installed, "installed");
        // Invoke wraps anything Extract throws in a TargetInvocationException, so the real error
        // is checked as the inner exception.
        MethodInfo extract = typeof(InstallerForm).GetMethod("Extract", BindingFlags.NonPublic | BindingFlags.Static);

        Exception error = Assert.Throws<TargetInvocationException>(() => extract.Invoke(null, new object[] { "Scythe.Missing", installed }));

        Assert.IsType<InvalidOperationException>(error.InnerException);
        // The earlier file content must survive, so a missing resource has to fail before the
        // target is overwritten.
        Assert.Equal("installed", File.ReadAllText(installed));
    }

    private static CheckBox[] Options(Form form)
    {
        // Single() fails the test if the form holds more or fewer than one panel.
        return form.Controls.OfType<Panel>().Single().Controls.OfType<CheckBox>().ToArray();
    }

    // Shows the form, unticks both shortcut options (they need the Windows shell) and clicks
    // Install; a timer closes the message box that follows and its caption is returned.
    private static string ClickInstall(InstallerForm form)
    {
        form.Show();
        foreach (CheckBox option in Options(form)) option.Checked = false;
        string caption = null;
        // A Windows Forms timer ticks only while messages are pumped, such as by a modal box shown
        // during the click.
        using (Timer timer = new Timer { Interval = 100 })
        {
            timer.Tick += (sender, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open != form);
                // Ticks that happen before the box opens find only the form and wait for the next
                // tick.
                if (box == null) return;
                caption = box.Text;
                box.Close();
            };
            timer.Start();
            form.Controls.OfType<Button>().Single().PerformClick();
        }
        // Stays null if no other form opened before the click returned.
        return caption;
    }
}
