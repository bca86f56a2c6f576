#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using log4net;

using SELLELOR.Data.DeviceInfoData.ValueObject;

#endregion

namespace SELLELOR.Data.DeviceInfoData
{
	/// <summary>
	/// The device store: the values of all devices in DeviceInfoData.xml, in the application's
	/// base directory.
	/// </summary>
	public class DeviceInfoData
	{
		/// <summary>
		/// log4net
		/// </summary>
		internal static log4net.ILog logger = LogManager.GetLogger("SELLELOR.log");

		private static XmlSerializer serializer = new XmlSerializer(typeof(List<DeviceSettingsValue>));

		/// <summary>
		/// Replaces the stored value that has the same IPAddress, or adds the device when none has it.
		/// </summary>
		/// <returns>true once the file is written; false when it cannot be read or written.</returns>
		public bool UpdateDeviceInfoData(DeviceSettingsValue deviceValue)
		{
			String filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceInfoData.xml");
			try
			{
				List<DeviceSettingsValue> devices = new List<DeviceSettingsValue>();
				if (File.Exists(filePath))
				{
					using (FileStream stream = File.OpenRead(filePath))
					{
						devices = (List<DeviceSettingsValue>)serializer.Deserialize(stream);
					}
				}

				int index = devices.FindIndex(device => device.IPAddress == deviceValue.IPAddress);
				if (index < 0)
				{
					devices.Add(deviceValue);
				}
				else
				{
					devices[index] = deviceValue;
				}

				using (FileStream stream = File.Create(filePath))
				{
					serializer.Serialize(stream, devices);
				}
				return true;
			}
			catch (System.Exception ex)
			{
				logger.Error("DeviceInfoData : UpdateDeviceInfoData(): IPAddress = " + deviceValue.IPAddress + " ex.message = " + ex.Message);
				return false;
			}
		}
	}
}
