using System.Linq;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG.Commands;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common;

/// <summary>
/// Lock VM to be displayed in lock selection
/// </summary>
public class BootloaderLockViewModel : ViewModelBase, ILockViewModel
{
	/// <summary>
	/// Counts as unsupported until a device info with a type from 0 to 59 says otherwise.
	/// </summary>
	public bool UnsupportedDevice { get; set; } = true;


	/// <summary>
	/// Lock VM to be displayed in lock selection.
	/// </summary>
	/// <param name="deviceInfo">Optional parameter describing the device.</param>
	public BootloaderLockViewModel(NTGDeviceInfo deviceInfo = null)
	{
		if (deviceInfo != null)
		{
			DeviceType = deviceInfo.DeviceType;

			// Only device types from 0 to 59 are treated as supported.
			if (deviceInfo.DeviceType < 60 && deviceInfo.DeviceType >= 0)
            {
            	UnsupportedDevice = false;
            }

            DeviceName = EcoLockTypeConverter.GetDescriptionFromDeviceInfo(deviceInfo);

			if (DeviceName == "Unknown" || DeviceName == null)
			{
				try
				{
					//Try to get the lock type from the lock front panel serial number
					var frontSerialNumber = int.Parse(deviceInfo.ArticleNumber);
					
					DeviceName = EcoLockTypeConverter.GetDescriptionFromInt(frontSerialNumber);

					// A name found only from the article number still leaves the device marked
					// unsupported.
					UnsupportedDevice = true; //Communication failed -> Can't detect type
				}
				catch
				{
					DeviceName = null; //Unknown lock so no device name retrieved and => IsError becomes true
					UnsupportedDevice = true;
				}
			}
        }
	}

	/// <summary>
	/// Device name
	/// </summary>
	public string DeviceName { get; set; }

	/// <summary>
	/// Device Type
	/// </summary>
	public int DeviceType { get; set; }
}
