/*
 * Managed mirrors of the Windows IP Helper rows MIB_IPADDRROW, one interface IPv4 address entry,
 * and MIB_IPFORWARDROW, one IPv4 route. Structs without a layout attribute use sequential layout,
 * so field order and sizes must stay as in the native definitions for marshalling to line up. In
 * the route row every field is marshalled as a 4-byte unsigned value, whatever its managed type.
 */
using System;
using System.Runtime.InteropServices;

namespace ZentaTor.BriraTia.Utils.Networking
{
    internal struct MIB_IPADDRROW
    {
        public uint dwAddr;
        public Int32 dwIndex;
        public uint dwMask;
        public Int32 dwBCastAddr;
        public Int32 dwReasmSize;
        public Int16 unused1;
        public Int16 unused2;
    };
    internal struct MIB_IPFORWARDROW
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint dwForwardDest;
        [MarshalAs(UnmanagedType.U4)]
        public uint dwForwardMask;
        [MarshalAs(UnmanagedType.U4)]
        public Int32 dwForwardPolicy;
        [MarshalAs(UnmanagedType.U4)]
        public Int32 dwForwardNextHop;
        [MarshalAs(UnmanagedType.U4)]
        public Int32 dwForwardIfIndex;
        [MarshalAs(UnmanagedType.U4)]
        public Int32 dwForwardType;
        [MarshalAs(UnmanagedType.U4)]
        public Int32 dwForwardProto;
        [MarshalAs(UnmanagedType.U4)]
        public Int32 dwForwardAge;
        [MarshalAs(UnmanagedType.U4)]
        public Int32 dwForwardNextHopAS;
        [MarshalAs(UnmanagedType.U4)]
        public Int32 dwForwardMetric1;
        [MarshalAs(UnmanagedType.U4)]
        public Int32 dwForwardMetric2;
        [MarshalAs(UnmanagedType.U4)]
        public Int32 dwForwardMetric3;
        [MarshalAs(UnmanagedType.U4)]
        public Int32 dwForwardMetric4;
        [MarshalAs(UnmanagedType.U4)]
        public Int32 dwForwardMetric5;
    };
}
