/*
 * Maps an IProxySetting to the IWebProxy to use. NoProxy gives null, AutoDetect gives the system
 * proxy, and Manual builds a WebProxy from server and port, falling back to the system proxy if
 * that constructor throws. In both non-null cases, credentials from the setting are attached only
 * when ProxyRequiresAuth is set.
 */
using System;
using System.Net;
using System.Reflection;
using log4net;
using Mellera.OnlineBackup.Common.Entities;

namespace Mellera.OnlineBackup.Common.Assemblers
{
	public static class ProxySettingAssembler
	{
		#region Logger

		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		public static IWebProxy Convert(IProxySetting proxySetting)
		{
			IWebProxy webProxy;
			switch (proxySetting.ProxySettingMode)
			{
				case ProxySettingMode.NoProxy:
					// A null result means no proxy object at all; callers must handle it before
					// setting properties on the return value.
					webProxy = null;
					break;

				case ProxySettingMode.AutoDetect:
					webProxy = WebRequest.GetSystemWebProxy();
					if (proxySetting.ProxyRequiresAuth)
						webProxy.Credentials = new NetworkCredential(proxySetting.Username, proxySetting.Password);
					break;

				case ProxySettingMode.Manual:
					try
					{
						webProxy = new WebProxy(proxySetting.Server, proxySetting.ServerPort);
					}
					catch (Exception ex)
					{
						// After this fallback, the manual username and password below are set on
						// the system proxy instead.
						logger.Error("Could not create webproxy object! Using default webproxy instead.", ex);
						webProxy = WebRequest.GetSystemWebProxy();
					}

					if (proxySetting.ProxyRequiresAuth)
						webProxy.Credentials = new NetworkCredential(proxySetting.Username, proxySetting.Password);
					break;

				default:
					// Reached for any ProxySettingMode value not listed above, such as a cast
					// integer.
					throw new ArgumentException("Invalid ProxySettingMode");
			}
			return webProxy;
		}
	}
}
