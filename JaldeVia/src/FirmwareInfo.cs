/*
 * Holds a firmware destination and version, both set once by the constructor; ToString joins them
 * with a single space.
 */
namespace JaldeVia
{
	public class FirmwareInfo
	{
		public string Destination { get; private set; }

		public string Version { get; private set; }

		public FirmwareInfo(string destination, string version)
		{
			Destination = destination;
			Version = version;
		}

		public override string ToString()
		{
			return string.Format("{0} {1}", Destination, Version);
		}
	}
}
