using System;
using System.Diagnostics;
using System.Net;
using System.Security.Principal;
using System.Windows.Forms;

using ZentaTor.BriraTia.Model;
using ZentaTor.BriraTia.Utils.Networking;
using ZentaTor.BriraTia.LogUtils;
using ZentaTor.BriraTia.Lang;

namespace ZentaTor.BriraTia.LANCTE.Service
{
    /// <summary>
    /// Provides information about the login user name and the local IP address
    /// </summary>
    public class CurrentUserInfo
    {

        /// <summary>
        /// All three values are read once in the constructor and never refreshed, so later changes
        /// to the host, user or network are not seen.
        /// </summary>
        public IPAddress LocalIpAddress { get { return _localIpAddress; } }
        public string PcName { get { return _pcName; } }
        public string LoggedOnUserName { get { return _loggedOnUserName; } }

        // we declare these three variables as private members to not use static class
        IPAddress _localIpAddress;
        string _pcName;
        string _loggedOnUserName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bcm_ip_address">The Ip Address of the Bcm we connected to, this allows to chose the ip address of the interface we use</param>
        public CurrentUserInfo(IPAddress bcm_ip_address)
        {
            if (null == bcm_ip_address)
            {
                throw new ArgumentNullException("The passed in bcm IP address is null!");
            }

            _pcName = _getHost();
            _loggedOnUserName = _getCurrentUserName();
            // The host name from _getHost is reused here; if it is empty, the DNS lookup gets an
            // empty name.
            _localIpAddress = _getIpLocalAddress(_pcName, bcm_ip_address);
        }

        /// <summary>
        /// Write an entry with severity error to the CTE log
        /// </summary>
        /// <param name="error">message to write in the log file</param>
        private void _logError(string error)
        {
            LogUtils.InTouchApplicationLog.WriteCriticalEntry(error, LogDetailLevel.Minimal, (InTouchLogCategory)CTE_Log_Subcategory.CTE_Utilities, 
                (InTouchEventIdOperation)EventCodes.GetLocalComputerInfomation, EventLogEntryType.Error);
        }

        /// <summary>
        /// Write an entry with serverity warning to the CTE log
        /// </summary>
        /// <param name="warning">The message to write in the log file</param>
        private void _logWarning(string warning)
        {
            LogUtils.InTouchApplicationLog.WriteTraceEntry(warning, LogDetailLevel.Normal,
                (InTouchLogCategory)CTE_Log_Subcategory.CTE_Utilities, (InTouchEventIdOperation)EventCodes.GetLocalComputerInfomation,
                EventLogEntryType.Warning);
        }

        /// <summary>
        /// Return the name of the PC, if we can't get the name returns an empty string
        /// </summary>
        /// <returns>PC name or empty string on error</returns>
        private string _getHost()
        {
            string host = string.Empty;
            try
            {
                host = Dns.GetHostName();
            }
            catch (Exception exc)
            {
                _logError("Dns.GetHostName failed with error: " + exc);
            }

            return host;
        }

        /// <summary>
        /// Return the user name currently logged on the computer, if we can't get the user name
        /// returns an empty string
        /// </summary>
        /// <returns>User name currently logged in to the PC, empty string on error</returns>
        private string _getCurrentUserName()
        {
            string userName = string.Empty;
            try
            {
                userName = WindowsIdentity.GetCurrent().Name;
            }
            catch (Exception exc)
            {
                _logError("WindowsIdentity.GetCurrent().Name failed with error: " + exc);
            }

            return userName;
        }

        /// <summary>
        /// Retrieves the local IP address used to reach the BCM, falling back to the first address returned from dns.gethostentry
        /// </summary>
        /// <param name="host_name">The name of the host to retrieve the host entry from dns</param>
        /// <param name="bcm_ip_address">The IP address of the BCM</param>
        /// <returns>IP Address of the local pc, 0 on error</returns>
        private IPAddress _getIpLocalAddress(string host_name, IPAddress bcm_ip_address)
        {
            // If anything goes wrong in this function, we just log the error and return "0" so
            // the process continues, this allows to run login with the toolbar if the
            // Network Manager is not running, etc
            IPAddress ipLocalAddress = new IPAddress(0);
            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(host_name);
                if (hostEntry.AddressList.Length > 0)
                {
                    ipLocalAddress = hostEntry.AddressList[0];
                    // Routing is consulted only when the host has more than one address, since
                    // with one address the choice is already made.
                    if (hostEntry.AddressList.Length > 1)
                    {
                        try
                        {
                            IPRoutingTable.Refresh();
                            // The preferred way of finding out what NIC to use, regardless of the
                            // number of NIC's available with a minimum number of prerequisets.
                            IPAddress networkConnectionCandidate = IPRoutingTable.GetDefaultNICByDestinationIpAddress(bcm_ip_address);
                            // A null result keeps the first DNS address instead of failing.
                            if (null != networkConnectionCandidate)
                            {
                                ipLocalAddress = networkConnectionCandidate;
                            }
                        }
                        catch (Exception exc)
                        {
                            // This means we use the first address we found
                            _logError(string.Concat("Could not determine IP address we connect to BCM with, will use ",
                                ipLocalAddress, ": ", exc));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                _logError("Failed to acquire local IP address because of unhandled exception: " + exc);
            }
            return ipLocalAddress;
        }

    }

} // namespace ZentaTor.BriraTia.LANCTE.Service
