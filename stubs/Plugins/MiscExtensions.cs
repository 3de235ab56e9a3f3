// Stand-in for the device's MiscExtensions plugin: asks whether a URL scheme can be opened.
public static class MiscExtensions
{
	// No device here can open a URL.
	public static bool CanOpenURL(string url) => false;
}
