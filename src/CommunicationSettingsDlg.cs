/*
 * Shows and saves a device's login name, password, authentication mode and HTTP/HTTPS choice. The
 * constructor takes a DeviceSettingsValue, fills the controls from it and widens the form if its
 * title would not fit. On OK, the user name is checked first. SetCommunicationData then copies the
 * controls back into m_deviceValue and writes it through DeviceInfoData, and the form's
 * DialogResult is taken from the result that call leaves on btn_Okay. The two TextChanged handlers
 * trim the text boxes while the user types, and F1 or the title-bar help button opens a single
 * help topic.
 */
#region Using directives

using System;
using System.Text.RegularExpressions;
using System.Text;
using SELLELOR.Data.DeviceInfoData;
using log4net;
using System.Reflection;
using System.Windows.Forms;
using System.Resources;
using System.Drawing;

using SELLELOR.Applications.MainDialog;
using SELLELOR.Data.DeviceInfoData.ValueObject;

#endregion

namespace SELLELOR.Applications.CommunicationSettings.GUI
{
	/// <summary>
	/// Dialog for editing the communication settings of a device.
	/// </summary>
	public class CommunicationSettingsDlg : System.Windows.Forms.Form
	{
		/// <summary>
		/// log4net
		/// </summary>
		internal static  log4net.ILog logger = LogManager.GetLogger("SELLELOR.log");

		/// <summary>
		/// StringResources
		/// </summary>
		public static ResourceManager resmgr = new ResourceManager("SELLELOR.Applications.CommunicationSettings.Resources.StringResources", Assembly.GetExecutingAssembly());

		/// <summary>
		/// Settings being edited. The constructor reads them into the controls, and
		/// SetCommunicationData overwrites their communication fields before saving.
		/// </summary>
		public SELLELOR.Data.DeviceInfoData.ValueObject.DeviceSettingsValue m_deviceValue;
		bool error;
		private System.Windows.Forms.TextBox textBox_username;
        private System.Windows.Forms.Label label_username;
        private System.Windows.Forms.Label label_pwd;
        private System.Windows.Forms.TextBox textBox_pwd;
        private System.Windows.Forms.GroupBox groupBox_authModeSwitch;
        private System.Windows.Forms.RadioButton radioButton_UserSettingOnTheDevice;
        private System.Windows.Forms.RadioButton radioButton_UserLocalAuthentication;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.Button btn_Okay;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Created by the designer and then replaced in the constructor. Both instances are added
		/// to components.
		/// </summary>
		private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.Label label_enter;
        private System.Windows.Forms.CheckBox checkBox_SSLSettings;
        private System.Windows.Forms.Label label_sps;
        private Label label3;

