#region Using directives

using System;

#endregion

namespace SELLELOR.Data.DeviceInfoData.ValueObject
{
	/// <summary>
	/// The settings of one device, as the device store holds them.
	/// </summary>
	public class DeviceSettingsValue
	{
		/// <summary>
		/// Where the user name and password are checked.
		/// </summary>
		public enum AUTHENTICATION_TYPE
		{
			eLOCAL,
			eDEV
		}

		/// <summary>
		/// The protocol used to talk to the device.
		/// </summary>
		public enum COMMUNICATION_METHOD
		{
			eHTTP,
			eHTTPS
		}

		/// <summary>
		/// The user name, password and authentication type of the device.
		/// </summary>
		public class CommunicationSettings
		{
			public String strUserName;
			public String strPassword;
			public AUTHENTICATION_TYPE authtype;
		}

		public String IPAddress;
		public String ModelName;
		public String BaseModelName;
		public COMMUNICATION_METHOD CommunicationMethod;
		// A new device has no settings yet, so its dialog opens with empty boxes.
		public CommunicationSettings CommunicationData = new CommunicationSettings();
	}
}
