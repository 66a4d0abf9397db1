/*
 * Picks the IIS class for this machine from the version stored under the InetStp registry key.
 * Major version 5 gets the V5 class, and anything else gets V6, including 0.0 when IIS is absent.
 */
using Microsoft.Win32;
using System;

namespace Drasazo.Applicare.DotNetAgent.Core.Control
{
	public static class InternetInformationServiceFactory
	{
		public static Version CurrentVersion
		{
			get
			{
				using (RegistryKey iisKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp", false))
				{
					if (iisKey != null)
					{
						var majorVersion = (int)iisKey.GetValue("MajorVersion", -1);
						var minorVersion = (int)iisKey.GetValue("MinorVersion", -1);
						if (majorVersion != -1 && minorVersion != -1)
						{
							return new Version(majorVersion, minorVersion);
						}
					}
					// A missing key, or either value missing, yields 0.0.
					return new Version(0, 0);
				}
			}
		}

		public static InternetInformationService CreateCurrent()
		{
			if (CurrentVersion.Major == 5)
			{
				return new InternetInformationServiceV5();
			}
			return new InternetInformationServiceV6();
		}
	}
}