        /// <summary>
        /// Constructor
        /// </summary>
        public CommunicationSettingsDlg(SELLELOR.Data.DeviceInfoData.ValueObject.DeviceSettingsValue deviceSettingsValue)
		{
			try
			{
				logger.Debug("CommunicationSettingsDlg : CommunicationSettingsDlg() was called...");

				// InitializeComponent must run first. It creates the controls and applies the
				// resource title that Resize_Dialog measures.
				InitializeComponent();
				Resize_Dialog();

				// Replaces the designer's provider with a CustomErrorProvider registered in
				// components, so Dispose also releases it. The container and the right-to-left
				// setting are assigned to the new instance.
				errorProvider1 = new SELLELOR.Applications.MainDialog.CustomErrorProvider(this.components);
				errorProvider1.ContainerControl = this;
				errorProvider1.RightToLeft = this.RightToLeftLayout;

				m_deviceValue = deviceSettingsValue;

				textBox_username.Text = deviceSettingsValue.CommunicationData.strUserName;
				textBox_pwd.Text = deviceSettingsValue.CommunicationData.strPassword;

                //Make sure we have a baseModelName
                if (m_deviceValue.BaseModelName == null)
                {
                    // A null BaseModelName is filled from ModelName here, so the record saved
                    // later by SetCommunicationData carries one.
                    m_deviceValue.BaseModelName = m_deviceValue.ModelName;
                }

				DeviceSettingsValue.AUTHENTICATION_TYPE authMode = deviceSettingsValue.CommunicationData.authtype;
				// Only eLOCAL selects local authentication. Every other value shows the
				// device-setting option, overriding the designer's default of local
				// authentication.
				switch (authMode)
				{
					case DeviceSettingsValue.AUTHENTICATION_TYPE.eLOCAL:
						radioButton_UserLocalAuthentication.Checked = true;
						break;

					default:
						radioButton_UserSettingOnTheDevice.Checked = true;
						break;
				}

                DeviceSettingsValue.COMMUNICATION_METHOD communicationMethod = m_deviceValue.CommunicationMethod;
                // Only eHTTPS ticks the box. Saving maps an unticked box to eHTTP, so any other
                // method the device had becomes eHTTP once OK succeeds.
                switch (communicationMethod)
                {
                    case DeviceSettingsValue.COMMUNICATION_METHOD.eHTTPS:
                        checkBox_SSLSettings.Checked = true;
                        break;

                    default:
                        checkBox_SSLSettings.Checked = false;
                        break;
                }

                logger.Debug("CommunicationSettingsDlg : CommunicationSettingsDlg() Finish");
			}
			catch (System.Exception ex)
			{
				// An exception while filling the controls is logged and reported. The dialog is
				// still built, with whatever was filled in before the failure.
				logger.Error("CommunicationSettingsDlg : CommunicationSettingsDlg(): IPAddress = "+m_deviceValue.IPAddress+"ModelName = "+m_deviceValue.ModelName +"ex.message = "+ex.Message);
				MessageBox.Show(this, resmgr.GetString("IDS_INSTALL_REASON_UNKNOWN"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Stores the entered communication settings of the device
		/// </summary>
		private void SetCommunicationData()
		{
			try
			{
				logger.Debug("CommunicationSettingsDlg : SetCommunicationData() was called...");

				// The authentication type and communication method are derived from the radio
				// buttons and check box, not from the old values.
				DeviceSettingsValue.CommunicationSettings communicationData;

				// The whole CommunicationData is replaced below, so fields not set here keep the
				// defaults of a new object.
				communicationData = new DeviceSettingsValue.CommunicationSettings();

				communicationData.strUserName = textBox_username.Text;
				communicationData.strPassword = textBox_pwd.Text;

				// If neither radio button is checked, authtype keeps the default of the new
				// object.
				if (radioButton_UserLocalAuthentication.Checked == true)
				{
                    communicationData.authtype = DeviceSettingsValue.AUTHENTICATION_TYPE.eLOCAL;
				}
				else if (radioButton_UserSettingOnTheDevice.Checked == true)
				{
                    communicationData.authtype = DeviceSettingsValue.AUTHENTICATION_TYPE.eDEV;
				}

				m_deviceValue.CommunicationData = communicationData;

                if (checkBox_SSLSettings.Checked == true)
                {
                    m_deviceValue.CommunicationMethod = DeviceSettingsValue.COMMUNICATION_METHOD.eHTTPS;
                }
                else
                {
                    m_deviceValue.CommunicationMethod = DeviceSettingsValue.COMMUNICATION_METHOD.eHTTP;
                }
                                
				//It update device info data to storage.
				SELLELOR.Data.DeviceInfoData.DeviceInfoData deviceInfo;
				deviceInfo = new SELLELOR.Data.DeviceInfoData.DeviceInfoData();
                // UpdateDeviceInfoData returning false means the record could not be stored. That
                // path shows an access error and leaves the dialog open.
                if (false == deviceInfo.UpdateDeviceInfoData(m_deviceValue))
                {
                    logger.Error("CommunicationSettingsDlg : SetCommunicationData(): IPAddress = " + m_deviceValue.IPAddress + "ModelName = " + m_deviceValue.ModelName);
                    MessageBox.Show(this, resmgr.GetString("exc_cannot_access_data"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    // Clears the button's result after a failed save, so button_OK_Click leaves
                    // the dialog open; the line after this block sets it to OK on success.
                    btn_Okay.DialogResult = DialogResult.None;
                    return;
                }

                btn_Okay.DialogResult = DialogResult.OK;

				logger.Debug("CommunicationSettingsDlg : CommunicationSettingsDlg() Finish");
			}
			catch (System.Exception ex)
			{
				// An exception skips both assignments to btn_Okay.DialogResult. It stays None, its
				// designer default that button_OK_Click restores after every click, so the dialog
				// remains open.
				logger.Error("CommunicationSettingsDlg : SetCommunicationData(): IPAddress = "+m_deviceValue.IPAddress+"ModelName = "+m_deviceValue.ModelName+"ex.message = "+ex.Message);
				MessageBox.Show(this, resmgr.GetString("IDS_INSTALL_REASON_UNKNOWN"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Runs for clicks on btn_Okay and, because it is the AcceptButton, for Enter. A name that
		/// fails the pattern gets an error icon beside its label and keeps the form open. Otherwise
		/// the icon is cleared and the settings are saved.
		/// </summary>
		private void button_OK_Click(object sender, System.EventArgs e)
		{
            // The name part may hold up to 64 characters other than U+0000, line feed and '@',
            // optionally followed by '@' and up to 256 characters in the range U+0020 to U+007E.
            // The text is lower-cased only for this check; the name is stored as typed.
            Regex r = new Regex("^[\u0001-\u0009\u000B-\u003F\u0041-\u07FF\u0800-\uFFFF]{0,64}(@[\u0020-\u003F\u0040-\u007E]{0,256}){0,1}$");

            Match m = r.Match(this.textBox_username.Text.ToLower());
            error = false;
            if (m.Success == false)
            {
                if (this.textBox_username.Text != String.Empty)
                {
                    // NeverBlink alone stops the blinking; a BlinkRate of 0 makes Mono's
                    // ErrorProvider throw from SetError.
                    errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
                    errorProvider1.SetError(this.label_username, resmgr.GetString("IDS_Input_value"));
                    // btn_Okay sets no result of its own (Mono closes a modal form as soon as one
                    // is set), so the form stays open with no result while the error shows.
                    DialogResult = DialogResult.None;
                    return;
                }
            }
            error = false;
            // An empty message removes any error icon left by an earlier failed check.
            errorProvider1.SetError(this.label_username, "");
			
			SetCommunicationData();

            // OK once the settings are stored; None after a failed save keeps the dialog open.
            // The button's result is cleared again, so a later ShowDialog starts with none (Mono
            // would close the dialog on its next click before the checks).
            DialogResult = btn_Okay.DialogResult;
            btn_Okay.DialogResult = DialogResult.None;
        }

        private void textBox_UserName_Validated(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Caps the user name at 385 bytes when encoded as Shift-JIS. The handler detaches itself
        /// while it edits Text, so its own changes do not re-enter it, and reattaches at the end.
        /// </summary>
        private void textBox_UserName_TextChanged(object sender, System.EventArgs e)
        {
            ((TextBox)sender).TextChanged -= new EventHandler(textBox_UserName_TextChanged);
            Encoding enc = Encoding.GetEncoding("shift-jis");
            while (385 < enc.GetByteCount(((TextBox)sender).Text))
            {
                // Each pass deletes the character just before the caret, or the first character
                // when the caret is at 0, and puts the caret there. Example: with the caret at the
                // end of 390 single-byte characters, five passes remove the last five.
                int selectionIndex = ((TextBox)sender).SelectionStart - 1;
                if (selectionIndex < 0)
                {
                    selectionIndex = 0;
                }
                ((TextBox)sender).Text = ((TextBox)sender).Text.Remove(selectionIndex, 1);
                ((TextBox)sender).SelectionStart = selectionIndex;
            }
            ((TextBox)sender).TextChanged += new EventHandler(textBox_UserName_TextChanged);
        }
        
		      
        #region Description
        /// <summary>
        /// When button_help is pushed, it shows help.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        #endregion
        private void button_Help_Click(object sender, System.EventArgs e) 
        {
            showHELP();
        }


        #region Description
        /// <summary>
        /// When help was held down, it is outputted help.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">A KeyEventArgs that contains the event data. </param>
        #endregion
        private void CommunicationSettingsDlg_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so F1 reaches this handler whichever control has focus.
            if (e.KeyCode == Keys.F1)
            {
                showHELP();
            }
        }


        #region Description
        /// <summary>
        /// The help is outputted.
        /// </summary>
        #endregion
        private void showHELP()
        {
            try
            {
                // The help file path is the application's base directory joined with a localized
                // resource string. The topic inside it is fixed, and any failure to open it is
                // only logged.
                String helpPath = AppDomain.CurrentDomain.BaseDirectory + resmgr.GetString("help_path");
                Help.ShowHelp(this,
                              helpPath,
                              HelpNavigator.Topic,
                              "107758.html");
            }
            catch (System.Exception ex)
            {
                logger.Error("MainList: button_Help_Click : ex = " + ex.Message);
            }
        }

        private void textBox_Password_TextChanged(object sender, System.EventArgs e)
        {
            // The pattern accepts every single character except U+0000, so only NUL characters are
            // removed.
            Regex r = new Regex("^[\u0001-\uFFFF]*$");
            for (int i = 0; i < ((TextBox)sender).TextLength; i++)
            {
                // Each character is tested on its own. Assigning Text raises this handler again on
                // the shortened text, and the caret is placed where a character was removed.
                if (false == r.IsMatch(((TextBox)sender).Text[i].ToString()))
                {
                    ((TextBox)sender).Text = ((TextBox)sender).Text.Remove(i, 1);
                    ((TextBox)sender).SelectionStart = i;
                }
            }
        }
        /// <summary>
        /// Shows help when the title-bar help button is pressed. e.Cancel is left false, so the
        /// form's own handling of that button is not suppressed.
        /// </summary>
        private void helpButton_Click(object sender, System.ComponentModel.CancelEventArgs e)
        {
            showHELP();
        }

        private void radioButton_UserLocalAuthentication_CheckedChanged(object sender, EventArgs e)
        {

        }
        private void Resize_Dialog()
        {
            SizeF strSize;
            
            //Get the title string size
            using(Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                // Measured with the system default font on the screen's device context, which may
                // differ from the font the title bar actually uses.
                strSize = g.MeasureString(this.Text, SystemFonts.DefaultFont);
            }

            // Widens the form when the title needs more than the client width less 150 pixels.
            // Example: with a client width of 300 and a title of 200 pixels, 150 < 200, so Width
            // becomes 350.
            if (this.ClientSize.Width - 150 < strSize.Width)
            {
                this.Width = (int)strSize.Width + 150;
                label3.Width = Width;
                // The text boxes and group box keep a 30-pixel margin from the new form width.
                textBox_username.Width = this.Width - 30;
                textBox_pwd.Width = this.Width - 30;
                groupBox_authModeSwitch.Width = this.Width - 30;
                // Both buttons are set at fixed offsets from the new right edge: OK at 176 pixels
                // and Cancel at 95.
                btn_Okay.Location = new Point(this.Width - 176, btn_Okay.Location.Y);
                btn_Cancel.Location = new Point(this.Width - 95, btn_Cancel.Location.Y);
            }
        }


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					// components holds both error providers, so disposing it releases them along
					// with the other container-owned parts.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CommunicationSettingsDlg));
            this.textBox_username = new System.Windows.Forms.TextBox();
            this.label_username = new System.Windows.Forms.Label();
            this.label_pwd = new System.Windows.Forms.Label();
            this.textBox_pwd = new System.Windows.Forms.TextBox();
            this.groupBox_authModeSwitch = new System.Windows.Forms.GroupBox();
            this.radioButton_UserSettingOnTheDevice = new System.Windows.Forms.RadioButton();
            this.radioButton_UserLocalAuthentication = new System.Windows.Forms.RadioButton();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_Okay = new System.Windows.Forms.Button();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.label_enter = new System.Windows.Forms.Label();
            this.label_sps = new System.Windows.Forms.Label();
            this.checkBox_SSLSettings = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox_authModeSwitch.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // textBox_username
            // 
            resources.ApplyResources(this.textBox_username, "textBox_username");
            this.textBox_username.Name = "textBox_username";
            this.textBox_username.TextChanged += new System.EventHandler(this.textBox_UserName_TextChanged);
            this.textBox_username.Validated += new System.EventHandler(this.textBox_UserName_Validated);
            // 
            // label_username
            // 
            resources.ApplyResources(this.label_username, "label_username");
            this.label_username.Name = "label_username";
            // 
            // label_pwd
            // 
            resources.ApplyResources(this.label_pwd, "label_pwd");
            this.label_pwd.Name = "label_pwd";
            // 
            // textBox_pwd
            // 
            resources.ApplyResources(this.textBox_pwd, "textBox_pwd");
            this.textBox_pwd.Name = "textBox_pwd";
            this.textBox_pwd.TextChanged += new System.EventHandler(this.textBox_Password_TextChanged);
            // 
            // groupBox_authModeSwitch
            // 
            this.groupBox_authModeSwitch.Controls.Add(this.radioButton_UserSettingOnTheDevice);
            this.groupBox_authModeSwitch.Controls.Add(this.radioButton_UserLocalAuthentication);
            resources.ApplyResources(this.groupBox_authModeSwitch, "groupBox_authModeSwitch");
            this.groupBox_authModeSwitch.Name = "groupBox_authModeSwitch";
            this.groupBox_authModeSwitch.TabStop = false;
            // 
            // radioButton_UserSettingOnTheDevice
            // 
            resources.ApplyResources(this.radioButton_UserSettingOnTheDevice, "radioButton_UserSettingOnTheDevice");
            this.radioButton_UserSettingOnTheDevice.Name = "radioButton_UserSettingOnTheDevice";
            this.radioButton_UserSettingOnTheDevice.UseVisualStyleBackColor = true;
            // 
            // radioButton_UserLocalAuthentication
            // 
            resources.ApplyResources(this.radioButton_UserLocalAuthentication, "radioButton_UserLocalAuthentication");
            this.radioButton_UserLocalAuthentication.Checked = true;
            this.radioButton_UserLocalAuthentication.Name = "radioButton_UserLocalAuthentication";
            this.radioButton_UserLocalAuthentication.TabStop = true;
            this.radioButton_UserLocalAuthentication.UseVisualStyleBackColor = true;
            this.radioButton_UserLocalAuthentication.CheckedChanged += new System.EventHandler(this.radioButton_UserLocalAuthentication_CheckedChanged);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btn_Cancel, "btn_Cancel");
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            // 
            // btn_Okay
            // 
            resources.ApplyResources(this.btn_Okay, "btn_Okay");
            this.btn_Okay.Name = "btn_Okay";
            this.btn_Okay.UseVisualStyleBackColor = true;
            this.btn_Okay.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // label_enter
            // 
            resources.ApplyResources(this.label_enter, "label_enter");
            this.label_enter.Name = "label_enter";
            // 
            // label_sps
            // 
            resources.ApplyResources(this.label_sps, "label_sps");
            this.label_sps.Name = "label_sps";
            // 
            // checkBox_SSLSettings
            // 
            resources.ApplyResources(this.checkBox_SSLSettings, "checkBox_SSLSettings");
            this.checkBox_SSLSettings.Name = "checkBox_SSLSettings";
            this.checkBox_SSLSettings.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // CommunicationSettingsDlg
            // 
            this.AcceptButton = this.btn_Okay;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_Cancel;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.checkBox_SSLSettings);
            this.Controls.Add(this.label_sps);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_Okay);
            this.Controls.Add(this.groupBox_authModeSwitch);
            this.Controls.Add(this.label_pwd);
            this.Controls.Add(this.textBox_pwd);
            this.Controls.Add(this.label_enter);
            this.Controls.Add(this.label_username);
            this.Controls.Add(this.textBox_username);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.HelpButton = true;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CommunicationSettingsDlg";
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.helpButton_Click);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CommunicationSettingsDlg_KeyDown);
            this.groupBox_authModeSwitch.ResumeLayout(false);
            this.groupBox_authModeSwitch.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
