/*
 * Holds one CodeMeter server's address and an optional version; the one-argument constructor
 * leaves Version null. IsRemote is derived once, by exact case-sensitive comparison with
 * "localhost", so "LOCALHOST" or a loopback IP address counts as remote.
 */
using System;
using CodeMeter;

namespace LicenseManager
{
    /// <summary>
    /// CodeMeter server information.
    /// </summary>
    public class CmServer
    {
        public CmServer(string ipAddress) : this(ipAddress, null)
        {
        }

        public CmServer(string ipAddress, Version version)
        {
            IpAddress = ipAddress;
            Version = version;

            if (ipAddress != "localhost")
            {
                IsRemote = true;
            }
            else
            {
                IsRemote = false;
            }
        }

        public string IpAddress { get; }

        public Version Version { get; }

        public bool IsRemote { get; }
    }
   
}
