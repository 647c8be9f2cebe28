// Stand-in for the vendor's shell web services: the registered-number lookup used at sign-in, the
// update server's latest-version answer, and the address the connectivity probe asks.
namespace WebServices
{
    /// <summary>Registered number, update version, connectivity probe.</summary>
    public partial class Service
    {
        /// <summary>The version the update server offers for download now.</summary>
        private Version latestVersion = new Version(1, 0, 0, 0);

        /// <summary>GET ?user=LOGIN: the account's full registered number; 404 for an unknown login.</summary>
        [Route("/registerednumber")]
        public object RegisteredNumber(Request request)
        {
            var account = FindAccount(request["user"]);
            return account == null ? new Reply(404, "unknown user") : account.Number;
        }

        /// <summary>
        /// GET: the version offered now (plain text, e.g. 1.0.0.0).
        /// POST version=X: publishes X as the version offered, then answers it.
        /// </summary>
        [Route("/latestversion")]
        public string LatestVersion(Request request)
        {
            lock (Sync)
            {
                if (request.Method == "POST")
                    latestVersion = Version.Parse(request["version"]);
                return latestVersion.ToString();
            }
        }

        /// <summary>The connectivity probe: any non-empty answer means reachable; answers the server's time.</summary>
        [Route("/connectivity")]
        public string Connectivity(Request request) => DateTime.UtcNow.ToString("o");
    }
}
