/*
 * Holds the API client's connection details: server address, client Id, secret and requested
 * scope. GetClient builds them from configuration. The Id can afterwards be switched between two
 * fixed values, which changes this object in place for every holder of it.
 */
using System;
using Mellera.Api4.Wrapper.Services;
using Mellera.OnlineBackup.Common.Interfaces;

namespace Mellera.OnlineBackup.Common.Entities
{
    public class Client : IClient
    {
        public const string CodeFlowClientId = "YOUR_CLIENT_ID";
        public const string ResourceOwnerClientId = "YOUR_RESOURCE_OWNER_CLIENT_ID";
        public const string ClientScope = "api4 openid api4.settings offline_access";
        public Uri Address { get; private set; }
        public string Id { get; private set; }
        public string Secret { get; private set; }
        public string Scope { get; private set; }

        private Client(Uri address, string clientId, string secret, string scope)
        {
            Address = address;
            Id = clientId;
            Secret = secret;
            Scope = scope;
        }

        public static Client GetClient(IConfigurationHelper configurationHelper)
        {
            // new Uri throws if the configured hostname is not an absolute URI. The secret's
            // string form is upper-cased using the current culture.
            return new Client(new Uri(configurationHelper.Hostname),
                CodeFlowClientId,
                configurationHelper.ClientSecret.ToString().ToUpper(),
                ClientScope);
        }

        public void SetClientToResourceId()
        {
            Id = ResourceOwnerClientId;
        }

        public void SetClientToCodeFlow()
        {
            Id = CodeFlowClientId;
        }
    }
}
