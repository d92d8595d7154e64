/*
 * Shared settings for the API connectors: the server root that every relative request path is
 * resolved against, a 30-second request timeout, and a check that the device currently reports
 * internet access.
 */
using Xamarin.Essentials;

namespace Architect.MobileApp.Services.ApiConnectors
{
    public abstract class BaseApiConnector
    {
        protected const string baseUrl = "http://docs-portal.example/";
        protected const int timeOutSeconds = 30;

        protected bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;
    }
}
