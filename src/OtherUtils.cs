/*
 * Gives a constant registry-style subkey path, the same string on every call.
 */
namespace Velnera.Utils
{
	public static class OtherUtils
	{
		public static string GetProxyRegPath()
		{
			return "Software\\Velnera\\SpTools\\Proxy";
		}
	}
}
