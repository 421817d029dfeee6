using System.Security.Cryptography;

#if NETFX_CORE

using Windows.Storage;

#endif

namespace PlistCS
{
	public enum plistType
	{
		Auto,
		Binary,
		Xml
	}
}
