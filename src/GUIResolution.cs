using UnityEngine;


public class GUIResolution : MonoBehaviour {

	public static GUIResolution instance;

	public class Device {
		public string name;
		public int width;
		public int height;

		public Device (string name, int width, int height) {
			this.name = name;
			this.width = width;
			this.height = height;
		}
	}

	private Device[] devices = {
		new Device("iPad2x", 2048, 1536),
		new Device("iPad", 1024, 768),
		new Device("iPhone4", 960, 640),
		new Device("iPhone5", 1136, 640),
		new Device("Nexus7", 1280, 800)
	};

	/// <summary>
	/// Makes this the instance that the GUI scripts ask.
	/// </summary>
	private void Awake () {
		instance = this;
	}

	/// <summary>
	/// The device whose screen has the current size in either orientation, or null.
	/// </summary>
	public Device GetDevice () {
		foreach (Device device in devices) {
			if ((Screen.width == device.width && Screen.height == device.height) ||
				(Screen.width == device.height && Screen.height == device.width)) {
				return device;
			}
		}
		return null;
	}
}
