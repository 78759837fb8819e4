/*
 * Produces strings that identify this Windows machine. One is a MAC address found by an ARP
 * request to the host's own first IPv4 address. Another is the physical address of the first
 * adapter that is up. The others are the OS serial number read through WMI and a fresh GUID.
 * GetMacAddress passes GetLocalIP's result to GetMacUsingARP and returns the computer name if any
 * step throws. All members are static and share no state.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace dradalix
{
    internal class Mac
    {
        /// <summary>
        /// Win32 SendARP from the IP Helper library returns 0 on success. It writes up to
        /// PhyAddrLen bytes into pMacAddr and updates PhyAddrLen to the count it wrote.
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern int SendARP(int DestIP, int SrcIP, byte[] pMacAddr, ref uint PhyAddrLen);

        public static string GetMacUsingARP(string IPAddr)
        {
            IPAddress ip = IPAddress.Parse(IPAddr);
            byte[] macAddr = new byte[6];
            uint macAddrLen = (uint)macAddr.Length;
            // ip.Address gives the IPv4 address as an integer in network byte order, the form
            // SendARP takes. A source address of 0 lets Windows pick the interface. A nonzero
            // return becomes an exception so that GetMacAddress can fall back.
            if (SendARP((int)ip.Address, 0, macAddr, ref macAddrLen) != 0)
            {
                throw new Exception("ARP command failed");
            }

            // SendARP updates macAddrLen to the count of bytes actually written, so only that many
            // are formatted.
            string[] hexPairs = new string[(int)macAddrLen];
            for (int i = 0; i < macAddrLen; i++)
            {
                hexPairs[i] = macAddr[i].ToString("x2");
            }

            // Each byte becomes two lowercase hex digits, so six bytes give six pairs joined by
            // colons.
            return string.Join(":", hexPairs);
        }

        public static string GetMacAddress3()
        {
            string result = string.Empty;
            // Only the first adapter whose status is Up is read. PhysicalAddress.ToString gives
            // uppercase hex with no separators, so this format differs from GetMacUsingARP. With
            // no adapter up, the result stays empty.
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up)
                {
                    result += networkInterface.GetPhysicalAddress().ToString();
                    break;
                }
            }

            return result;
        }

        public static string GetMacAddress()
        {
            string result = "";
            try
            {
                // Any failure, such as an address that doesn't parse, a DNS error or a failed ARP,
                // yields the computer name instead. The result is therefore never an exception,
                // but it is not always a MAC.
                result = GetMacUsingARP(GetLocalIP());
            }
            catch (Exception)
            {
                result = SystemInformation.ComputerName;
            }

            return result;
        }

        public static string GetLocalIP()
        {
            // Resolves this machine's own host name and takes the first IPv4 entry. IPv6 entries
            // are skipped, and if there is no IPv4 entry the result is empty.
            IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            string result = string.Empty;
            for (int i = 0; i < hostEntry.AddressList.Length; i++)
            {
                if (hostEntry.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    result = hostEntry.AddressList[i].ToString();
                    break;
                }
            }

            return result;
        }

        public static string GetgUID_()
        {
            string result = "";
            try
            {
                // Each call returns a new random GUID in the hyphenated 36-character form, so the
                // value differs from call to call.
                result = Guid.NewGuid().ToString();
            }
            catch (Exception)
            {
            }

            return result;
        }

        public static string GetOsID()
        {
            string result = "";
            try
            {
                // Queries the WMI Win32_OperatingSystem class. The loop keeps the last serial it
                // read unless one longer than 10 characters comes first. A WMI error or a null
                // serial leaves whatever was read before, which is empty if nothing was read.
                System.Management.ManagementObjectSearcher managementObjectSearcher = new System.Management.ManagementObjectSearcher(new System.Management.SelectQuery("Win32_OperatingSystem"));
                System.Management.ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
                foreach (System.Management.ManagementBaseObject item in managementObjectCollection)
                {
                    result = ((System.Management.ManagementObject)item)["SerialNumber"].ToString();
                    if (result.Length > 10)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }
    }
}
