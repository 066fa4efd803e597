using UnityEngine;
using Rugs.XNet;

namespace Rugs.XNet
{
    /// <summary>
    /// This class defines a common interface for all XNet Network Addresses
    /// This is an abstract class, nonintiantable outside of Rugs.XNet.Address
    /// This class does however define a constructor so that multiple derivitives can exist
    /// You wouldnt use this base class, if you need an IPv4 address, use IPv4Address
    /// </summary>
    public abstract class Address
    {
        /// <summary>
        /// This enumeration defines the current type of address
        /// derivitives from this class should return their correct type
        /// </summary>
        public enum AddressType
        {
            kIPv4
        };

        protected Address() { }

        /// <returns>The type of address for this derivitive</returns>
        public abstract AddressType GetAddressType();
    }
}
