using System.Linq;
using System.Windows.Forms;
using Xunit;

public sealed class InstallerFormTests
{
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

    private static CheckBox[] Options(Form form)
    {
        return form.Controls.OfType<Panel>().Single().Controls.OfType<CheckBox>().ToArray();
    }
}
