using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Net;
using System.Runtime.InteropServices;

namespace ZentaTor.BriraTia.Utils.Networking
{
    /// <summary>
    /// Takes a given IP address and analyses the route table
    /// to discovered the suitable NIC that is used to send to that IP address.
    /// </summary>
    public class IPRoutingTable
    {
        [DllImport("IpHlpApi.dll")]
        [return: MarshalAs(UnmanagedType.U4)]
        static extern int GetIpForwardTable(IntPtr pIpForwardTable, [MarshalAs(UnmanagedType.U4)] ref int pdwSize, bool bOrder);

        const int ERROR_INSUFFICIENT_BUFFER = 122;

        static List<IPRoute> _RouteTable;

        /// <summary>
        /// The route table is read once on first use; later routing changes are seen only after
        /// Refresh.
        /// </summary>
        static IPRoutingTable()
        {
            _RouteTable = new List<IPRoute>();
            _PopulateRouteTable();
        }

        static void _PopulateRouteTable()
        {
            _RouteTable.Clear();
            int bytesNeeded = 0;
            
            //Get The Buffer Size From MIB-II
            int result = GetIpForwardTable(IntPtr.Zero, ref bytesNeeded, false);
            if (result != ERROR_INSUFFICIENT_BUFFER)
            {
                throw new Win32Exception(result);
            }
            //Allocate Memory
            IntPtr buffer = IntPtr.Zero;
            try
            {

                buffer = Marshal.AllocCoTaskMem(bytesNeeded);

                result = GetIpForwardTable(buffer, ref bytesNeeded, false);
                if (result != 0)
                {
                    throw new Win32Exception(result);
                }

                //Marshal Data From Buffer
                int entryCount = Marshal.ReadInt32(buffer);
                // The buffer holds a 4-byte entry count followed by that many MIB_IPFORWARDROW
                // structures packed back to back.
                IntPtr rowPtr = new IntPtr(buffer.ToInt64() +
                                           Marshal.SizeOf(typeof(Int32)));
                MIB_IPFORWARDROW[] tableRows = new MIB_IPFORWARDROW[entryCount];

                for (int index = 0; index < entryCount; index++)
                {
                    tableRows[index] =
                    (MIB_IPFORWARDROW)Marshal.PtrToStructure(
                    new IntPtr(rowPtr.ToInt64() +
                              (index *
                               Marshal.SizeOf(typeof(MIB_IPFORWARDROW)))),
                    typeof(MIB_IPFORWARDROW));
                }

                for (int i = 0; i < entryCount; i++)
                {                    
                    try
                    {                        
                        // A row that cannot be converted is skipped rather than failing the whole
                        // table.
                        _RouteTable.Add(new IPRoute(tableRows[i]));                        
                    }
                    catch { }
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
        }

        public static ReadOnlyCollection<IPRoute> GetIPRouteTable()
        {
            return _RouteTable.AsReadOnly();
        }

        public static void Refresh()
        {
            _PopulateRouteTable();
        }

        /// <summary>
        /// Both addresses must be of the same family; a mask that is shorter than the address would
        /// index past its end.
        /// </summary>
        public static bool IsAddressOnSubnet(IPAddress address, IPAddress subnet, IPAddress mask)
        {
            //if you treat the IP addresses and subnet mask as arrays of four bytes,
            //you can iterate each in turn and compare them.
            byte[] addr = address.GetAddressBytes();
            byte[] msk = mask.GetAddressBytes();
            byte[] res = new byte[addr.Length];

            for (int i = 0; i < res.Length; i++)
            {
                res[i] = (byte)(addr[i] & msk[i]);
            }

            IPAddress res_addr = new IPAddress(res);

            return subnet.Equals(res_addr);
        }



        public static IPAddress GetDefaultNICByDestinationIpAddress(IPAddress dest_ip)
        {
            //Work out the best NIC that will be used to send the data
            //along to the destination by going through the routing table.                


            int bestDestMetric = System.UInt16.MaxValue;//as per docs this value means not set.                                      
            int bestDefaultMetric = System.UInt16.MaxValue;//as per docs this value means not set.                                      

            //the default route - if we find a specific route for the ip address this will be ignored.

            IPRoute default_route = null;
            IPRoute dest_route = null;
            IPRoute top_route = null;

            foreach (IPRoute route in _RouteTable)
            {

                if (top_route == null)
                {
                    top_route = route;
                }

                //set up default route
                if (route.Destination.Equals(IPAddress.Any))
                {
                    if (route.Metric < bestDefaultMetric)
                    {
                        default_route = route;
                        bestDefaultMetric = route.Metric;
                    }
                }
                else
                {                    
                    if (dest_ip.Equals(route.Destination) || (dest_ip.AddressFamily == route.Mask.AddressFamily && IsAddressOnSubnet(dest_ip, route.Destination, route.Mask)))
                    {
                        if (route.Metric < bestDestMetric)
                        {
                            dest_route = route;
                            bestDestMetric = route.Metric;
                        }
                    }
                }
            }

            if (dest_route != null)
            {
                return dest_route.GetInterfaceIP();
            }
            else if (default_route != null)
            {
                return default_route.GetInterfaceIP();
            }
            else
            {
                throw new Exception("No route is set up to " + dest_ip + ", check the domain is correct, or that one of your network adapters has a gateway");
            }
        }
    }
}
