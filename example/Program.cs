/*
 * Builds one device's settings from the command line, shows the settings dialog for it modally and
 * prints the dialog result. After the dialog closes, it prints the user name, authentication type
 * and communication method held by the object it passed in. The first two arguments are required
 * and the rest are optional in order, so a password can only be given after a user name. The exit
 * code is 2 for too few arguments and 0 once the dialog has been shown.
 */
#region Using directives

using System;
using System.Windows.Forms;
using log4net.Config;

using SELLELOR.Applications.CommunicationSettings.GUI;
using SELLELOR.Data.DeviceInfoData.ValueObject;

#endregion

namespace SELLELOR.Applications.CommunicationSettings.Example
{
	/// <summary>
	/// Opens the dialog for one device, as the main program does, and prints what it stored.
	/// Usage: Example.exe IPADDRESS MODELNAME [USERNAME [PASSWORD [eLOCAL|eDEV [eHTTP|eHTTPS]]]]
	/// </summary>
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			// Only the IP address and model name are required; with fewer arguments nothing is
			// configured or shown.
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: Example.exe IPADDRESS MODELNAME [USERNAME [PASSWORD [eLOCAL|eDEV [eHTTP|eHTTPS]]]]");
				return 2;
			}
			// Sets up log4net before the dialog is created, so errors that the dialog or the
			// device store log have somewhere to go.
			BasicConfigurator.Configure();

			DeviceSettingsValue device = new DeviceSettingsValue();
			device.IPAddress = args[0];
			device.ModelName = args[1];
			if (args.Length > 2)
			{
				device.CommunicationData.strUserName = args[2];
			}
			if (args.Length > 3)
			{
				device.CommunicationData.strPassword = args[3];
			}
			if (args.Length > 4)
			{
				// Enum.Parse is case-sensitive here, so only the exact names eLOCAL or eDEV work;
				// any other text throws ArgumentException, which nothing here catches.
				device.CommunicationData.authtype = (DeviceSettingsValue.AUTHENTICATION_TYPE)Enum.Parse(typeof(DeviceSettingsValue.AUTHENTICATION_TYPE), args[4]);
			}
			if (args.Length > 5)
			{
				device.CommunicationMethod = (DeviceSettingsValue.COMMUNICATION_METHOD)Enum.Parse(typeof(DeviceSettingsValue.COMMUNICATION_METHOD), args[5]);
			}

			using (CommunicationSettingsDlg dlg = new CommunicationSettingsDlg(device))
			{
				Console.WriteLine("Result: " + dlg.ShowDialog());
			}
			Console.WriteLine("User name: " + device.CommunicationData.strUserName);
			Console.WriteLine("Authentication type: " + device.CommunicationData.authtype);
			Console.WriteLine("Communication method: " + device.CommunicationMethod);
			return 0;
		}
	}
}
