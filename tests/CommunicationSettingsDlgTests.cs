/*
 * Tests the settings dialog by showing it modally and running each test's steps from a WinForms
 * timer inside the dialog's own message loop. Private controls and methods are reached by
 * reflection. The tests check what ends up in the XML store file in the base directory, and that
 * file is removed before and after every test. The last test calls the device store directly to
 * check that it replaces entries by address and adds new ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using SELLELOR.Applications.CommunicationSettings.GUI;
using SELLELOR.Data.DeviceInfoData;
using SELLELOR.Data.DeviceInfoData.ValueObject;
using Xunit;

// The dialogs share one message loop and the tests one store file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CommunicationSettingsDlgTests : IDisposable
{
    /// <summary>
    /// This must be the same path that DeviceInfoData writes to, or the tests would check a
    /// different file.
    /// </summary>
    static readonly string StorePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceInfoData.xml");

    /// <summary>
    /// xUnit makes a new instance for each test, so this clears leftovers from an earlier run or a
    /// failed test before the test starts; xUnit calls Dispose again after the test.
    /// </summary>
    public CommunicationSettingsDlgTests() { Dispose(); }

    public void Dispose()
    {
        // One test puts a directory at the store path to make writing fail, and File.Delete cannot
        // remove a directory; File.Delete does not throw when no file is there.
        if (Directory.Exists(StorePath)) Directory.Delete(StorePath);
        File.Delete(StorePath);
    }

    /// <summary>
    /// The password is always "secret", so tests can check that it passes through unchanged when
    /// only other fields are edited.
    /// </summary>
    static DeviceSettingsValue Device(string ip, string user, DeviceSettingsValue.AUTHENTICATION_TYPE type = DeviceSettingsValue.AUTHENTICATION_TYPE.eLOCAL, DeviceSettingsValue.COMMUNICATION_METHOD method = DeviceSettingsValue.COMMUNICATION_METHOD.eHTTP)
    {
        DeviceSettingsValue device = new DeviceSettingsValue { IPAddress = ip, ModelName = "ModelA", CommunicationMethod = method };
        device.CommunicationData.strUserName = user;
        device.CommunicationData.strPassword = "secret";
        device.CommunicationData.authtype = type;
        return device;
    }

    static T Field<T>(CommunicationSettingsDlg dlg, string name)
    {
        // When a control is renamed, GetField returns null and GetValue then throws, so the tests
        // fail here.
        return (T)typeof(CommunicationSettingsDlg).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg);
    }

    static void PressKey(CommunicationSettingsDlg dlg, Keys key)
    {
        // ProcessDialogKey is protected; calling it sends Enter or Escape through Form's own key
        // handling, as a real key press would.
        typeof(Form).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, new object[] { key });
    }

    // Shows the dialog as a caller does and runs the user's steps one by one from its message
    // loop, then closes it; fails when the dialog closed before the last step.
    static DialogResult ShowDialog(CommunicationSettingsDlg dlg, params Action[] steps)
    {
        Queue<Action> queue = new Queue<Action>(steps);
        using (Timer timer = new Timer { Interval = 50 })
        {
            timer.Tick += (sender, e) =>
            {
                // The timer is stopped while a step runs because a step may open a nested modal
                // loop, such as a message box, in which the timer would fire again.
                timer.Stop();
                // When the queue is empty, this tick closes the dialog and ShowDialog returns; if
                // a step closed the dialog earlier, the remaining steps stay queued and the
                // Assert.Empty below fails.
                if (queue.Count == 0) { dlg.Close(); return; }
                queue.Dequeue()();
                timer.Start();
            };
            timer.Start();
            DialogResult result = dlg.ShowDialog();
            Assert.Empty(queue);
            return result;
        }
    }

    static List<DeviceSettingsValue> Stored()
    {
        using (FileStream stream = File.OpenRead(StorePath))
        {
            // This reads the file again with a separate serializer, so a test sees what was
            // written to disk; it throws if the file is missing.
            return (List<DeviceSettingsValue>)new XmlSerializer(typeof(List<DeviceSettingsValue>)).Deserialize(stream);
        }
    }

    [Fact]
    public void Open_ShowsTheDevicesSettings()
    {
        // No dialog is shown here: the constructor alone must fill the controls, with eDEV
        // selecting the on-device radio button and eHTTPS checking the SSL box.
        using (CommunicationSettingsDlg dlg = new CommunicationSettingsDlg(Device("10.0.0.1", "admin", DeviceSettingsValue.AUTHENTICATION_TYPE.eDEV, DeviceSettingsValue.COMMUNICATION_METHOD.eHTTPS)))
        {
            Assert.Equal("admin", Field<TextBox>(dlg, "textBox_username").Text);
            Assert.Equal("secret", Field<TextBox>(dlg, "textBox_pwd").Text);
            Assert.True(Field<RadioButton>(dlg, "radioButton_UserSettingOnTheDevice").Checked);
            Assert.False(Field<RadioButton>(dlg, "radioButton_UserLocalAuthentication").Checked);
            Assert.True(Field<CheckBox>(dlg, "checkBox_SSLSettings").Checked);
            // Device sets only ModelName, so the dialog is expected to copy it into BaseModelName.
            Assert.Equal("ModelA", dlg.m_deviceValue.BaseModelName);
            Assert.Equal("OK", Field<Button>(dlg, "btn_Okay").Text);
        }
    }

    [Fact]
    public void Open_WidensTheFormForALongTitle()
    {
        using (CommunicationSettingsDlg dlg = new CommunicationSettingsDlg(new DeviceSettingsValue()))
        {
            int width = dlg.Width;
            dlg.Text = new string('W', 80);
            // Resize_Dialog is called directly because the form is never shown; an 80-character
            // title must widen the form and keep Cancel 95 pixels from the right edge.
            typeof(CommunicationSettingsDlg).GetMethod("Resize_Dialog", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, null);
            Assert.True(dlg.Width > width);
            Assert.Equal(dlg.Width - 95, Field<Button>(dlg, "btn_Cancel").Left);
        }
    }

    [Fact]
    public void Enter_StoresTheSettingsAndClosesWithOK()
    {
        using (CommunicationSettingsDlg dlg = new CommunicationSettingsDlg(Device("10.0.0.1", "admin")))
        {
            DialogResult result = ShowDialog(dlg, () =>
            {
                Field<TextBox>(dlg, "textBox_username").Text = "bob@example";
                Field<RadioButton>(dlg, "radioButton_UserSettingOnTheDevice").Checked = true;
                Field<CheckBox>(dlg, "checkBox_SSLSettings").Checked = true;
                // All three edits are made and then Enter is pressed in a single step, so OK and
                // the saved values come from one keypress.
                PressKey(dlg, Keys.Enter);
            });

            Assert.Equal(DialogResult.OK, result);
            DeviceSettingsValue stored = Assert.Single(Stored());
            Assert.Equal("10.0.0.1", stored.IPAddress);
            Assert.Equal("bob@example", stored.CommunicationData.strUserName);
            Assert.Equal("secret", stored.CommunicationData.strPassword);
            Assert.Equal(DeviceSettingsValue.AUTHENTICATION_TYPE.eDEV, stored.CommunicationData.authtype);
            Assert.Equal(DeviceSettingsValue.COMMUNICATION_METHOD.eHTTPS, stored.CommunicationMethod);
        }
    }

    [Fact]
    public void Ok_WithAnInvalidName_SetsTheErrorAndStaysOpen()
    {
        using (CommunicationSettingsDlg dlg = new CommunicationSettingsDlg(Device("10.0.0.1", "admin")))
        {
            ShowDialog(dlg, () =>
            {
                // A 65-character name is expected to be rejected; the second step runs only if the
                // dialog is still open and checks that OK set no result.
                Field<TextBox>(dlg, "textBox_username").Text = new string('a', 65);
                Field<Button>(dlg, "btn_Okay").PerformClick();
            }, () => Assert.Equal(DialogResult.None, dlg.DialogResult));

            Assert.Equal(CommunicationSettingsDlg.resmgr.GetString("IDS_Input_value"), Field<ErrorProvider>(dlg, "errorProvider1").GetError(Field<Label>(dlg, "label_username")));
            Assert.False(File.Exists(StorePath));
            // The rejected name never reaches the device object, and no store file is created.
            Assert.Equal("admin", dlg.m_deviceValue.CommunicationData.strUserName);
        }
    }

    [Fact]
    public void Escape_ClosesWithCancelAndStoresNothing()
    {
        using (CommunicationSettingsDlg dlg = new CommunicationSettingsDlg(Device("10.0.0.1", "admin")))
        {
            DialogResult result = ShowDialog(dlg, () =>
            {
                Field<TextBox>(dlg, "textBox_username").Text = "bob";
                PressKey(dlg, Keys.Escape);
            });

            Assert.Equal(DialogResult.Cancel, result);
            Assert.False(File.Exists(StorePath));
            Assert.Equal("admin", dlg.m_deviceValue.CommunicationData.strUserName);
        }
    }

    [Fact]
    public void Ok_WhenTheStoreCannotBeWritten_ShowsTheMessageAndStaysOpen()
    {
        using (CommunicationSettingsDlg dlg = new CommunicationSettingsDlg(Device("10.0.0.1", "admin")))
        {
            // Shown once more after a save, as a caller may keep the dialog.
            Assert.Equal(DialogResult.OK, ShowDialog(dlg, () => Field<Button>(dlg, "btn_Okay").PerformClick()));
            // File.Exists is false for a directory, so the store skips reading and then fails at
            // File.Create, which makes it return false.
            File.Delete(StorePath);
            Directory.CreateDirectory(StorePath);
            List<string> messages = new List<string>();
            // PerformClick blocks inside the message box's modal loop, so this timer ticks there
            // and closes the first open form that is not the dialog.
            Timer closer = new Timer { Interval = 100 };
            // Closes the message box that the failed save opens.
            closer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form != dlg)
                    {
                        messages.Add(form.Text);
                        form.Close();
                        break;
                    }
                }
            };
            DialogResult result = ShowDialog(dlg, () =>
            {
                closer.Start();
                Field<Button>(dlg, "btn_Okay").PerformClick();
                closer.Stop();
            }, () =>
            {
                // After exactly one message, the directory is removed and a second OK must then
                // save and close the dialog.
                Assert.Equal(DialogResult.None, dlg.DialogResult);
                Assert.Single(messages);
                Directory.Delete(StorePath);
                Field<Button>(dlg, "btn_Okay").PerformClick();
            });

            Assert.Equal(DialogResult.OK, result);
            // The first save's file was deleted, so the one stored entry comes from the final OK.
            Assert.Single(Stored());
        }
    }

    [Fact]
    public void Typing_CutsTheUserNameBeforeTheCaretAndDropsNulFromThePassword()
    {
        using (CommunicationSettingsDlg dlg = new CommunicationSettingsDlg(new DeviceSettingsValue()))
        {
            TextBox userName = Field<TextBox>(dlg, "textBox_username");
            userName.Text = "ab";
            userName.SelectionStart = 1;
            // 193 double-byte characters pasted between a and b make 388 Shift-JIS bytes.
            userName.SelectedText = new string('\u3042', 193);
            // The pasted characters that fall after the cut are dropped and the "b" after the
            // caret is kept: 1 + 191×2 + 1 = 384 Shift-JIS bytes remain.
            Assert.Equal("a" + new string('\u3042', 191) + "b", userName.Text);

            TextBox password = Field<TextBox>(dlg, "textBox_pwd");
            // Mono's TextBox itself keeps nothing from a U+0000 on.
            password.Text = "pw\u0000";
            Assert.Equal("pw", password.Text);
        }
    }

    // The device store's own rules; Ok_WhenTheStoreCannotBeWritten covers its false return.

    [Fact]
    public void Update_ReplacesTheSameAddressAndAddsAnother()
    {
        // Each call reads the whole file and writes it back, so the three calls build on each
        // other's results.
        DeviceInfoData store = new DeviceInfoData();
        Assert.True(store.UpdateDeviceInfoData(Device("10.0.0.1", "first")));
        Assert.True(store.UpdateDeviceInfoData(Device("10.0.0.2", "other")));
        Assert.True(store.UpdateDeviceInfoData(Device("10.0.0.1", "second")));

        List<DeviceSettingsValue> stored = Stored();
        Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, stored.ConvertAll(device => device.IPAddress));
        Assert.Equal(new[] { "second", "other" }, stored.ConvertAll(device => device.CommunicationData.strUserName));
    }
}
