/*
 * Converts a stored proxy setting through ProxySettingAssembler and installs the result as
 * WebRequest's process-wide default proxy.
 */
using System;
using Mellera;
using Mellera.OnlineBackup.Common.Assemblers;
using Mellera.OnlineBackup.Common.Entities;

namespace Mellera.OnlineBackup.Common.Helpers
{
    public static class ProxyHelper
    {
        public static void ApplySettings(IProxySetting proxySetting)
        {
            System.Net.WebRequest.DefaultWebProxy = ProxySettingAssembler.Convert(proxySetting);
        }
    }
}
