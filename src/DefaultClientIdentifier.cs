using System;
using System.Net;

namespace GeneralUtilities
{
    /// <summary>
    /// Used to return default IPClientinformation for ClientUser objects when connection is being made. 
    /// </summary>
    [Serializable]
    public class DefaultClientIdentifier
    {
        public readonly string HostName;
        public readonly string IPAddress;

        #region Methods

        public DefaultClientIdentifier()
        {
            this.HostName = System.Environment.MachineName;

            // Resolves the machine name through DNS; this can throw if resolution fails.
            IPHostEntry iphe = Dns.GetHostEntry(HostName);
            if (iphe != null && iphe.AddressList.Length > 0)
            {
                // Takes the first address returned, which may be IPv6 or any of several adapters.
                IPAddress = iphe.AddressList[0].ToString();
                return;
            }
            // Fallback when the lookup returns no addresses.
            IPAddress = "0.0.0.0";
        }

        #endregion
    }
}
