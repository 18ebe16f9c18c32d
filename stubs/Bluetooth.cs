// Stand-in for Robotics.Mobile.Core.Bluetooth.LE: a scan finds the phone's simulated meter
// (Stubs.Phone.Meter) when it advertises the service asked for; the meter's values reach the
// characteristics whose updates were started.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Robotics.Mobile.Core.Bluetooth.LE
{
	public class Adapter : Java.Lang.Object
	{
		public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;
		public event EventHandler<DeviceConnectionEventArgs> DeviceConnected;

		public void StartScanningForDevices(Guid service)
		{
			Device meter = Stubs.Phone.Meter;
			if (meter.Services.Any(s => Guid.Parse(s.Uuid) == service))
				Task.Delay(100).ContinueWith(_ => DeviceDiscovered?.Invoke(this, new DeviceDiscoveredEventArgs { Device = meter }));
		}

		public void ConnectToDevice(Device device) => DeviceConnected?.Invoke(this, new DeviceConnectionEventArgs { Device = device });
	}

	public class Device
	{
		public List<Service> Services = new List<Service>();
		public event EventHandler ServicesDiscovered;
		public void DiscoverServices() => ServicesDiscovered?.Invoke(this, EventArgs.Empty);
	}

	public class Service
	{
		public string Uuid;
		public List<Characteristic> Characteristics = new List<Characteristic>();
	}

	public class Characteristic
	{
		bool updating;
		public string Uuid;
		public string StringValue { get; private set; }
		public event EventHandler<CharacteristicReadEventArgs> ValueUpdated;
		public void StartUpdates() => updating = true;

		internal void Send(string value)
		{
			if (!updating) return;
			StringValue = value;
			ValueUpdated?.Invoke(this, new CharacteristicReadEventArgs { Characteristic = this });
		}
	}

	public class DeviceDiscoveredEventArgs : EventArgs { public Device Device; }
	public class DeviceConnectionEventArgs : EventArgs { public Device Device; }
	public class CharacteristicReadEventArgs : EventArgs { public Characteristic Characteristic; }
}
