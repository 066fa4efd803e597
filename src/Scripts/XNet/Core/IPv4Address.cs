using UnityEngine;
using System.Net;
using Rugs.XNet;

namespace Rugs.XNet
{
    /// <summary>
    /// Implementation of the derived Address class.
    /// This class defines an IP Address in Version 4 form.
    /// </summary>
    public sealed class IPv4Address : Address
    {
        /// <summary>
        /// integer representation of the IP (packed)
        /// </summary>
        private uint    ip              = 0;

        /// <summary>
        /// string representation of the IP
        /// </summary>
        private string  ipString        = string.Empty;

        /// <summary>
        /// Instantiates an IP v4 Address using individual octets.
        /// </summary>
        public IPv4Address(uint a, uint b, uint c, uint d)
        {
            IPAddress = PackIP(a, b, c, d);
        }

        /// <summary>
        /// Instantiates an IP v4 Address using a packed integer value.
        /// </summary>
        public IPv4Address(uint ip)
        {
            IPAddress = ip;
        }

        /// <summary>
        /// Instantiates an IP v4 Address using a string value 'xxx.xxx.xxx.xxx'
        /// where x is a value between 0-255
        /// </summary>
        public IPv4Address(string ip)
        {
            IPAddress = GetIPStringAsInt(ip);
        }

        public uint IPAddress
        {
            get { return ip; }
            set
            {
                ip = value;
                if (IsValidAddress()) { ipString = GetIPAsString(ip); }
                else
                {
                    ipString = string.Empty;
                    ip = 0;
                }
            }
        }

        public string IPAddressString
        {
            get { return ipString; }
            set
            {
                ip = GetIPStringAsInt(value);
                if (IsValidAddress()) { ipString = value; }
                else { ipString = string.Empty; }
            }
        }

        public override AddressType GetAddressType()
        {
            return AddressType.kIPv4;
        }

        /// <summary>
        /// Determines if the address is valid (anythng but 0.0.0.0)
        /// </summary>
        /// <returns>True if the address is valid</returns>
        public bool IsValidAddress()
        {
            return (ip != 0);
        }

        /// <returns>The integer IP address as a string 'xxx.xxx.xxx.xxx'
        /// where x is a value between 0-9</returns>
        public static string GetIPAsString(uint ip)
        {
            uint a = 0, b = 0, c = 0, d = 0;
            UnPackIP(ip, ref a, ref b, ref c, ref d);
            return a.ToString() + "." + b.ToString() + "." + c.ToString() + "." + d.ToString();
        }

        /// <returns>The string IP address (xxx.xxx.xxx.xxx) as a packed integer
        /// where x is a value between 0-9</returns>
        public static uint GetIPStringAsInt(string ipString)
        {
            string[] parts = ipString.Split('.');
            if (parts.Length != 4) { return 0; }
            return PackIP(uint.Parse(parts[0]), uint.Parse(parts[1]), uint.Parse(parts[2]), uint.Parse(parts[3]));
        }

        private static void UnPackIP(uint ip, ref uint aOut, ref uint bOut, ref uint cOut, ref uint dOut)
        {
            aOut = (ip >> 0) & 0xFF;
            bOut = (ip >> 8) & 0xFF;
            cOut = (ip >> 16) & 0xFF;
            dOut = (ip >> 24) & 0xFF;
        }

        private static uint PackIP(uint a, uint b, uint c, uint d)
        {
            return ((a & 0xFF) << 0) | ((b & 0xFF) << 8) | ((c & 0xFF) << 16) | ((d & 0xFF) << 24);
        }
    }
}
