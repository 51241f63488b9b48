/*
 * Wraps one row of the Windows IP Helper routing table, keeping its destination, mask, first
 * metric and interface index. GetInterfaceIP uses that index to find the interface's own address.
 * It reads the address table in two calls: one with no buffer to learn the size, then one into an
 * unmanaged buffer of that size. Any failure falls back to IPAddress.Any.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace ZentaTor.BriraTia.Utils.Networking
{
    public class IPRoute
    {
        /// <summary>
        /// Interface index from the route row, compared with dwIndex of each address-table row.
        /// </summary>
        private int _IfIndex;
        public readonly IPAddress Destination;
        public readonly IPAddress Mask;
        public readonly Int32 Metric;


        internal IPRoute(MIB_IPFORWARDROW ip_fwd_row)
        {
            Destination = new IPAddress(ip_fwd_row.dwForwardDest);
            Mask = new IPAddress(ip_fwd_row.dwForwardMask);            
            Metric = ip_fwd_row.dwForwardMetric1;
            _IfIndex = ip_fwd_row.dwForwardIfIndex;
        }

        [DllImport("IpHlpApi.dll")]
        static extern int GetIpAddrTable(IntPtr pIpAddrTable, ref Int32 pdwSize, bool bOrder);

        public IPAddress GetInterfaceIP()
        {
            IntPtr buffer = System.IntPtr.Zero;
            Int32 bytesNeeded = 0;

            // The result is ignored; this call only fills bytesNeeded.
            GetIpAddrTable(IntPtr.Zero, ref bytesNeeded, false);

            try
            {
                buffer = Marshal.AllocHGlobal(bytesNeeded);

                int result = GetIpAddrTable(buffer, ref bytesNeeded, false);
                
                // The exception is caught below and becomes IPAddress.Any.
                if (result != 0)
                {
                    throw new Win32Exception(result);
                }
                
                Type t = typeof(MIB_IPADDRROW);

                // The buffer starts with a 32-bit row count, and the rows follow from offset 4.
                Int32 entryCount = Marshal.ReadInt32(buffer);

                IntPtr rowPtr = IntPtr.Add(buffer, 4);

                while (entryCount-- > 0)
                {
                    MIB_IPADDRROW row = (MIB_IPADDRROW)Marshal.PtrToStructure(rowPtr, t);

                    if (_IfIndex == row.dwIndex)
                    {
                        return new IPAddress(row.dwAddr);                        
                    }

                    rowPtr = IntPtr.Add(rowPtr, Marshal.SizeOf(t));
                }

                return IPAddress.Any;
            }
            catch
            {
                // Callers cannot tell a failed read from an interface with no matching row.
                return IPAddress.Any;
            }
            finally
            {
                // Frees only when allocation succeeded.
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }            
        }

    }
}
