// Stand-in for Xam.Plugin.Connectivity (not served here): the device reports a network, and a
// remote address is reachable when an HTTP request to it succeeds in time.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation
    {
        public bool IsConnected => true;

        public async Task<bool> IsRemoteReachable(Uri uri, TimeSpan timeout)
        {
            try
            {
                using (HttpClient client = new HttpClient { Timeout = timeout })
                {
                    HttpResponseMessage response = await client.GetAsync(uri);
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
