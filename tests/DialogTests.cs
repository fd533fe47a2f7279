/*
 * Tests the two startup dialogs and the resource texts. Resource strings and a VHD type name are
 * compared with fixed English texts. Both forms are walked recursively to check that every control
 * has a size and every button and label has text. The licence form's agree button must follow its
 * radio buttons, and a full registration box must move focus to the next box. Controls are looked
 * up by name in the form's Controls collection, so renaming any of them breaks these tests.
 */
using System.Reflection;
using System.Windows.Forms;
using Dravario;
using Dravario.Security;
using Xunit;

public class DialogTests
{
    [Fact]
    public void TextsComeFromTheResources()
    {
        Assert.Equal("Select a directory.", Resource.backup_msg_select_directory);
        Assert.Equal("Only one DravaRio can run at a time.", Resource.init_msg_only_one_dravario_run);
        Assert.Equal("Registration failed: the server did not respond.", Resource.GetString("init_msg_register_server_noresponse"));
        Assert.Equal("Folder", Utility.ImDisk_GetVHDType(new VirtualHardware { ImageFileType = VirtualImageFileType.IMAGE_FOLDER }));
        // An unknown resource key gives null rather than throwing.
        Assert.Null(Resource.GetString("no_such_key"));
    }

    [Fact]
    public void BothDialogsAreLaidOut()
    {
        foreach (Form form in new Form[] { new LicenseFrm(), new RegistFrm() })
        {
            using (form)
            {
                Assert.False(string.IsNullOrEmpty(form.Text));
                Assert.True(form.ClientSize.Width > 200 && form.ClientSize.Height > 100);
                AssertLaidOut(form.Controls);
            }
        }
        using (RegistFrm reg = new RegistFrm())
        {
            // A registration code box takes at most five characters, the same length at which the
            // focus test expects txt_reg1 to hand focus on.
            Assert.Equal(5, ((TextBox)reg.Controls["txt_reg4"]).MaxLength);
        }
    }

    private static void AssertLaidOut(Control.ControlCollection controls)
    {
        foreach (Control c in controls)
        {
            Assert.True(c.Width > 0 && c.Height > 0, c.Name + " has no size");
            // ButtonBase covers buttons, check boxes and radio buttons, so each of them must have
            // text as well.
            if (c is ButtonBase || c is Label)
            {
                Assert.False(string.IsNullOrEmpty(c.Text), c.Name + " has no text");
            }
            // The recursion reaches controls nested inside containers, not only those at the
            // form's top level.
            AssertLaidOut(c.Controls);
        }
    }

    [Fact]
    public void AgreeIsEnabledOnlyWhileAgreeIsChosen()
    {
        using (LicenseFrm form = new LicenseFrm())
        {
            // Showing the form raises its Load event, so any setup done there has run before
            // agree.Enabled is read.
            form.Show();
            Button agree = (Button)form.Controls["btn_agree"];
            Assert.False(agree.Enabled);

            ((RadioButton)form.Controls["radio_agree"]).Checked = true;
            Assert.True(agree.Enabled);
            ((RadioButton)form.Controls["radio_disagree"]).Checked = true;
            Assert.False(agree.Enabled);

            ((RadioButton)form.Controls["radio_agree"]).Checked = true;
            // PerformClick clicks only a button that can be selected, so the agree button must be
            // enabled and visible at this point.
            agree.PerformClick();
            Assert.Equal(DialogResult.OK, form.DialogResult);
        }
        using (LicenseFrm form = new LicenseFrm())
        {
            form.Show();
            ((Button)form.Controls["btn_disagree"]).PerformClick();
            Assert.Equal(DialogResult.Cancel, form.DialogResult);
        }
    }

    [Fact]
    public void FullCodeBoxPassesFocusOn()
    {
        using (RegistFrm form = new RegistFrm())
        {
            form.Show();
            // DoEvents lets the shown form process its pending messages, so Focus and Focused
            // behave as they would in a real window.
            Application.DoEvents();
            TextBox first = (TextBox)form.Controls["txt_reg1"];
            TextBox second = (TextBox)form.Controls["txt_reg2"];
            first.Focus();

            first.Text = "ABCD";
            // Setting Text raises no key events, so the key release is raised by hand to run the
            // form's length check; four characters must leave focus where it is.
            KeyUp(first, Keys.D);
            Assert.True(first.Focused);

            first.Text = "ABCDE";
            KeyUp(first, Keys.E);
            Assert.True(second.Focused);
        }
    }

    private static void KeyUp(Control c, Keys key)
    {
        // OnKeyUp is protected, so it is invoked through reflection; it raises KeyUp as a real key
        // release would.
        typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(c, new object[] { new KeyEventArgs(key) });
    }
}
