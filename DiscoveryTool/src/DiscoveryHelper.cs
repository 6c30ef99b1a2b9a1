/*
 * Static helpers: netsh firewall rules, host and port parsing from service address URLs, device
 * classification by UUID prefix, HTTP snapshot fetching that draws a text image on each failure,
 * subnet mask arithmetic, and conversion between Windows time zone ids, POSIX TZ strings and
 * numeric Melralin M/H codes. Two nested XML collections load from an embedded resource, merge a
 * same-named file under CommonApplicationData, write the result back and are cached on first use.
 * Each time zone converter asks that collection first, then a hard-coded table.
 * OptionalArpTableLock brackets access to conflicted or link-local devices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using TORLEVO.Enterprise;
using DiscoveryTool.Properties;
using Microsoft.Win32;
using TimeZoneConverter;

namespace DiscoveryTool
{
	/// <summary>
	/// This contains tools to help with various tasks
	/// </summary>
	public class DiscoveryHelper
	{
		#region constructors

        /// <summary>
        /// a collection of Urn-Uuid prefixes to differentiate Illustra and aggregate IllustraConnect products
        /// </summary>
        private static UrnUuidPrefixCollection allPrefixes = null;

		#endregion

		#region Variables

		/// <summary>
		/// The length of the URI/URL prefix for HTTP
		/// </summary>
		private const int HttpPrefixLength = 7;

		/// <summary>
		/// The URI/URL prefix for HTTP
		/// </summary>
		private const string HttpPrefix = "http:";
		/// <summary>
		/// The URI/URL prefix for HTTPS
		/// </summary>
		private const string HttpsPrefix = "https:";

		/// <summary>
		/// our list of supported products
		/// </summary>
		private static List<string> supportedProductCodes = new List<string>
		                                                       	{
		                                                       		// version 1.0 products
		                                                       		"IPS02D", "IPS02-D",
		                                                       		"IPS02B", "IPS02-B",
		                                                       		"IPS02-P",
		                                                       		"IPS03D", "IPS03-D",
		                                                       		"IPS03B", "IPS03-B",
		                                                       		"IPS04-B", // c
		                                                       		"IPS04-D", // c
		                                                       		"IPS05D", "IPS05-D",
		                                                       		"IPS05B", "IPS05-B",
		                                                       		"IPS08D", "IPS08-D",
		                                                       		"IPS08B", "IPS08-B",
		                                                       		"IPS08-P",
		                                                       		// v2.0 products
		                                                       		"II-AN00INT01", //A1-100 LQ
		                                                           };

        /// <summary>
        /// The Arp file (arp.exe)
        /// </summary>
        private const string ArpFilename = "arp.exe";

        /// <summary>
        /// The netsh command
        /// </summary>
        private const string NetshFilename = "netsh";

        /// <summary>
        /// The route command
        /// </summary>
        private const string RouteFilename = "route";

        /// <summary>
        /// a simple separator to use with MAC addresses
        /// </summary>
        public const string MacAddressSeparator = "-";

        /// <summary>
        /// a simple separator to use with UUID format MAC addresses
        /// </summary>
        private const string UuidSeparator = "-";

        /// <summary>
        /// wait about 1.5 seconds for add/remove host route to apply
        /// </summary>
        private const int RouteWaitTime = 1500; // ms

        /// <summary>
        /// the common diagnostics font
        /// </summary>
        private static Font diagnosticsFont = null;

		#endregion

		#region Public Methods

		#region important static functions

		/// <summary>
		/// Determines whether a user is in the administrators group.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if this instance is in admin group; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsUserInAdminGroup()
		{
			// Starts false, so any failure below, including a failed cast or role check, reports
			// the user as not an administrator. The only exception allowed out is one that
			// Dbg.ContainsThreadAbortException flags, the same rethrow rule that most catch blocks
			// in this class follow.
			bool result = false;

			// Setting the app domain's principal policy to WindowsPrincipal makes
			// Thread.CurrentPrincipal a WindowsPrincipal for the current Windows identity; under
			// the default policy it is not one, and the cast below would throw. The setting stays
			// in effect for the whole app domain after this method returns.
			try
			{
				// ref: http://stackoverflow.com/questions/1280751/how-to-determine-whether-logged-in-user-is-the-case-sensitive-builtin-administra/1816136#1816136
				Thread.GetDomain().SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);

				// IsInRole checks the group membership of the process token. With User Account
				// Control, a process running with a filtered token typically gets false here even
				// when the account belongs to the Administrators group.
				if (((WindowsPrincipal)Thread.CurrentPrincipal).IsInRole(WindowsBuiltInRole.Administrator))
					result = true;
			}
			catch (Exception ex)
			{
				// Failures are only reported; the method then falls through and returns false.
				DiagnosticHelper.ReportException(ex);

				if (Dbg.ContainsThreadAbortException(ex))
					throw;
			}

			return result;
		}

		/// <summary>
		/// Gets the supported product codes.
		/// </summary>
		/// <returns></returns>
		public static List<string> getSupportedProductCodes()
		{
			// Returns the shared static list itself, not a copy, so a caller that adds or removes
			// codes changes the list for every other caller.
			return supportedProductCodes;
		}

        /// <summary>
        /// Add Firewall Exception
        /// </summary>
        /// <returns></returns>
        public static bool AddFirewallException()
        {
			// Registers the entry assembly with the Windows firewall by running netsh.exe,
			// allowing 3000 ms per command. When NetUtilities.IsWindowsXP is set, the older
			// 'firewall allowedprogram' syntax is used; otherwise four 'advfirewall' rules cover
			// inbound and outbound UDP and TCP. Each path runs a delete for the same program or
			// rule name before adding. Returns true only when every add command reports SUCCESS,
			// and false when there is no entry assembly.
			Dbg.DebugTrace("()");

            // I'll doing the below: since XP encompasses NETSH, ROUTE and ARP. Not synchronized among OS.

            Assembly me = Assembly.GetEntryAssembly();
            // Assembly.GetEntryAssembly returns null when the process was not started from a
            // managed executable; in that case no command runs and false is returned.
            if (null != me)
            {
                // The assembly's simple name, without version or path, becomes the firewall entry
                // or rule name, and me.Location supplies the program path.
                AssemblyName myname = me.GetName();
                // netsh.exe is started once per command; only the argument strings differ between
                // the two firewall syntaxes.
                string application = "netsh.exe";
                string removal;
                NetUtilities.RunCommandResult r, result_in_udp;
        		Dbg.DebugTrace("IsWindowsWP = {0}", NetUtilities.IsWindowsXP);

                if (NetUtilities.IsWindowsXP)
                {
                    // Only placeholders {0}, {1} and {3} appear in this format, so the "in" and
                    // "UDP" arguments do not reach the command. For a program named App at
                    // C:\Tools\App.exe the result is: firewall add allowedprogram
                    // "C:\Tools\App.exe" "App" ENABLE.
                    string insertion = string.Format("firewall {0} allowedprogram \"{3}\" \"{1}\" ENABLE", "add", myname.Name, "in", me.Location, "UDP");

                    // remove prior - avoid duplicate entries
                    removal = string.Format(@"firewall delete allowedprogram ""{0}"" ""{1}""", me.Location, myname.Name);

					Dbg.DebugTrace("run {0} {1}", application, removal);
					// The delete result is kept in r only for the trace line. A delete that fails,
					// for example because no earlier entry exists, does not change the return
					// value.
					r = NetUtilities.RunCommand(application, removal, 3000);

					Dbg.DebugTrace("run {0} {1}", application, insertion);
					result_in_udp = NetUtilities.RunCommand(application, insertion, 3000);

					Dbg.DebugTrace("delete={0} insert={1}", r, result_in_udp);
					// On this path, success depends only on the single add command.
					return (NetUtilities.RunCommandResult.SUCCESS == result_in_udp);
                }

				// otherwise Vista and above.

				// strings for calling NETSH
				string format = @"advfirewall firewall {0} rule name=""{1}"" dir={2} program=""{3}"" protocol={4} security=authnoencap action=allow";
                // A single delete by rule name runs before the four adds, which all share that
                // name and differ only in dir and protocol.
                removal = string.Format(@"advfirewall firewall delete rule name=""{0}""", myname.Name);
                // Example for App at C:\Tools\App.exe: advfirewall firewall add rule name="App"
                // dir=in program="C:\Tools\App.exe" protocol=UDP security=authnoencap
                // action=allow.
                string insert_in_udp = string.Format(format, "add", myname.Name, "in", me.Location, "UDP");
                string insert_out_udp = string.Format(format, "add", myname.Name, "out", me.Location, "UDP");
                string insert_in_tcp = string.Format(format, "add", myname.Name, "in", me.Location, "TCP");
                string insert_out_tcp = string.Format(format, "add", myname.Name, "out", me.Location, "TCP");

				// run this command
				Dbg.DebugTrace("run {0} {1}", application, removal);
				// Commands run in a fixed order: delete, inbound UDP, outbound UDP, inbound TCP,
				// outbound TCP. Each one runs even if an earlier one failed.
				r = NetUtilities.RunCommand(application, removal, 3000);
				Dbg.DebugTrace("run {0} {1}", application, insert_in_udp);
				result_in_udp = NetUtilities.RunCommand(application, insert_in_udp, 3000);
				Dbg.DebugTrace("run {0} {1}", application, insert_out_udp);
				NetUtilities.RunCommandResult result_out_udp = NetUtilities.RunCommand(application, insert_out_udp, 3000);
				Dbg.DebugTrace("run {0} {1}", application, insert_in_tcp);
				NetUtilities.RunCommandResult result_in_tcp = NetUtilities.RunCommand(application, insert_in_tcp, 3000);
				Dbg.DebugTrace("run {0} {1}", application, insert_out_tcp);
				NetUtilities.RunCommandResult result_out_tcp = NetUtilities.RunCommand(application, insert_out_tcp, 3000);

				Dbg.DebugTrace("delete={0} udp.in={1} udp.out={2} tcp.in={3} tcp.out={4}",
					r,
					result_in_udp, result_out_udp,
					result_in_tcp, result_out_tcp);

				// All four adds must report SUCCESS. As on the XP path, the delete result is
				// ignored.
				return (NetUtilities.RunCommandResult.SUCCESS == result_in_udp &&
						NetUtilities.RunCommandResult.SUCCESS == result_out_udp &&
						NetUtilities.RunCommandResult.SUCCESS == result_in_tcp &&
						NetUtilities.RunCommandResult.SUCCESS == result_out_tcp);
            }

            // Reached only when there is no entry assembly.
            return false;
        }

		#endregion

		#region XML based helper collections and active state


		/// <summary>
		/// a collection of all defined time zones
		/// </summary>
		public static TimeZoneHelperCollection AllTimeZoneHelpers
		{
			// Both accessors forward to TimeZoneHelper.AllTimeZoneHelpers, which loads under a
			// lock on first read. The internal setter lets code in this assembly swap the cached
			// collection, as TimeZoneHelperCollection.SaveDefaultToFile does while it builds
			// default data.
			get { return TimeZoneHelper.AllTimeZoneHelpers; }
			internal set { TimeZoneHelper.AllTimeZoneHelpers = value; }
		}

        /// <summary>
        /// a collection of Urn-Uuid prefixes to differentiate Illustra and aggregate IllustraConnect products
        /// </summary>
        public static UrnUuidPrefixCollection AllPrefixes
        {
            get
            {
                // The collection loads on first access only. If LoadOrCreateWithExtensions throws,
                // the field stays null, null is returned this time, and the next access tries the
                // load again.
                if (null == allPrefixes)
                {
                    // create the collection from XML file, if possible.
                    try
                    {
                        allPrefixes = UrnUuidPrefixCollection.LoadOrCreateWithExtensions();
                    }
                    catch (Exception ex)
                    {
                        DiagnosticHelper.ReportException(ex, "loading AllPrefixes");

                        if (Dbg.ContainsThreadAbortException(ex))
                            throw;
                    }
                }

                return allPrefixes;
            }
        }

		#endregion

		#region Miscellaneous Helper methods

		/// <summary>
		/// Given the IP address of the device, this will provide the 'base' of the IP address.
		/// The base will contain from the beginning of the address to the penultimate period, and has the 'end/host octet' removed.
		/// So if the IP address is xxx.yyy.zzz.vvv, then it will return xxx.yyy.zzz                                               
		/// </summary>
		/// <param name="fullIP">The full IP.</param>
		/// <returns>Returns the Subnet String</returns>
		public static string ExtractSubnetStringFromFullIPv4(String fullIP)
		{
			if (string.IsNullOrEmpty(fullIP))
			{
				Dbg.ErrorTrace("ArgumentNullException: fullIP");
				return string.Empty;
			}

			if (!NetUtilities.IsIPv4(fullIP))
			{
				Dbg.ErrorTrace("ArgumentException: fullIP: not IPv4: {0}", fullIP);
				return string.Empty;
			}

			string resultBase = fullIP;
			if (!string.IsNullOrEmpty(resultBase))
			{
				try
				{
					resultBase = resultBase.Substring(0, resultBase.LastIndexOf('.'));
					return resultBase;
				}
				catch (Exception ex)
				{
					Dbg.ReportException(ex, "\"{0}\".LastIndexOf('.')", resultBase);

					if (Dbg.ContainsThreadAbortException(ex))
						throw;
				}
			}

			if (fullIP.Contains("://") || fullIP.Contains(":\\\\"))
			{
				try
				{
					Uri uri = new Uri(fullIP);
					fullIP = uri.Host;
				}
				catch (Exception ex)
				{
					DiagnosticHelper.ReportException(ex, "uri: {0}", fullIP);

					if (Dbg.ContainsThreadAbortException(ex))
						throw;

					return string.Empty;
				}
			}

			string subnetIP = "";
			try
			{
				//find last period
				int lastIndex = fullIP.LastIndexOf(".");
				if (-1 != lastIndex)
				{
					// cut off any characters after and including period (last octet)
					subnetIP = fullIP.Substring(0, lastIndex);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);

				if (Dbg.ContainsThreadAbortException(ex))
					throw;
			}

			return subnetIP;
		}

		/// <summary>
		/// Given the service address, extracts the actual IP address
		/// </summary>
		/// <param name="xAddress">The x address.</param>
		/// <returns>The IP Address</returns>
		public static string ExtractIPFromServiceAddress(string xAddress)
		{
			// Returns the host part of one service address. Addresses with a scheme are first
			// passed to NetUtilities.RebuildUri, and its Host is returned; for IPv6, Uri.Host
			// keeps the square brackets, as in [fe80::1]. The manual scan below runs when
			// RebuildUri gives null, when Host throws, or when no scheme marker is present, and it
			// returns an empty string for input without "://".
			if (string.IsNullOrEmpty(xAddress))
			{
				Dbg.ErrorTrace("ArgumentNullException: xAddress");
				return string.Empty;
			}

			// Either "://" or a colon followed by two backslashes counts as a scheme marker here.
			if (xAddress.Contains("://") || xAddress.Contains(":\\\\"))
			{
				Uri uri = NetUtilities.RebuildUri(xAddress);
				if (null != uri)
				{
					try
					{
						return uri.Host;
					}
					catch (Exception ex)
					{
						Dbg.ReportException(ex, ".Host from {0}", uri);

						if (Dbg.ContainsThreadAbortException(ex))
							throw;
					}
				}
			}

			// find start of IP (could be localhost:port(#) or eth0:port(#) or just port(#))
			string ip = "";
			if (xAddress.Contains("://["))
			{
				// IPv6: chop off: scheme:// [ ip-address ] [:port] [path] [#anchor] [,...]
				int startBracket = xAddress.IndexOf("[");
				int endBracket = xAddress.IndexOf("]");
				if (startBracket > 0 && endBracket > startBracket)
				{
					ip = xAddress.Substring(startBracket, endBracket - startBracket + 1);
				}
			}
			else
			{
				// IPv4: chop off: schema://ip-address[:port][/sub/path][/sub/path][?query][#frag][ ]
				try
				{
					int startIP = xAddress.IndexOf("://");
					int endIP = xAddress.IndexOf(":", startIP + 3);
					if (-1 == endIP)
					{
						// NO PORT: find slash, or length
						endIP = xAddress.IndexOf("/", startIP + 3);
					}
					if (-1 == endIP)
					{
						// no slash, either ... just take the rest of the address:
						endIP = xAddress.Length;
					}
					// startIP is -1 when there is no "://", which leaves ip empty.
					if (-1 != startIP && -1 != endIP)
					{
						ip = xAddress.Substring(startIP + 3, endIP - (startIP + 3));
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex.Message);

					if (Dbg.ContainsThreadAbortException(ex))
						throw;
				}
			}

			return ip;
		}

		/// <summary>
		/// Determines the port for service address.
		/// </summary>
		/// <param name="xAddress">The x address.</param>
		/// <returns></returns>
		public static int ExtractPortFromServiceAddress(string xAddress)
		{
			Uri uri = NetUtilities.RebuildUri(xAddress);
			if (null != uri)
			{
				int port = uri.Port;
				if (0 != port)
					return port;
			}

			if (!string.IsNullOrEmpty(xAddress))
			{
				try
				{
					// chop off: scheme:// [ ip-address ] [:port] [path] [#anchor] [,...]
					int colonIndex = xAddress.IndexOf("://");
					if (colonIndex >= 0)
					{
						// Adding 3 moves past "://" onto the first host character.
						colonIndex += 3;
					}
					if (colonIndex > 0 && xAddress[colonIndex] == '[')
					{
						// IPv6: skip past matching bracket
						colonIndex = xAddress.IndexOf(']');
					}
					if (colonIndex > 0)
					{
						// IPv4: find colon preceding port value
						colonIndex = xAddress.IndexOfAny(new[] { ':', '/', }, colonIndex);
						if (colonIndex > 0 && xAddress[colonIndex] == ':')
						{
							// begin at port value
							++colonIndex;
						}
						// When no ':' or '/' follows the host, there is no port; colonIndex moves
						// to the end, so the slice below is empty and the default is used.
						if (colonIndex < 0)
						{
							colonIndex = xAddress.Length;
						}
					}
					if (colonIndex > 0)
					{
						int colonLength = xAddress.IndexOfAny(new[] { '/' }, colonIndex);
						if (colonLength < 0)
						{
							colonLength = xAddress.Length;
						}
						if (colonLength > colonIndex)
						{
							int valuePort = 0;
							// TryParse rejects any non-numeric slice, such as a port followed
							// directly by a query string like 80?x, which then falls back to the
							// scheme default.
							if (int.TryParse(xAddress.Substring(colonIndex, colonLength - colonIndex), out valuePort))
							{
								return valuePort;
							}
						}
					}

					// Return a default, if given a HTTPS:// address
					if (xAddress.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
						return 443;

					// A scheme other than https, or no "://" at all, gives 80. The 0 below is
					// returned only for null or empty input, or when the scan throws, for example
					// on an address that ends right after "://".
					return 80;
				}
				catch (Exception ex)
				{
					Trace.WriteLine(string.Format("{0}: {1}", ex.GetType().Name, ex.Message));

					if (Dbg.ContainsThreadAbortException(ex))
						throw;
				}
			}

			return 0;
		}

		/// <summary>
		/// Extracts the X addresses from the service address
		/// </summary>
		/// <param name="xAddress">The x address.</param>
		/// <param name="secureAddress">if set to <c>true</c> [gets secure address].</param>
		/// <returns>The List of addresses</returns>
		public static List<string> ExtractXAddressesFromServiceAddress(string xAddress, bool secureAddress)
		{
			List<String> addresses = new List<string>();

			if (!string.IsNullOrEmpty(xAddress))
			{
				try{
					foreach (String xAddr in xAddress.Split(' '))
					{
						// if secure, looking for https, else non-secure
						if ((!secureAddress && xAddr.StartsWith(HttpPrefix, StringComparison.OrdinalIgnoreCase)) ||	// !https
						    (secureAddress && xAddr.StartsWith(HttpsPrefix, StringComparison.OrdinalIgnoreCase)))		// https
						{
							addresses.Add(xAddr);
						}
					}
				}catch(Exception ex)
				{
					Trace.WriteLine(ex.Message);

					if (Dbg.ContainsThreadAbortException(ex))
						throw;
				}
			}

			return addresses;
		}

		/// <summary>
		/// Determines whether [is illustra connect device] [the specified UUID].
		/// </summary>
		/// <param name="uuid">The UUID.</param>
		/// <returns>
		/// 	<c>true</c> if [is illustra connect device] [the specified UUID]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsRalraViaDevice(string uuid)
		{
			// A UUID counts as known when any entry in AllPrefixes matches it through
			// FindByPrefix, which ignores case and drops any leading text up to the last colon,
			// such as urn:uuid:. Null or empty input returns false without touching the
			// collection.
			if (string.IsNullOrEmpty(uuid))
				return false;

			// we'll use Urn Prefixes like: AD508AC0-93D8-11DF-981C-
			UrnUuidPrefix providedPrefix = AllPrefixes.FindByPrefix(uuid);
			return (null != providedPrefix);	// match any known and enabled prefix
		}

		/// <summary>
		/// Determines whether [is ip speed dome] [the specified UUID].
		/// </summary>
		/// <param name="uuid">The UUID.</param>
		/// <returns>
		/// 	<c>true</c> if [is ip speed dome] [the specified UUID]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsIpSpeedDome(string uuid)
		{
			// Dome decides between IsDome ("Yes") and IsFixed ("No"). An entry whose Dome is
			// "Unknown" or missing is neither, so both methods return false for it. An unknown
			// UUID is also false, because FindByPrefix returns null for null, empty or unmatched
			// input.
			UrnUuidPrefix providedPrefix = AllPrefixes.FindByPrefix(uuid);
			if (null == providedPrefix)
				return false;
			return (true == providedPrefix.IsDome);
		}

		/// <summary>
		/// Determines whether [is fixed camera] [the specified UUID].
		/// </summary>
		/// <param name="uuid">The UUID.</param>
		/// <returns>
		/// 	<c>true</c> if [is fixed camera] [the specified UUID]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsFixedCamera(string uuid)
		{
			// The counterpart of IsIpSpeedDome: true only when the matched entry's Dome text is
			// "No", in any letter case.
			UrnUuidPrefix providedPrefix = AllPrefixes.FindByPrefix(uuid);
			if (null == providedPrefix)
				return false;
			return (true == providedPrefix.IsFixed);
		}

        /// <summary>
        /// Determines whether [is illustra connect onvif device] [the specified UUID].
        /// </summary>
        /// <param name="uuid">The UUID.</param>
        /// <returns>
        /// 	<c>true</c> if [is illustra connect onvif device] [the specified UUID]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsIllustraConnectOnvifDevice(string uuid)
        {
            // True only when the matched entry's Onvif text is "Yes", compared after upper-casing.
            UrnUuidPrefix providedPrefix = AllPrefixes.FindByPrefix(uuid);
            if (null == providedPrefix)
                return false;
            return (true == providedPrefix.IsOnvif);
        }

        /// <summary>
        /// Determines whether [is illustra connect
        /// Melralin device] [the specified UUID].
        /// </summary>
        /// <param name="uuid">The UUID.</param>
        /// <returns>
        /// 	<c>true</c> if [is illustra connect melralin device] [the specified UUID]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsIllustraConnectMelralinDevice(string uuid)
        {
            // Reads the Melralin flag of the UUID's prefix entry. This is independent of
            // Device.DeviceType, which IsMelralinDevice checks instead.
            UrnUuidPrefix providedPrefix = AllPrefixes.FindByPrefix(uuid);
            if (null == providedPrefix)
                return false;
            return (true == providedPrefix.IsMelralin);
        }

        /// <summary>
        /// Determines whether [is illustra connect Onvif and
        /// Melralin device] [the specified UUID].
        /// </summary>
        /// <param name="uuid">The UUID.</param>
        /// <returns>
        /// 	<c>true</c> if [is illustra Onvif and Melralin device] [the specified UUID]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsIllustraConnectOnvifMelralinDevice(string uuid)
        {
            // Both flags must be "Yes". In the default list built by SaveDefaultToFile, only the
            // four i400 v2 entries have both.
            UrnUuidPrefix providedPrefix = AllPrefixes.FindByPrefix(uuid);
            if (null == providedPrefix)
                return false;
            return (true == providedPrefix.IsOnvif && true == providedPrefix.IsMelralin);
        }

        /// <summary>
        /// Determines whether the specified device is an Melralin
        /// device.
        /// </summary>
        /// <param name="dev">The device.</param>
        /// <returns>
        /// 	<c>true</c> if the specified device is melralin device; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsMelralinDevice(Device dev)
        {
			// Null-safe wrapper: a null device is not Melralin; otherwise the DeviceType overload
			// decides.
			return (null != dev && IsMelralinDevice(dev.DeviceType));
        }

        /// <summary>
        /// Determines whether the specified device type is an Melralin
        /// device.
        /// </summary>
        /// <param name="devType">The device type.</param>
        /// <returns>
        /// 	<c>true</c> if the specified device type is melralin device; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsMelralinDevice(DeviceType devType)
        {
            // The result depends on the discovered DeviceType alone, not on the UUID prefix
            // table's Melralin flag.
            bool isMelralin = false;

			// Only the two DeviceType values MelralinH and MelralinM count.
			if (DeviceType.MelralinH == devType ||
				DeviceType.MelralinM == devType)
            {
                isMelralin = true;
            }

            return isMelralin;
        }

        /// <summary>
        /// Gets the mac address from UUID.
        /// </summary>
        /// <param name="uuid">The UUID.</param>
        /// <returns>The MAC Address or Empty if it couldn't be determined</returns>
        public static string GetMacAddressFromUUID(string uuid)
        {
            // Only UUIDs that match a known prefix are converted. The text after the last '-' must
            // be exactly 12 characters; it is split into six pairs, upper-cased and joined with
            // MacAddressSeparator, so the tail a1b2c3d4e5f6 becomes A1-B2-C3-D4-E5-F6. The
            // characters are not checked to be hex digits. Any other shape gives an empty string.
            string result = "";

            if (IsRalraViaDevice(uuid))
            {
                // Indexes the last slash/dash
                int lastIndex = uuid.LastIndexOf(UuidSeparator);

                if (-1 != lastIndex)
                {
                    // Extract the MAC address
                    string macAddress = uuid.Substring(lastIndex + 1);

                    //see if the mac is only the 12 hex chars.
                    if (12 == macAddress.Length)
                    {
                        // Have to add the separators in again
                        result = macAddress.Substring(0, 2).ToUpper();
                        result += MacAddressSeparator;
                        result += macAddress.Substring(2, 2).ToUpper();
                        result += MacAddressSeparator;
                        result += macAddress.Substring(4, 2).ToUpper();
                        result += MacAddressSeparator;
                        result += macAddress.Substring(6, 2).ToUpper();
                        result += MacAddressSeparator;
                        result += macAddress.Substring(8, 2).ToUpper();
                        result += MacAddressSeparator;
                        result += macAddress.Substring(10, 2).ToUpper();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Extracts MAC address from IPv6 address.
        /// </summary>
        /// <param name="ipv6HostAddress">The IPv6 host address.</param>
        /// <returns>
        /// 	<c>MAC Address</c> (or empty).
        /// </returns>
        public static string GetMacAddressFromIPv6Host(string ipv6HostAddress)
        {
            // check params
            if (String.IsNullOrEmpty(ipv6HostAddress))
            {
                // Unlike most helpers here, empty input throws instead of returning an empty
                // string.
                throw new ArgumentNullException("ipv6HostAddress");
            }

			// long format IPv6 is at least 41 chars on IPv4-clients
			if (ipv6HostAddress.Length < 41)
			{
				// The check below expects the bracketed, fully expanded form: eight four-digit
				// groups, seven colons and two brackets make 32 + 7 + 2 = 41 characters. Shorter
				// input is expanded by NetUtilities.LongFormIPAddress first.
				ipv6HostAddress = NetUtilities.LongFormIPAddress(ipv6HostAddress);
			}

            string deviceMac = String.Empty;
            DiagnosticHelper.DetailedWriteLine("{0}: debug: GetMacAddressFromIPv6Host: {1}", DiagnosticHelper.CurrentLocation, ipv6HostAddress);
            IPAddress addr;
            // Accepts only link-local addresses whose interface identifier contains the FF:FE
            // filler of a MAC-derived (EUI-64) identifier. In
            // [FE80:0000:0000:0000:0211:22FF:FE33:4455] the sixth group starts at index 26, so
            // Substring(28, 5) reads FF:FE across the colon at index 30.
            if (ipv6HostAddress.StartsWith("[FE80:0000:0000:0000:", StringComparison.OrdinalIgnoreCase)
                && String.Compare(ipv6HostAddress.Substring(28, 5), "FF:FE", StringComparison.OrdinalIgnoreCase) == 0
                && IPAddress.TryParse(ipv6HostAddress, out addr))
            {
                // Bytes 8 to 15 hold the interface identifier. Bytes 11 and 12 are the FF FE
                // filler, so the MAC is taken from bytes 8, 9, 10, 13, 14 and 15.
                byte[] addressBytes = addr.GetAddressBytes();
                byte[] macBytes = new byte[6];
                macBytes[0] = addressBytes[8];
                macBytes[1] = addressBytes[9];
                macBytes[2] = addressBytes[10];
                macBytes[3] = addressBytes[13];
                macBytes[4] = addressBytes[14];
                macBytes[5] = addressBytes[15];
                
                // "inverted bit of the universal/local flag" ... 11111101 11111011 :: 0xFD 0xFB
                macBytes[0] = (byte) (macBytes[0] & 0xFD);

                // Bit 0x02 of the first byte is inverted when such an identifier is formed.
                // Clearing it with 0xFD restores MACs that had the bit clear, which covers
                // universally administered addresses. Trace: 0211:22FF:FE33:4455 gives the bytes
                // 02 11 22 33 44 55; then 0x02 & 0xFD = 0x00, and the output is 00-11-22-33-44-55.
                deviceMac = String.Format("{0:X2}{6}{1:X2}{6}{2:X2}{6}{3:X2}{6}{4:X2}{6}{5:X2}", 
                    macBytes[0], macBytes[1], macBytes[2], macBytes[3], macBytes[4], macBytes[5], 
                    DiscoveryHelper.MacAddressSeparator);
                DiagnosticHelper.DetailedWriteLine("{0}: debug: GetMacAddressFromIPv6Host: {1}; MAC: {2}", 
                    DiagnosticHelper.CurrentLocation, ipv6HostAddress, deviceMac);
            }
            return deviceMac;
        }

        /// <summary>
        /// See if the current platform is older than WinVista
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if windows XP or less; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsWindowXP()
        {
            // Version 6.0 is Windows Vista, so any lower OSVersion counts as XP or older.
            bool isXP = false;

            OperatingSystem os = Environment.OSVersion;
            Dbg.DebugTrace("Platform={0} ServicePack={1} Versoin={2}", os.Platform, os.ServicePack, os.Version);
            if (new Version(6, 0) > os.Version)
            {
                isXP = true;
            }

            return isXP;
        }

        /// <summary>
        /// Get the interface index of the specified IP address, which should be local in this system
        /// </summary>
        /// <param name="interfaceAddress">The interfaceAddress.</param>
        /// <returns>(the Index value of the network interface or empty)</returns>
        private static string GetInterfaceIndex(string interfaceAddress)
        {
            // Finds the interface that carries the given address and returns its index as text, or
            // an empty string. Only Ethernet-type interfaces are scanned, so an address on a
            // Wireless80211 or other interface type is never found. Addresses are compared as
            // text, ignoring case, so the caller must pass the same notation that
            // IPAddress.ToString produces, for example IPv6 without brackets.
            string interfaceIndex = "";
            bool isFound = false;
            NetworkInterface[] theInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            for (int networkInterfaceX = 0; networkInterfaceX < theInterfaces.Length && false == isFound; networkInterfaceX++)
            {
                if (NetworkInterfaceType.Ethernet == theInterfaces[networkInterfaceX].NetworkInterfaceType)
                {
                    IPInterfaceProperties ipProperties = theInterfaces[networkInterfaceX].GetIPProperties();

                    for (int ipX = 0; ipX < ipProperties.UnicastAddresses.Count && false == isFound; ipX++)
                    {
                        String unicastAddress = ipProperties.UnicastAddresses[ipX].Address.ToString();

                        // match interface address IP to our selected IP
                        if (interfaceAddress.Equals(unicastAddress, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The index comes from the interface, not from the matched address.
                            // Its IPv4 index is preferred even when the match was an IPv6 address;
                            // the IPv6 index is used only when no IPv4 properties are returned or
                            // reading them throws.
                            try
                            {
                                IPv4InterfaceProperties networkInfo = theInterfaces[networkInterfaceX].GetIPProperties().GetIPv4Properties();
                                if (null != networkInfo)
                                {
                                    interfaceIndex = networkInfo.Index.ToString();
                                    isFound = true;
                                    // break leaves the address loop, and isFound then stops the
                                    // interface loop.
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                Dbg.ReportException(ex, "getting IPv4.Index for {0}", unicastAddress);

                                if (Dbg.ContainsThreadAbortException(ex))
                                    throw;
                            }

                            try
                            {
                                IPv6InterfaceProperties networkInfo = theInterfaces[networkInterfaceX].GetIPProperties().GetIPv6Properties();
                                if (null != networkInfo)
                                {
                                    interfaceIndex = networkInfo.Index.ToString();
                                    isFound = true;
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                Dbg.ReportException(ex, "getting IPv6.Index for {0}", unicastAddress);

                                if (Dbg.ContainsThreadAbortException(ex))
                                    throw;
                            }
                        }
                    }
                }
            }
            return interfaceIndex;
        }

        /// <summary>
        /// package a supplied MAC string the way expected by the <see cref="UrnUuidPrefix"/>
        /// </summary>
        /// <param name="macAddress">The mac address.</param>
        /// <returns></returns>
        public static string ConvertMacToUuidMac(string macAddress)
        {
            // Normalizes a MAC to the bare 12-character form that GetMacAddressFromUUID expects in
            // a UUID tail: upper-case, with '-' and ':' removed. Longer results keep only their
            // last 12 characters; shorter ones are returned as they are. 00-11-22-33-44-55 becomes
            // 001122334455, and null becomes an empty string.
            string repackedMac = "";
            try
            {
                // strip
                repackedMac = (macAddress ?? "")
                                .ToUpperInvariant()
                                .Replace(UuidSeparator, "")
                                .Replace(":", "");

                // take last six bytes
                if (12 < repackedMac.Length)
                    repackedMac = repackedMac.Substring(repackedMac.Length - 12);
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "while ConvertMacToUuidMac");

                if (Dbg.ContainsThreadAbortException(ex))
                    throw;
            }

            return repackedMac;
        }

		#endregion

		#region device snapshot related

		public static Image GetSnapshotFromDevice(Device dev, string username, string password)
		{
			// Throws for a null device. Otherwise internalGetSnapshotFromDevice returns either a
			// decoded snapshot or a drawn text image, unless an exception escapes it.
			if (null == dev)
			{
				throw new ArgumentNullException("device");
			}

			return internalGetSnapshotFromDevice(dev, username, password);
		}

        /// <summary>
        /// Delegated by <see cref="GetSnapshotFromDevice(Device, String, String)"/> to get diagnostic info as an Image.
        /// </summary>
        /// <param name="device">device to get diagnostic info from</param>
        /// <param name="text">text info to display for the device above</param>
        /// <returns></returns>
        private static Image internalGetTextImage(Device device, string text)
        {
			// Draws diagnostic text in place of a snapshot: a header with the access type, IP,
			// MAC, NIC and URL of the device, followed by the given text, in crimson on a
			// transparent bitmap sized to fit. device must not be null.
			Dbg.WarningTrace("{0}: {1}", device, text);

        	Bitmap theImage = null;						// default
            string diagInfo = string.Empty;				// default
            string vendorInfo = string.Empty;			// default
			
			// The label comes from DeviceType: both Melralin types show CGI, and any value not
			// listed is traced as an error and shown as Unknown.
			switch(device.DeviceType)
			{
				case DeviceType.MelralinH:
				case DeviceType.MelralinM:
                    vendorInfo = "CGI";
					break;
				case DeviceType.Onvif:
				    vendorInfo = "ONVIF";
					break;
				case DeviceType.IAPI:
				    vendorInfo = "IAPI";
					break;
				case DeviceType.Unknown:
				    vendorInfo = "Unknown";
					break;
				default:
				    vendorInfo = "Unknown";
					Dbg.ErrorTrace("device.DeviceType == {0}", device.DeviceType);
					break;
			}

			// preface the connection info
			if (DiagnosticHelper.IsAdvancedMode())
			{
				diagInfo += "Advanced Diagnostics Mode\n\n";
			}
			// Device fields are printed as they are, so a null MAC or NIC address shows as an
			// empty value.
			diagInfo += string.Format("TYPE: {0}\n", vendorInfo);
			diagInfo += string.Format("IP  : {0}\n", device.IpAddress);
			diagInfo += string.Format("MAC : {0}\n", device.MacAddress);
			diagInfo += string.Format("NIC : {0}\n", device.SubnetIpAddress);
			// The AUTH line appears only when a username or password is set, and its text comes
			// from DisplayCredentials.
			if (!string.IsNullOrEmpty(device.Username) ||
			    !string.IsNullOrEmpty(device.Password))
			{
				diagInfo += string.Format("AUTH: {0}\n", TORLEVO.Enterprise.OnvifClient.onvifClient.DisplayCredentials(device.Username, device.Password));
			}
			// The query string is broken onto indented lines so a long snapshot URL fits the
			// picture; a null SnapshotUri shows as empty.
			diagInfo += string.Format("URI : {0}\n", (device.SnapshotUri ?? string.Empty).Replace("?", "\n       ?").Replace("&", "\n       &"));

			// append device specific info
			diagInfo += "\n" + text;

            // --- all the head and introduction, then diagnostics ---
            if (null == diagnosticsFont)
            {
                // The Courier New font is created once and kept in a static field for all later
                // calls; a monospaced face keeps the labels aligned.
                diagnosticsFont = new Font("Courier New", 14, FontStyle.Regular, GraphicsUnit.Point);
            }

            // MeasureText returns the text's size in pixels, and 50 is added to both width and
            // height, so text measuring 400 by 300 yields a 450 by 350 bitmap with room for the
            // padding flag and the edges.
            Size diagSize = TextRenderer.MeasureText(diagInfo, diagnosticsFont);
            // add memory font padding
            diagSize.Width += 50;
            diagSize.Height += 50;

            Rectangle diagTextArea = new Rectangle(0, 0, diagSize.Width, diagSize.Height);
            // The bitmap goes back to the caller, which owns it; only the Graphics object is
            // disposed here.
            theImage = new Bitmap(diagTextArea.Width, diagTextArea.Height);
            using (Graphics gfx = Graphics.FromImage(theImage))
            {
                // title + diagnostics
                gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                gfx.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                gfx.Clear(Color.Transparent);	// same as SnapshotBackColor
                // NoPrefix keeps '&' characters, common in URL query strings, from being treated
                // as mnemonic markers. VerticalCenter places the text block in the middle of the
                // padded area.
                TextRenderer.DrawText(gfx, diagInfo, diagnosticsFont, diagTextArea, Color.Crimson, Color.Transparent,
                                      TextFormatFlags.ExpandTabs |
                                        TextFormatFlags.ExternalLeading |
                                        TextFormatFlags.NoPrefix |
                                        TextFormatFlags.VerticalCenter |
                                        TextFormatFlags.LeftAndRightPadding
                                      );
            }
            return theImage;
        }

        /// <summary>
        /// Common Snapshot acquisition mechanism
        /// </summary>
        /// <param name="imageStream">The image stream.</param>
        /// <param name="maxSize">The expected content length.</param>
        /// <param name="msTimeout">The read timeout in milliseconds (defaults to 1 second).</param>
        /// <returns>returns the Snapshot Image if retrieved (or none)</returns>
        private static Image internalGetSnapshotFromStream(Stream imageStream, int maxSize, int msTimeout)
        {
			// Decodes an image from imageStream on a separate thread and waits at most msTimeout
			// milliseconds for it. Returns null for null input, a failure or a timeout, and a
			// msTimeout of zero or less becomes 1000. maxSize only triggers the warning when the
			// response had no Content-Length; it does not limit what is read.
			if (null == imageStream)
				return null;

			if (0 >= msTimeout)
				msTimeout = 1000;	// ms

			if (0 >= maxSize)
				Dbg.WarningTrace("no Content-Length! will try to get image from stream anyway.");

			Image resultImage = null;
            if (null != imageStream)
            {
                try
                {
                    // ReadTimeout bounds each blocking read on the stream. A stream that does not
                    // support timeouts throws here, and the outer catch turns that into a null
                    // result.
                    imageStream.ReadTimeout = msTimeout;

					Dbg.DebugTrace("fork: worker thread for no more than {0} ms to get image.", msTimeout);
					// The worker assigns the captured resultImage, and the calling thread reads it
					// once Join returns or the worker has been aborted.
					Thread worker = new Thread(delegate()
					                           	{
						                           	// protect ourselves and take the current thread lifetime status:
						                           	using (new ThreadLifetime())
						                           	{
						                           		Dbg.ThreadName = "imageStream";
						                           		Dbg.DebugTrace("forked: worker thread for no more than {0} ms to get image.", msTimeout);
						                           		try
						                           		{
						                           			// Image.FromStream keeps reading from its stream for
						                           			// the life of the image, so a clone is returned
						                           			// instead. That lets the caller close the response
						                           			// stream in its finally block while the image stays
						                           			// usable.
						                           			Image img = Image.FromStream(imageStream);
						                           			resultImage = (Image) img.Clone();
															Dbg.DebugTrace("forked: worker thread SUCCESS getting image within {0} ms.", msTimeout);
														}
						                           		catch (Exception ex)
						                           		{
						                           			Dbg.ReportException(ex);

						                           			if (Dbg.ContainsThreadAbortException(ex))
						                           				throw;
						                           		}
						                           	}
					                           	});
					worker.Start();
					// If Join times out, the worker is aborted; resultImage then stays null unless
					// the worker had already assigned it.
					if (!worker.Join(msTimeout))
					{
						worker.Abort();
						Dbg.WarningTrace("fork: worker thread timed out {0} ms! getting image.", msTimeout);
					}
                }
                catch (Exception ex)
                {
                    // Reached when setting ReadTimeout or starting the thread fails; the result
                    // stays null.
                    Dbg.ReportException(ex);

					if (Dbg.ContainsThreadAbortException(ex))
						throw;
                }
            }

            return resultImage;
        }

        /// <summary>
        /// Common Snapshot acquisition mechanism
        /// </summary>
        /// <param name="targetNIC">The local interface to use.</param>
        /// <param name="urlText">The snapshot URL.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="timeoutSeconds">The timeout in seconds.</param>
        /// <returns>returns the Snapshot Image if retrieved (or none)</returns>
        private static Image internalGetSnapshotFromUrl(string targetNIC, string urlText, string username, string password, int timeoutSeconds)
        {
			// Fetches an image from a URL through a request built by
			// NetUtilities.CreateFocusedWebRequest for targetNIC. timeoutSeconds is used twice,
			// converted to milliseconds each time: once as the request timeout and once as the
			// decoding wait. Returns null for an empty URL or any failure.
			if (String.IsNullOrEmpty(urlText))
				return null;

			Image imageResult = null;
			try
			{
				HttpWebRequest request = NetUtilities.CreateFocusedWebRequest(targetNIC, urlText);
				request.Accept = "*/*";
				request.AllowWriteStreamBuffering = true;
				request.Timeout = timeoutSeconds*1000;

				if (!string.IsNullOrEmpty(username))
				{
					// automatically handles passwords for both IPv4 and IPv6
					string authInfo = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password));
					request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
					request.Headers.Add("Authorization", authInfo);
				}

				// ContentLength is -1 when the server sends no length. After the int cast, that
				// takes the warning branch in internalGetSnapshotFromStream.
				var response = (HttpWebResponse) request.GetResponse();
				imageResult = internalGetSnapshotFromStream(response.GetResponseStream(), (int) response.ContentLength, timeoutSeconds*1000);
			}
			catch(Exception ex)
			{
				Dbg.ReportException(ex, "NIC: {0} imageURL: {1}", targetNIC, urlText);

				if (Dbg.ContainsThreadAbortException(ex))
					throw;
			}

            return imageResult;
        }

        /// <summary>
        /// Device control access to Snapshot acquisition mechanism
        /// </summary>
        /// <param name="dev">The dev.</param>
        /// <returns>returns the Snapshot Image if retrieved (or none)</returns>
        private static Image internalGetSnapshotFromDevice(Device dev, string username, string password)
        {
            // reset so if we error out, this flag gets reset
            bool success = false;

			// Runs the checks in order and returns a text image at the first one that fails:
			// device visible from its NIC, snapshot URL refreshed if marked as expiring, URL
			// present, TCP port open, then an HTTP GET whose body is decoded and transformed. Both
			// network steps run inside an OptionalArpTableLock. success is set only when a real
			// image was decoded, and only then is dev.CommunicationSuccessful called.
			Image theImage = null;
			Stream responseStream = null;
			HttpWebResponse response = null;

            // In the trace, the password appears only as a fixed row of asterisks, or not at all
            // when empty; the username is logged as given.
            string snapshotUri = dev.SnapshotUri;
        	DiagnosticHelper
				.DetailedWriteLine("{0}: debug: GetSnapshotFromDevice: cred={1}:{2}; URL={3}",
					DiagnosticHelper.CurrentLocation,
					username, string.IsNullOrEmpty(password) ? string.Empty : "********",
					snapshotUri);

        	// A device outside the NIC's subnet gets no network attempt at all.
        	if (!dev.IsVisibleFromNic)
			{
				Dbg.ErrorTrace("Device is in a foreign subnet: {0}", dev);
				return internalGetTextImage(dev, "Foreign Subnet!");
			}

            // When the device's snapshot URL can expire, a fresh one is requested through
            // DeviceControl.Instance and stored on the device before use. An empty result is
            // caught by the check that follows.
            if (dev.SnaphotUriExpires)
			{
				DiagnosticHelper.WriteLine("{0}: warning: URL may have expired; refetching the URL (using device's normal credentials)",
					DiagnosticHelper.CurrentLocation);
            	dev.SnapshotUri = DeviceControl.Instance.GetUpdatedSnapshotUri(dev);
				snapshotUri = dev.SnapshotUri;
				DiagnosticHelper
					.DetailedWriteLine("{0}: debug: GetSnapshotFromDevice: cred={1}:{2}; URL={3}",
						DiagnosticHelper.CurrentLocation,
						username, string.IsNullOrEmpty(password) ? string.Empty : "********",
						snapshotUri);
			}

            // Covers both a device that never reported a URL and a refresh that returned none.
            if (string.IsNullOrEmpty(snapshotUri))
			{
				DiagnosticHelper.DetailedWriteLine("{0}: error: GetSnapshotFromDevice: Device has no snapshot url?",
					DiagnosticHelper.CurrentLocation);
				DiagnosticHelper.DetailedWriteLine(".Device              = {0}", dev);
				DiagnosticHelper.DetailedWriteLine(".CurrentStatus       = {0}", dev.CurrentStatus);
				DiagnosticHelper.DetailedWriteLine(".InformationObtained = {0}", dev.InformationObtained);
				return internalGetTextImage(dev, "No SnapshotUri");
			}

			// The Uri is constructed outside any try block, so a URL it cannot parse throws
			// UriFormatException to the caller instead of producing a text image.
			Uri uri = new Uri(snapshotUri);
			string host = uri.Host;
			string iF = dev.SubnetIpAddress;
			// Compares the address family of the URL host with that of the device's NIC address,
			// as NetUtilities.IsIPv4 judges them. If they differ, for example an IPv6 URL reached
			// from an IPv4 NIC, the request is sent from the address of the summary that
			// NetUtilities.GetOtherNicInfo returns for that NIC, when it returns one; otherwise iF
			// keeps the device's NIC address.
			bool isIPaddress = NetUtilities.IsIPv4(host);
			bool isInterface = NetUtilities.IsIPv4(iF);
			if (isIPaddress != isInterface)
			{
				Dbg.WarningTrace("Uri: {0} at IP {1} via NIC {2}", snapshotUri, host, iF);

				// for IPv4 host, take the IPv4 global; for IPv6, take the first IPv6 global route
				NetUtilities.GetNicInfoForNeighbor(dev.IpAddress);
				NetUtilities.NicInfoSummary src = NetUtilities.GetOtherNicInfo(NetUtilities.GetNicInfo(dev.SubnetIpAddress));
				if (null != src)
				{
					// change it:
					iF = src.IpAddress.ToString();
				}
			}

			try
			{
				// The probe holds an ARP lock only for its own duration. The lock is released at
				// the end of this using block, including on the early return, and a new one is
				// taken for the HTTP request below.
				using (DiscoveryHelper.OptionalArpTableLock opt = new DiscoveryHelper.OptionalArpTableLock(dev))
				{
					// is port open
					if (!NetUtilities.IsTcpPortOpen(uri.Host, uri.Port, 1))
					{
						// When the port is closed, the device's identifying fields are logged in
						// detail before the text image is returned.
						DiagnosticHelper.DetailedWriteLine("{0}: error: GetSnapshotFromDevice: Device snapshot url port not open!",
							DiagnosticHelper.CurrentLocation);
						DiagnosticHelper.DetailedWriteLine(".UrnUuid             = {0}", dev.UrnUuid);
						DiagnosticHelper.DetailedWriteLine(".CurrentStatus       = {0}", dev.CurrentStatus);
						DiagnosticHelper.DetailedWriteLine(".InformationObtained = {0}", dev.InformationObtained);
						DiagnosticHelper.DetailedWriteLine(".MacAddress          = {0}", dev.MacAddress);
						DiagnosticHelper.DetailedWriteLine(".SubnetIpAddress     = {0}", dev.SubnetIpAddress);
						DiagnosticHelper.DetailedWriteLine(".IpAddress           = {0}", dev.IpAddress);
						DiagnosticHelper.DetailedWriteLine(".SnapshotUri         = {0}", dev.SnapshotUri);
						return internalGetTextImage(dev, "SnapshotUri TCP port is not open!");
					}
				}
			}
			catch(Exception ex)
			{
				DiagnosticHelper.ReportException(ex, "while testing snapshot TCP access : {0}", snapshotUri);

				if (Dbg.ContainsThreadAbortException(ex))
					throw;

				// A thread abort is rethrown first; any other probe exception becomes a text image
				// that names its type and message.
				return internalGetTextImage(dev, string.Format("{0}:\n{1}", ex.GetType().Name, ex.Message));
			}

			try
			{
				using (DiscoveryHelper.OptionalArpTableLock opt = new DiscoveryHelper.OptionalArpTableLock(dev))
				{
					// iF may have been switched to the other NIC address above.
					HttpWebRequest request = NetUtilities.CreateFocusedWebRequest(iF, snapshotUri);
					request.Accept = "*/*";
					request.AllowWriteStreamBuffering = true;

					const int maxSeconds = 20;
					const int minSeconds = 2;
					// The configured timeout is clamped to 2..20 seconds: 0 becomes 2, 45 becomes
					// 20, and 10 stays 10. A clamped value is written back and saved so the stored
					// setting stays in range; a failed save is only reported.
					int timeoutSeconds = Math.Min(maxSeconds, Math.Max(minSeconds, Settings.Default.GetSnapshotTimeoutSeconds));

					if (timeoutSeconds != Settings.Default.GetSnapshotTimeoutSeconds)
					{
						// save this for later
						Settings.Default.GetSnapshotTimeoutSeconds = timeoutSeconds;
						try
						{
							Settings.Default.Save();
						}
						catch (Exception ex)
						{
							Dbg.ReportException(ex, "Saving Settings.GetSnapshotTimeout");

							if (Dbg.ContainsThreadAbortException(ex))
								throw;
						}
					}

					// The same number of seconds bounds GetResponse here and the image decoding
					// wait later, so a slow device can take up to about twice this long before a
					// text image appears.
					request.Timeout = timeoutSeconds * 1000;

					if (!string.IsNullOrEmpty(username))
					{
						// automatically handles passwords for both IPv4 and IPv6
						string authInfo = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password));
						// The Basic header is sent preemptively, as in internalGetSnapshotFromUrl,
						// and it carries the username and password passed to this method, not
						// necessarily the ones stored on the device.
						request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
						request.Headers.Add("Authorization", authInfo);
					}

					// GetResponse throws WebException for HTTP error statuses such as 401. Wrong
					// credentials therefore end in the catch below and show up as a text image
					// with the exception type and message.
					response = (HttpWebResponse) request.GetResponse();
					// A null response gets its own text image.
					if (null == response)
					{
						DiagnosticHelper.AlwaysWriteLine("{0}: error: NULL response from: {1}", DiagnosticHelper.CurrentLocation, snapshotUri);
						theImage = internalGetTextImage(dev, "SnapshotUri: null WebResponse!");
					}
					else
					{
						responseStream = response.GetResponseStream();

						// Note: sometimes it's NULL!!!!!
						if (null != responseStream)
						{
							// A null decode result, whether from the time limit or from data that
							// could not be decoded, is shown with the text "SnapshotUri:
							// timeout!", and success is cleared.
							theImage = internalGetSnapshotFromStream(responseStream, (int) response.ContentLength, timeoutSeconds*1000);
							success = (null != theImage);
							if (null == theImage)
							{
								theImage = internalGetTextImage(dev, "SnapshotUri: timeout!");
								success = false;
							}

							if ((Image) null != theImage)
							{
								// Rotate180FlipX equals a vertical flip (RotateNoneFlipY), so
								// FlipVertical mirrors the image top to bottom, and FlipHorizontal
								// mirrors it left to right. Values not listed in the switch leave
								// the image unchanged.
								switch (dev.SnapshotTransform)
								{
									case SnapshotTransform.None:
										break;
									case SnapshotTransform.FlipVertical:
										theImage.RotateFlip(RotateFlipType.Rotate180FlipX);
										break;
									case SnapshotTransform.FlipHorizontal:
										theImage.RotateFlip(RotateFlipType.RotateNoneFlipX);
										break;
									case SnapshotTransform.Rotate180:
										theImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
										break;
								}
							}
						}
						else
						{
							// Without a body stream, the text image shows the HTTP status code and
							// description instead.
							DiagnosticHelper.WriteLine("{0}: debug: null stream from: {1}", DiagnosticHelper.CurrentLocation, snapshotUri);

							// Some cameras give no response stream (e.g. with no configured snapshot ... VM... ?)
							theImage = internalGetTextImage(dev, string.Format("HTTP: {0} : {1}", response.StatusCode, response.StatusDescription));
						}
					}
				}
			}
			catch (Exception ex)
			{
				DiagnosticHelper.ReportException(ex, "while getting snapshot image from : {0}", snapshotUri);

				// The text image is built before the thread-abort check, so it exists but is not
				// returned when the exception is rethrown.
				theImage = internalGetTextImage(dev, string.Format("{0}:\n{1}", ex.GetType().Name, ex.Message));

				if (Dbg.ContainsThreadAbortException(ex))
					throw;
			}
			finally
			{
				// The returned picture does not depend on the stream, because
				// internalGetSnapshotFromStream returns a clone, so both the stream and the
				// response can be closed here.
				if (null != responseStream)
					responseStream.Close();

				if (null != response)
					response.Close();
			}

            // Ensures the caller receives a non-null image whenever this point is reached.
            if (null == theImage)
			{
				theImage = internalGetTextImage(dev, "Device SnapshotUri Failed!");
			}

			Dbg.DebugTrace("{0}: URL={1}", success ? "SUCCESS" : "FAIURE", snapshotUri);
			// Only a decoded snapshot, not a text image, marks the device as having communicated.
			if (success)
			{
				dev.CommunicationSuccessful();
			}

            return theImage;
        }

        #endregion

        #region IP Address and Network related

        /// <summary>
        /// Used when building a list of devices, to be able to order them for display.                        
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <returns>The end octet of the IP address</returns>
        public static int ExtractEndOctet(String ipAddress)
        {
            if (String.IsNullOrEmpty(ipAddress))
            {
                return 0;
            }

            int endOctet = 0;

            try
            {
                //find last period
                int lastIndex = ipAddress.LastIndexOf(".");
                if (-1 != lastIndex)
                {
                    // cut off any characters after and including period (last octet)
                    endOctet = int.Parse(ipAddress.Substring(lastIndex + 1));
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "Parsing ip address ({0}) for end octet failed", ipAddress);

                if (Dbg.ContainsThreadAbortException(ex))
                    throw;
            }

            return endOctet;
        }

		/// <summary>
		/// Get the subnet mask string (for use in comparing with IPAddress
		/// for instance) from a prefix length/range
		/// </summary>
		/// <param name="prefixLength">The prefix length.</param>
		/// <returns>Returns the subnet mask for the given prefix range</returns>
		public static string GetSubnetMaskFromPrefixLength(int prefixLength, bool ipv6)
		{
			string theMask = "";	// default to nothing

			// check values
			if (!ipv6)
			{
				if (prefixLength < 0 || 32 < prefixLength)
				{
					prefixLength = Math.Min(32, Math.Max(0, prefixLength));
					DiagnosticHelper
						.DetailedWriteLine("{0}: debug: GetSubnetMaskFromPrefixLength( {1}, {2} ) adjusted",
							DiagnosticHelper.CurrentLocation,
							prefixLength, ipv6);
				}
			}
			else
			{
				// The IPv6 range stops at 8 and 120 rather than 0 and 128, so /0 becomes /8 and
				// /128 becomes /120.
				if (prefixLength < 8 || 120 < prefixLength)
				{
					prefixLength = Math.Min(120, Math.Max(8, prefixLength));
					DiagnosticHelper
						.DetailedWriteLine("{0}: debug: GetSubnetMaskFromPrefixLength( {1}, {2} ) adjusted",
							DiagnosticHelper.CurrentLocation,
							prefixLength, ipv6);
				}
			}

			// do the shuffle
			try
			{
				// In the loop, bitX / 8 picks the byte and 7 - bitX % 8 picks the bit within it:
				// bit 19 sets 0x10 in byte 2, completing 0xF0 together with bits 16 to 18.
				byte[] bits = new byte[ipv6 ? (128/8) : (32/8)];

				// there are four/sixteen zeros now and 32/128 to deal with
				for (int bitX = 0; bitX < prefixLength; bitX++)
				{
					// turn on one bit:
					bits[bitX/8] |= (byte) (1 << (7 - bitX%8));
				}

				// take that and reassemble as a string
				theMask = NetUtilities.LongFormIPAddress(new IPAddress(bits));
			}
			catch (Exception ex)
			{
				DiagnosticHelper.ReportException(ex, "converting prefix length: {0} in {1}", prefixLength, ipv6 ? "IPv6" : "IPv4");

				if (Dbg.ContainsThreadAbortException(ex))
					throw;
			}

			return theMask;
		}

        /// <summary>
        /// Determines the prefix length.
        /// </summary>
        /// <param name="subnetMask">The subnet mask.</param>
        /// <returns>Returns the length as converted</returns>
        public static int GetPrefixLengthFromSubnetMask(string subnetMask)
        {
            // Computes the prefix length as the mask's width minus its trailing zero bits. Null,
            // empty or unparsable input is logged and gives 0.
            if (string.IsNullOrEmpty(subnetMask))
            {
            	DiagnosticHelper.AlwaysWriteLine("{0}: error: empty subnet mask.", DiagnosticHelper.CurrentLocation);
                return 0;
            }

            IPAddress maskAddress;
            if (!IPAddress.TryParse(subnetMask, out maskAddress))
            {
            	DiagnosticHelper.AlwaysWriteLine("{0}: error: invalid subnet mask: {1}", DiagnosticHelper.CurrentLocation, subnetMask);
                return 0;
            }

            byte[] bytes = maskAddress.GetAddressBytes();
            // the byte[] are in the wrong order.
            byte[] badBytes = maskAddress.GetAddressBytes();

            int badByte = bytes.Length - 1;
            for (int byteX = 0; byteX < bytes.Length; byteX++ )
            {
                bytes[byteX] = badBytes[badByte];
                --badByte;
            }

            // start at the end
            BitArray bits = new BitArray(bytes);
            int length = bits.Length;
            int l = bits.Length;
            foreach (bool b in bits)
            {
                if (true == b)
                {
                    length = l;
                    break;
                }

                l--;
            }

            return length;
        }

        /// <summary>
        /// Used to parse the Subnet Mask from the IP Address of the device
        /// </summary>
        /// <param name="ipAddress">The ip address to parse the subnet mask from</param>
        /// <returns>Returns the subnet mask for the IP Address or 0.0.0.0 if the IP Address could not be parsed</returns>
        public static string GetSubnetMaskFromIPAddress(string ipAddress)
        {
            // The string overload parses and delegates; unparsable or null input gives 0.0.0.0.
            IPAddress address;
            if (IPAddress.TryParse(ipAddress, out address))
            {
                return GetSubnetMaskFromIPAddress(address);
            }

            return "0.0.0.0";
        }

        /// <summary>
        /// Used to determine the network portion of the IP address 
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <returns>Returns the Subnet Mask of the IPAddress object given</returns>
        public static string GetSubnetMaskFromIPAddress(IPAddress ipAddress)
        {
			// Delegates to NetUtilities.SubnetMaskFromAddress and renders the result with
			// ToString.
			return NetUtilities.SubnetMaskFromAddress(ipAddress).ToString();
        }

        /// <summary>
        /// Determines whether a supplied subnet mask is valid
        /// Subnet masks are comprised of continuous bits at the front of the address, after that there will be
        /// Zeros
        /// </summary>
        /// <param name="subnetMask">The subnet mask.</param>
        /// <returns>
        /// 	<c>true</c> if [is valid subnet mask] [the specified subnet mask]; otherwise, <c>false</c>.
        /// </returns>
        public static bool ValidateSubnetMask(string subnetMask)
        {
            if (string.IsNullOrEmpty(subnetMask))
            {
                return false;
            }

            IPAddress maskAddress;
            if (!IPAddress.TryParse(subnetMask, out maskAddress))
            {
                return false;
            }

            // Uses the same byte reversal as GetPrefixLengthFromSubnetMask, so iteration starts at
            // the least significant bit.
            byte[] bytes = maskAddress.GetAddressBytes();
            bool isValid = true;
            // the byte[] are in the wrong order.
            byte[] badBytes = maskAddress.GetAddressBytes();

            int badByte = bytes.Length - 1;
            for (int byteX = 0; byteX < bytes.Length; byteX++ )
            {
                bytes[byteX] = badBytes[badByte];
                --badByte;
            }

            try
            {
                bool firstZeroFound = false;

                // start at the end
                BitArray bits = new BitArray(bytes);
                // Zeros are skipped until the first set bit; after it, any zero makes the mask
                // invalid. An all-zero mask never finds a set bit and stays valid.
                foreach (bool b in bits)
                {
                    if (firstZeroFound)
                    {
                        if (false == b)
                        {
                            isValid = false;
                            break;
                        }
                        continue;
                    }

                    if (true == b)
                        firstZeroFound = true;
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex);
                isValid = false;

                if (Dbg.ContainsThreadAbortException(ex))
                    throw;
            }

            return isValid;
        }

		/// <summary>
		/// Determines whether [is device conflicted] [the specified device].
		/// </summary>
		/// <param name="dev">The device.</param>
		/// <returns>
		/// 	<c>true</c> if [is device conflicted] [the specified device]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsDeviceConflicted(Device dev)
		{
			// Only the two conflict statuses count here. OptionalArpTableLock also treats
			// link-local devices, and addresses that Devices.Instance reports in conflict, as
			// needing an explicit ARP entry.
			bool isIpConflict = false;

			if (DeviceStatus.DeviceConflict == dev.CurrentStatus ||
				DeviceStatus.WsDiscoveryConflict == dev.CurrentStatus)
			{
				isIpConflict = true;
			}

			return isIpConflict;
		}

        #endregion

        #region TimeZoneInfo conversion

		/// <summary>
		/// Gets a TimeZoneInfo object from POSIX TZ string.
		/// </summary>
		/// <param name="posixZoneInfo">The POSIX zone info.</param>
		/// <returns></returns>
		public static TimeZoneInfo GetTimeZoneInfoFromPosixZone(string posixZoneInfo)
		{
			// introducing on-the-fly time zone creation
			TimeZoneHelper found = AllTimeZoneHelpers.FindByPosix(posixZoneInfo);
			// The collection lookup covers exact matches, GMT/UTC sign-swapped spellings and an
			// offset-based guess, and it may return the local zone's entry itself. Only a null
			// result reaches the hard-coded table below, which compares the whole string exactly
			// and case-sensitively; the first matching branch wins.
			if (null != found)
				return found.TimeZoneInfo;

			// try the old static way
			DiagnosticHelper.AlwaysWriteLine("{0}: warning: NOT found via AllTimeZones.FindByPosix( {1} )", DiagnosticHelper.CurrentLocation, posixZoneInfo);
            string timeZoneSTD = "";
            // POSIX offsets have the opposite sign to the common UTC notation, so GMT+5 here is
            // five hours behind UTC and maps to US Eastern Standard Time. In the rule strings,
            // M3.2.0 means month 3, week 2, day 0 (Sunday), and a /h suffix gives the local
            // transition time.
            try
            {
                // Determine the time zone id
                if (posixZoneInfo.Equals("GMT+12"))
                    timeZoneSTD = "Dateline Standard Time";
                else if (posixZoneInfo.Equals("GMT+11"))
                    timeZoneSTD = "Samoa Standard Time";
                else if (posixZoneInfo.Equals("GMT+10"))
                    timeZoneSTD = "Hawaiian Standard Time";
				else if (posixZoneInfo.Equals("AKST9AKDT,M3.2.0,M11.1.0"))
					timeZoneSTD = "Alaskan Standard Time";
				else if (posixZoneInfo.Equals("PST8PDT,M3.2.0,M11.1.0"))
					timeZoneSTD = "Pacific Standard Time";
				else if (posixZoneInfo.Equals("PST8PDT,M4.1.0,M10.5.0"))
					timeZoneSTD = "Pacific Standard Time (Mexico)";
				else if (posixZoneInfo.Equals("MST7"))
					timeZoneSTD = "US Mountain Standard Time";
                else if (posixZoneInfo.Equals("MST7MDT,M4.1.0,M10.5.0"))
                    timeZoneSTD = "Mexico Standard Time 2";
                else if (posixZoneInfo.Equals("MST7MDT,M3.2.0,M11.1.0"))
                    timeZoneSTD = "Mountain Standard Time";
				else if (posixZoneInfo.Equals("GMT+6"))
					timeZoneSTD = "Central America Standard Time";
				else if (posixZoneInfo.Equals("CST6CDT,M3.2.0,M11.1.0"))
					timeZoneSTD = "Central Standard Time";
				else if (posixZoneInfo.Equals("CST6CDT,M4.1.0,M10.5.0"))
					timeZoneSTD = "Mexico Standard Time";
                else if (posixZoneInfo.Equals("CST6"))
                    timeZoneSTD = "Canada Central Standard Time";
                else if (posixZoneInfo.Equals("COT5"))
                    timeZoneSTD = "SA Pacific Standard Time";
				else if (posixZoneInfo.Equals("EST5EDT,M3.2.0,M11.1.0"))
					timeZoneSTD = "Eastern Standard Time";
                else if (posixZoneInfo.Equals("GMT+5"))// Really
                    timeZoneSTD = "US Eastern Standard Time";
				else if (posixZoneInfo.Equals("VET4:30"))
					timeZoneSTD = "Venezuela Standard Time";
				else if (posixZoneInfo.Equals("AST4ADT,M3.2.0,M11.1.0"))
					timeZoneSTD = "Atlantic Standard Time";
				else if (posixZoneInfo.Equals("GMT+4"))// Really
					timeZoneSTD = "Paraguay Standard Time";
				else if (posixZoneInfo.Equals("AMT4"))
					timeZoneSTD = "SA Western Standard Time";
				else if (posixZoneInfo.Equals("CLT4CLST,M10.2.0/0,M3.2.0/0"))
					timeZoneSTD = "Pacific SA Standard Time";
				else if (posixZoneInfo.Equals("NST3:30NDT,M3.2.0/0:01,M11.1.0/0:01"))
					timeZoneSTD = "Newfoundland Standard Time";
				else if (posixZoneInfo.Equals("BRT3BRST,M10.3.0/0,M2.3.0/0"))
					timeZoneSTD = "E. South America Standard Time";
				else if (posixZoneInfo.Equals("ART3ARST,M10.3.0/0,M3.3.0/0"))
					timeZoneSTD = "Argentina Standard Time";
				else if (posixZoneInfo.Equals("GMT+3"))
					timeZoneSTD = "SA Eastern Standard Time";
				else if (posixZoneInfo.Equals("GMT+3"))
					timeZoneSTD = "Greenland Standard Time";
				else if (posixZoneInfo.Equals("UYT3UYST,M10.1.0,M3.2.0"))
					timeZoneSTD = "Montevideo Standard Time";
				else if (posixZoneInfo.Equals("GMT+2"))
                    timeZoneSTD = "Mid-Atlantic Standard Time";
				else if (posixZoneInfo.Equals("AZOT1AZOST,M3.5.0/0,M10.5.0/1"))
					timeZoneSTD = "Azores Standard Time";
				else if (posixZoneInfo.Equals("CVT1"))
					timeZoneSTD = "Cape Verde Standard Time";
				else if (posixZoneInfo.Equals("WET0"))
                    timeZoneSTD = "Morocco Standard Time";
				else if (posixZoneInfo.Equals("GMT0BST,M3.5.0/1,M10.5.0"))
					timeZoneSTD = "GMT Standard Time";
                else if (posixZoneInfo.Equals("CET-1CEST,M3.5.0,M10.5.0/3"))
                    timeZoneSTD = "W. Europe Standard Time";
				else if (posixZoneInfo.Equals("CET-1CEST,M3.5.0,M10.5.0/3"))
					timeZoneSTD = "Central Europe Standard Time";
				else if (posixZoneInfo.Equals("CET-1CEST,M3.5.0,M10.5.0/3"))
					timeZoneSTD = "Romance Standard Time";
				else if (posixZoneInfo.Equals("CET-1CEST,M3.5.0,M10.5.0/3"))
					timeZoneSTD = "Central European Standard Time";
				else if (posixZoneInfo.Equals("GMT-1"))
					timeZoneSTD = "W. Central Africa Standard Time";
				else if (posixZoneInfo.Equals("EET-2EEST,M3.5.5/0,M10.5.5/1"))
					timeZoneSTD = "Jordan Standard Time";
				else if (posixZoneInfo.Equals("EET-2EEST,M3.5.0/3,M10.5.0/4"))
					timeZoneSTD = "GTB Standard Time";
				else if (posixZoneInfo.Equals("EET-2EEST,M3.5.0/0,M10.5.0/0"))
					timeZoneSTD = "Middle East Standard Time";
				else if (posixZoneInfo.Equals("EET-2EEST,M4.5.5/0,M8.5.4/23"))
					timeZoneSTD = "Egypt Standard Time";
				else if (posixZoneInfo.Equals("CAT-2"))
					timeZoneSTD = "South Africa Standard Time";
				else if (posixZoneInfo.Equals("EET-2EEST,M3.5.0/3,M10.5.0/4"))
					timeZoneSTD = "FLE Standard Time";
				else if (posixZoneInfo.Equals("IST-2IDT,M3.5.5,M9.5.0"))
					timeZoneSTD = "Israel Standard Time";
				else if (posixZoneInfo.Equals("EET-2EEST,M3.5.0,M10.5.0/3"))
					timeZoneSTD = "E. Europe Standard Time";
				else if (posixZoneInfo.Equals("WAT-1WAST,M9.1.0,M4.1.0"))
					timeZoneSTD = "Namibia Standard Time";
                else if (posixZoneInfo.Equals("AST-3"))
                    timeZoneSTD = "Arabic Standard Time";
				else if (posixZoneInfo.Equals("MSK-3MSD,M3.5.0,M10.5.0/3"))
					timeZoneSTD = "Russian Standard Time";
				else if (posixZoneInfo.Equals("EAT-3"))
					timeZoneSTD = "E. Africa Standard Time";
				else if (posixZoneInfo.Equals("GET-4"))
					timeZoneSTD = "Georgian Standard Time";
				else if (posixZoneInfo.Equals("IRST-3:30IRDT,J81/0,J265/0"))
					timeZoneSTD = "Iran Standard Time";
				else if (posixZoneInfo.Equals("GST-4"))
					timeZoneSTD = "Arabian Standard Time";
				else if (posixZoneInfo.Equals("AZT-4AZST,M3.5.0/4,M10.5.0/5"))
					timeZoneSTD = "Azerbaijan Standard Time";
				else if (posixZoneInfo.Equals("AMT-4AMST,M3.5.0,M10.5.0/3"))
					timeZoneSTD = "Armenian Standard Time";
				else if (posixZoneInfo.Equals("AFT-4:30"))
					timeZoneSTD = "Afghanistan Standard Time";
				else if (posixZoneInfo.Equals("YEKT-5YEKST,M3.5.0,M10.5.0/3"))
					timeZoneSTD = "Ekaterinburg Standard Time";
				else if (posixZoneInfo.Equals("PKT-5"))
					timeZoneSTD = "Pakistan Standard Time";
				else if (posixZoneInfo.Equals("UZT-5"))
					timeZoneSTD = "West Asia Standard Time";
				else if (posixZoneInfo.Equals("IST-5:30"))
					timeZoneSTD = "India Standard Time";
                else if (posixZoneInfo.Equals("NPT-5:45"))
                    timeZoneSTD = "Nepal Standard Time";
                else if (posixZoneInfo.Equals("ALMT-6"))
                    timeZoneSTD = "Central Asia Standard Time";
				else if (posixZoneInfo.Equals("BDT-6"))
					timeZoneSTD = "Bangladesh Standard Time";
				else if (posixZoneInfo.Equals("MMT-6:30"))
					timeZoneSTD = "Myanmar Standard Time";
				else if (posixZoneInfo.Equals("ICT-7"))
					timeZoneSTD = "SE Asia Standard Time";
				else if (posixZoneInfo.Equals("KRAT-7KRAST,M3.5.0,M10.5.0/3"))
					timeZoneSTD = "North Asia Standard Time";
				else if (posixZoneInfo.Equals("HKT-8"))
					timeZoneSTD = "China Standard Time";
				else if (posixZoneInfo.Equals("IRKT-8IRKST,M3.5.0,M10.5.0/3"))
					timeZoneSTD = "North Asia East Standard Time";
				else if (posixZoneInfo.Equals("SGT-8"))
					timeZoneSTD = "Singapore Standard Time";
				else if (posixZoneInfo.Equals("WST-8"))
					timeZoneSTD = "W. Australia Standard Time";
				else if (posixZoneInfo.Equals("CST-8"))
					timeZoneSTD = "Taipei Standard Time";
				else if (posixZoneInfo.Equals("JST-9"))
					timeZoneSTD = "Tokyo Standard Time";
				else if (posixZoneInfo.Equals("KST-9"))
					timeZoneSTD = "Korea Standard Time";
				else if (posixZoneInfo.Equals("YAKT-9YAKST,M3.5.0,M10.5.0/3"))
					timeZoneSTD = "Yakutsk Standard Time";
				else if (posixZoneInfo.Equals("CST-9:30CST,M10.1.0,M4.1.0/3"))
					timeZoneSTD = "Cen. Australia Standard Time";
				else if (posixZoneInfo.Equals("CST-9:30"))
					timeZoneSTD = "AUS Central Standard Time";
				else if (posixZoneInfo.Equals("EST-10"))
                    timeZoneSTD = "E. Australia Standard Time";
                else if (posixZoneInfo.Equals("EST-10EST,M10.1.0,M4.1.0/3"))
					timeZoneSTD = "AUS Eastern Standard Time";
				else if (posixZoneInfo.Equals("ChST-10"))
					timeZoneSTD = "West Pacific Standard Time";
				else if (posixZoneInfo.Equals("VLAT-10VLAST,M3.5.0,M10.5.0/3"))
					timeZoneSTD = "Vladivostok Standard Time";
				else if (posixZoneInfo.Equals("MAGT-11MAGST,M3.5.0,M10.5.0/3"))
					timeZoneSTD = "Central Pacific Standard Time";
				else if (posixZoneInfo.Equals("NZST-12NZDT,M9.5.0,M4.1.0/3"))
					timeZoneSTD = "New Zealand Standard Time";
				else if (posixZoneInfo.Equals("FJT-12"))
					timeZoneSTD = "Fiji Standard Time";
				else if (posixZoneInfo.Equals("TOT-13"))
					timeZoneSTD = "Tonga Standard Time";
                else if (posixZoneInfo.Equals("GMT+9"))
                    timeZoneSTD = "Alaskan Standard Time";
				else if (posixZoneInfo.Equals("GMT+8"))
					timeZoneSTD = "Pacific Standard Time";
				else if (posixZoneInfo.Equals("GMT+7"))
					timeZoneSTD = "Mountain Standard Time";
				else if (posixZoneInfo.Equals("GMT+6"))
					timeZoneSTD = "Central Standard Time";
				else if (posixZoneInfo.Equals("GMT+5"))
					timeZoneSTD = "Eastern Standard Time";
				else if (posixZoneInfo.Equals("GMT+4"))
					timeZoneSTD = "Pacific SA Standard Time";
				else if (posixZoneInfo.Equals("GMT+3.5"))
					timeZoneSTD = "Newfoundland Standard Time";
				else if (posixZoneInfo.Equals("GMT+3"))
					timeZoneSTD = "Montevideo Standard Time";
				else if (posixZoneInfo.Equals("GMT+1"))
					timeZoneSTD = "Azores Standard Time";
				else if (posixZoneInfo.Equals("GMT"))
					timeZoneSTD = "GMT Standard Time";
				else if (posixZoneInfo.Equals("GMT0"))
					timeZoneSTD = "UTC";
				else if (posixZoneInfo.Equals("GMT-1"))
					timeZoneSTD = "Romance Standard Time";
				else if (posixZoneInfo.Equals("GMT-2"))
					timeZoneSTD = "GTB Standard Time";
				else if (posixZoneInfo.Equals("GMT-3"))
					timeZoneSTD = "Russian Standard Time";
				else if (posixZoneInfo.Equals("GMT-3.5"))
					timeZoneSTD = "Iran Standard Time";
				else if (posixZoneInfo.Equals("GMT-4"))
					timeZoneSTD = "Caucasus Standard Time";
				else if (posixZoneInfo.Equals("GMT-5"))
					timeZoneSTD = "Pakistan Standard Time";
				else if (posixZoneInfo.Equals("GMT-6"))
					timeZoneSTD = "N. Central Asia Standard Time";
				else if (posixZoneInfo.Equals("GMT-7"))
					timeZoneSTD = "North Asia Standard Time";
				else if (posixZoneInfo.Equals("GMT-8"))
					timeZoneSTD = "W. Australia Standard Time";
				else if (posixZoneInfo.Equals("GMT-9"))
					timeZoneSTD = "Yakutsk Standard Time";
				else if (posixZoneInfo.Equals("GMT-9.5"))
					timeZoneSTD = "Cen. Australia Standard Time";
				else if (posixZoneInfo.Equals("GMT-10"))
					timeZoneSTD = "AUS Eastern Standard Time";
				else if (posixZoneInfo.Equals("GMT-12"))
					timeZoneSTD = "New Zealand Standard Time";

				// Get the time zone from the .NET API and return it
				if (!string.IsNullOrEmpty(timeZoneSTD))
				{
					// The chosen id is looked up among the system's zones by exact Id. No match,
					// including the empty id left when no branch applied, falls through to the
					// local zone.
					foreach (TimeZoneInfo  tz in TimeZoneInfo.GetSystemTimeZones())
					{
						if (tz.Id.Equals(timeZoneSTD))
						{
							return tz;
						}
					}
				}

				DiagnosticHelper.WriteLine("{0}: error: Unable to find a matching time zone from given posix TZ: {1}", DiagnosticHelper.CurrentLocation, posixZoneInfo);
            }
			catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "while attempting to convert posix timezone string : {0}", posixZoneInfo);

                if (Dbg.ContainsThreadAbortException(ex))
                    throw;
            }

			// None found, return client default
            DiagnosticHelper.WriteLine("{0}: error: Returning client local timezone, as no better was determined: {1}",
				DiagnosticHelper.CurrentLocation,
				TimeZoneInfo.Local.DisplayName);
            // Both a lookup miss and a caught exception end here with the machine's own zone, so
            // callers receive a TimeZoneInfo rather than null.
            return TimeZoneInfo.Local;
        }

        /// <summary>
        /// Gets a POSIX TZ from a time zone id.  Note: This uses the generic name 
        /// for the STD (eg. Eastern Standard Time)
        /// </summary>
        /// <param name="timeZoneId">The time zone id.</param>
        /// <param name="usingDst">Is device/timezone currently using DST?</param>
        /// <returns>The POSIX TZ string</returns>
		public static string GetPosixTimeZoneFromTimeZoneInfo(string timeZoneId, bool usingDst)
        {
		// introducing on-the-fly time zone creation
			// Mono lists IANA zone ids (e.g. "America/New_York"); TimeZones.xml holds Windows ids.
			string windowsId;
			// TZConvert.TryIanaToWindows turns an IANA id such as America/New_York into its
			// Windows id, Eastern Standard Time; ids it cannot convert, including Windows ids, are
			// looked up unchanged. The fallback table below still compares the original
			// timeZoneId. usingDst chooses the entry's PosixDST string, which carries the
			// transition rules, over the plain Posix string.
			TimeZoneHelper found = AllTimeZoneHelpers.FindById(TZConvert.TryIanaToWindows(timeZoneId, out windowsId) ? windowsId : timeZoneId);
			if (null != found)
				return usingDst ? found.PosixDST : found.Posix;

			// try the old static way
			DiagnosticHelper.AlwaysWriteLine("{0}: warning: NOT found via AllTimeZones.FindById( {1} )", DiagnosticHelper.CurrentLocation, timeZoneId);
            // Some decent defaults in case we don't find a match.
            string posixTimeZone = "GMT0";

            // Determine the posix time zone given the Windows timezone name
            if (timeZoneId.Equals("Morocco Standard Time"))
            {
                // Each zone with daylight saving returns its rule string when usingDst is set and
                // a fixed GMT offset otherwise; zones without daylight saving return one value in
                // both cases. Any id not listed gets GMT0.
                if (usingDst)
                    posixTimeZone = "WET0";
                else
                    posixTimeZone = "GMT0";
            }
            else if (timeZoneId.Equals("UTC"))
                posixTimeZone = "GMT0";
            else if (timeZoneId.Equals("GMT Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "GMT0BST,M3.5.0/1,M10.5.0";
                else
                    posixTimeZone = "GMT0";
            }
			else if (timeZoneId.Equals("Greenwich Standard Time"))
				posixTimeZone = "GMT0";
            else if (timeZoneId.Equals("W. Europe Standard Time"))
            {
                // For example, W. Europe Standard Time gives CET-1CEST,M3.5.0,M10.5.0/3 with DST:
                // one hour east of UTC, with summer time from the last Sunday of March until 03:00
                // on the last Sunday of October. Without DST it gives GMT-1.
                if (usingDst)
                    posixTimeZone = "CET-1CEST,M3.5.0,M10.5.0/3";
                else
                    posixTimeZone = "GMT-1";
            }
            else if (timeZoneId.Equals("Central Europe Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "CET-1CEST,M3.5.0,M10.5.0/3";
                else
                    posixTimeZone = "GMT-1";
            }
            else if (timeZoneId.Equals("Romance Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "CET-1CEST,M3.5.0,M10.5.0/3";
                else
                    posixTimeZone = "GMT-1";
            }
            else if (timeZoneId.Equals("Central European Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "CET-1CEST,M3.5.0,M10.5.0/3";
                else
                    posixTimeZone = "GMT-1";
            }
            else if (timeZoneId.Equals("W. Central Africa Standard Time"))
                posixTimeZone = "GMT-1";
            else if (timeZoneId.Equals("Jordan Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "EET-2EEST,M3.5.5/0,M10.5.5/1";
                else
                    posixTimeZone = "GMT-2";
            }
            else if (timeZoneId.Equals("GTB Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "EET-2EEST,M3.5.0/3,M10.5.0/4";
                else
                    posixTimeZone = "GMT-2";
            }
            else if (timeZoneId.Equals("Middle East Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "EET-2EEST,M3.5.0/0,M10.5.0/0";
                else
                    posixTimeZone = "GMT-2";
            }
            else if (timeZoneId.Equals("Egypt Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "EET-2EEST,M4.5.5/0,M8.5.4/23";
                else
                    posixTimeZone = "GMT-2";
            }
            else if (timeZoneId.Equals("South Africa Standard Time"))
                posixTimeZone = "CAT-2";
            else if (timeZoneId.Equals("FLE Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "EET-2EEST,M3.5.0/3,M10.5.0/4";
                else
                    posixTimeZone = "GMT-2";
            }
            else if (timeZoneId.Equals("Israel Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "IST-2IDT,M3.5.5,M9.5.0";
                else
                    posixTimeZone = "GMT-2";
            }
            else if (timeZoneId.Equals("E. Europe Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "EET-2EEST,M3.5.0,M10.5.0/3";
                else
                    posixTimeZone = "GMT-2";
            }
            else if (timeZoneId.Equals("Namibia Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "WAT-1WAST,M9.1.0,M4.1.0";
                else
                    posixTimeZone = "GMT-2";
            }
            else if (timeZoneId.Equals("Arabic Standard Time"))
            {
                // Here, as for several other zones, the usingDst value is a named string without
                // rules and the other is a GMT form; both describe the same fixed offset and
                // differ only in the label.
                if (usingDst)
                    posixTimeZone = "AST-3";
                else
                    posixTimeZone = "GMT-3";
            }
            else if (timeZoneId.Equals("Arab Standard Time"))
                posixTimeZone = "AST-3";
            else if (timeZoneId.Equals("Russian Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "MSK-3MSD,M3.5.0,M10.5.0/3";
                else
                    posixTimeZone = "GMT-3";
            }
            else if (timeZoneId.Equals("E. Africa Standard Time"))
                posixTimeZone = "EAT-3";
            else if (timeZoneId.Equals("Iran Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "IRST-3:30IRDT,J81/0,J265/0";
                else
                    posixTimeZone = "GMT-3.5";
            }
            else if (timeZoneId.Equals("Arabian Standard Time"))
                posixTimeZone = "GST-4";
            else if (timeZoneId.Equals("Azerbaijan Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "AZT-4AZST,M3.5.0/4,M10.5.0/5";
                else
                    posixTimeZone = "GMT-4";
            }
            else if (timeZoneId.Equals("Caucasus Standard Time"))
                posixTimeZone = "GMT-4";
			else if (timeZoneId.Equals("Mauritius Standard Time"))
				posixTimeZone = "GMT-4";
            else if (timeZoneId.Equals("Georgian Standard Time"))
                posixTimeZone = "GET-4";
            else if (timeZoneId.Equals("Armenian Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "AMT-4AMST,M3.5.0,M10.5.0/3";
                else
                    posixTimeZone = "GMT-4";
            }
            else if (timeZoneId.Equals("Afghanistan Standard Time"))
                posixTimeZone = "AFT-4:30";
            else if (timeZoneId.Equals("Ekaterinburg Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "YEKT-5YEKST,M3.5.0,M10.5.0/3";
                else
                    posixTimeZone = "GMT-5";
            }
            else if (timeZoneId.Equals("Pakistan Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "PKT-5";
                else
                    posixTimeZone = "GMT-5";
            }
            else if (timeZoneId.Equals("West Asia Standard Time"))
                posixTimeZone = "UZT-5";
            else if (timeZoneId.Equals("India Standard Time"))
                posixTimeZone = "IST-5:30";
            else if (timeZoneId.Equals("Sri Lanka Standard Time"))
                posixTimeZone = "IST-5:30";
            else if (timeZoneId.Equals("Nepal Standard Time"))
                posixTimeZone = "NPT-5:45";
            else if (timeZoneId.Equals("Central Asia Standard Time"))
			{
				if (usingDst)
					posixTimeZone = "ALMT-6";
				else
					posixTimeZone = "GMT-6";
			}
			else if (timeZoneId.Equals("Bangladesh Standard Time"))
				posixTimeZone = "BDT-6";
            else if (timeZoneId.Equals("N. Central Asia Standard Time"))
                posixTimeZone = "GMT-6";
			else if (timeZoneId.Equals("Myanmar Standard Time"))
				posixTimeZone = "MMT-6:30";
			else if (timeZoneId.Equals("SE Asia Standard Time"))
				posixTimeZone = "ICT-7";
			else if (timeZoneId.Equals("North Asia Standard Time"))
			{
				if (usingDst)
					posixTimeZone = "KRAT-7KRAST,M3.5.0,M10.5.0/3";
				else
					posixTimeZone = "GMT-7";
			}
            else if (timeZoneId.Equals("China Standard Time"))
				posixTimeZone = "HKT-8";
            else if (timeZoneId.Equals("North Asia East Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "IRKT-8IRKST,M3.5.0,M10.5.0/3";
                else
                    posixTimeZone = "GMT-8";
            }
            else if (timeZoneId.Equals("Singapore Standard Time"))
				posixTimeZone = "SGT-8";
            else if (timeZoneId.Equals("W. Australia Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "WST-8";
                else
                    posixTimeZone = "GMT-8";
            }
            else if (timeZoneId.Equals("Taipei Standard Time"))
				posixTimeZone = "CST-8";
            else if (timeZoneId.Equals("Ulaanbaatar Standard Time"))
                posixTimeZone = "GMT-8";
            else if (timeZoneId.Equals("Tokyo Standard Time"))
                posixTimeZone = "JST-9";
            else if (timeZoneId.Equals("Korea Standard Time"))
				posixTimeZone = "KST-9";
            else if (timeZoneId.Equals("Yakutsk Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "YAKT-9YAKST,M3.5.0,M10.5.0/3";
                else
                    posixTimeZone = "GMT-9";
            }
            else if (timeZoneId.Equals("Cen. Australia Standard Time"))
            {
                // Southern-hemisphere rules list October first: CST-9:30CST,M10.1.0,M4.1.0/3
                // starts summer time on the first Sunday of October and ends it at 03:00 on the
                // first Sunday of April. The fixed form writes the half hour as GMT-9.5.
                if (usingDst)
                    posixTimeZone = "CST-9:30CST,M10.1.0,M4.1.0/3";
                else
                    posixTimeZone = "GMT-9.5";
            }
            else if (timeZoneId.Equals("AUS Central Standard Time"))
                posixTimeZone = "CST-9:30";
			else if (timeZoneId.Equals("E. Australia Standard Time"))
				posixTimeZone = "EST-10";
			else if (timeZoneId.Equals("AUS Eastern Standard Time"))
			{
				if (usingDst)
					posixTimeZone = "EST-10EST,M10.1.0,M4.1.0/3";
				else
					posixTimeZone = "GMT-10";
			}
			else if (timeZoneId.Equals("West Pacific Standard Time"))
				posixTimeZone = "ChST-10";
			else if (timeZoneId.Equals("Tasmania Standard Time"))
			{
				if (usingDst)
					posixTimeZone = "EST-10EST,M10.1.0,M4.1.0/3";
				else
					posixTimeZone = "GMT-10";
			}
			else if (timeZoneId.Equals("Vladivostok Standard Time"))
			{
				if (usingDst)
					posixTimeZone = "VLAT-10VLAST,M3.5.0,M10.5.0/3";
				else
					posixTimeZone = "GMT-10";
			}
			else if (timeZoneId.Equals("Central Pacific Standard Time"))
				posixTimeZone = "MAGT-11MAGST,M3.5.0,M10.5.0/3";
			else if (timeZoneId.Equals("New Zealand Standard Time"))
			{
				if (usingDst)
					posixTimeZone = "NZST-12NZDT,M9.5.0,M4.1.0/3";
				else
					posixTimeZone = "GMT-12";
			}
            else if (timeZoneId.Equals("UTC+12"))
                posixTimeZone = "GMT-12";
			else if (timeZoneId.Equals("Fiji Standard Time"))
				posixTimeZone = "FJT-12";
            else if (timeZoneId.Equals("Kamchatka Standard Time"))
                posixTimeZone = "GMT-12";
			else if (timeZoneId.Equals("Tonga Standard Time"))
				posixTimeZone = "TOT-13";
			else if (timeZoneId.Equals("Azores Standard Time"))
			{
				// Azores lies one hour west of UTC, so its POSIX offsets carry a positive 1:
				// AZOT1AZOST with DST and GMT+1 without.
				if (usingDst)
					posixTimeZone = "AZOT1AZOST,M3.5.0/0,M10.5.0/1";
				else
					posixTimeZone = "GMT+1";
			}
            else if (timeZoneId.Equals("Cape Verde Standard Time"))
                posixTimeZone = "CVT1";
            else if (timeZoneId.Equals("UTC-02"))
                posixTimeZone = "GMT+2";
            else if (timeZoneId.Equals("Mid-Atlantic Standard Time"))
                posixTimeZone = "GMT+2";
			else if (timeZoneId.Equals("E. South America Standard Time"))
			{
				if (usingDst)
					posixTimeZone = "BRT3BRST,M10.3.0/0,M2.3.0/0";
				else
					posixTimeZone = "GMT+3";
			}
			else if (timeZoneId.Equals("Argentina Standard Time"))
			{
				if (usingDst)
					posixTimeZone = "ART3ARST,M10.3.0/0,M3.3.0/0";
				else
					posixTimeZone = "GMT+3";
			}
			else if (timeZoneId.Equals("SA Eastern Standard Time"))
				posixTimeZone = "GMT+3";
			else if (timeZoneId.Equals("Greenland Standard Time"))
			{
				if (usingDst)
					posixTimeZone = "UYT3UYST,M10.1.0,M3.2.0";
				else
					posixTimeZone = "GMT+3";
			}
			else if (timeZoneId.Equals("Montevideo Standard Time"))
			{
				if (usingDst)
					posixTimeZone = "UYT3UYST,M10.1.0,M3.2.0";
				else
					posixTimeZone = "GMT+3";
			}
			else if (timeZoneId.Equals("Newfoundland Standard Time"))
			{
				// Newfoundland's rule switches at 00:01 local time (the /0:01 suffix). Its offset
				// of three and a half hours is written 3:30 in the DST form and 3.5 in the fixed
				// form.
				if (usingDst)
					posixTimeZone = "NST3:30NDT,M3.2.0/0:01,M11.1.0/0:01";
				else
					posixTimeZone = "GMT+3.5";
			}
			else if (timeZoneId.Equals("Paraguay Standard Time"))
				posixTimeZone = "GMT+4";
			else if (timeZoneId.Equals("Atlantic Standard Time"))
			{
				if (usingDst)
					posixTimeZone = "AST4ADT,M3.2.0,M11.1.0";
				else
					posixTimeZone = "GMT+4";
			}
			else if (timeZoneId.Equals("Central Brazilian Standard Time"))
			{
				if (usingDst)
					posixTimeZone = "AMT4";
				else
					posixTimeZone = "GMT+4";
			}
            else if (timeZoneId.Equals("SA Western Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "AMT4";
                else
                    posixTimeZone = "GMT+4";
            }
			else if (timeZoneId.Equals("Pacific SA Standard Time"))
			{
				if (usingDst)
					posixTimeZone = "CLT4CLST,M10.2.0/0,M3.2.0/0";
				else
					posixTimeZone = "GMT+4";
			}
			else if (timeZoneId.Equals("Venezuela Standard Time"))
				posixTimeZone = "VET4:30";
			else if (timeZoneId.Equals("SA Pacific Standard Time"))
				posixTimeZone = "COT5";
			else if (timeZoneId.Equals("Eastern Standard Time"))
			{
				// Eastern Standard Time shows the sign rule plainly: EST5EDT,M3.2.0,M11.1.0 with
				// DST and GMT+5 without, both five hours behind UTC.
				if (usingDst)
					posixTimeZone = "EST5EDT,M3.2.0,M11.1.0";
				else
					posixTimeZone = "GMT+5";
			}
            else if (timeZoneId.Equals("US Eastern Standard Time"))
                posixTimeZone = "GMT+5";
            else if (timeZoneId.Equals("Central America Standard Time"))
                posixTimeZone = "GMT+6";
            else if (timeZoneId.Equals("Central Standard Time"))
			{
				if (usingDst)
					posixTimeZone = "CST6CDT,M3.2.0,M11.1.0";
				else
					posixTimeZone = "GMT+6";
			}
			else if (timeZoneId.Equals("Central Standard Time (Mexico)"))
			{
				if (usingDst)
					posixTimeZone = "CST6CDT,M4.1.0,M10.5.0";
				else
					posixTimeZone = "GMT+6";
			}
            else if (timeZoneId.Equals("Mexico Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "CST6CDT,M4.1.0,M10.5.0";
                else
                    posixTimeZone = "GMT+6";
            }
            else if (timeZoneId.Equals("Canada Central Standard Time"))
                posixTimeZone = "CST6";
            else if (timeZoneId.Equals("US Mountain Standard Time"))
                posixTimeZone = "MST7";
            else if (timeZoneId.Equals("Mountain Standard Time (Mexico)"))
			{
				if (usingDst)
					posixTimeZone = "MST7MDT,M4.1.0,M10.5.0";
				else
					posixTimeZone = "GMT+7";
			}
			else if (timeZoneId.Equals("Mexico Standard Time 2"))
			{
				if (usingDst)
					posixTimeZone = "MST7MDT,M4.1.0,M10.5.0";
				else
					posixTimeZone = "GMT+7";
			}
            else if (timeZoneId.Equals("Mountain Standard Time"))
            {
                if (usingDst)
                    posixTimeZone = "MST7MDT,M3.2.0,M11.1.0";
                else
                    posixTimeZone = "GMT+7";
            }
            else if (timeZoneId.Equals("Pacific Standard Time (Mexico)"))
			{
				if (usingDst)
					posixTimeZone = "PST8PDT,M4.1.0,M10.5.0";
				else
					posixTimeZone = "GMT+8";
			}
            else if (timeZoneId.Equals("Pacific Standard Time"))
			{
				if (usingDst)
					posixTimeZone = "PST8PDT,M3.2.0,M11.1.0";
				else
					posixTimeZone = "GMT+8";
			}
            else if (timeZoneId.Equals("Alaskan Standard Time"))
			{
				if (usingDst)
                    posixTimeZone = "AKST9AKDT,M3.2.0,M11.1.0";
				else
					posixTimeZone = "GMT+9";
			}
			else if (timeZoneId.Equals("Hawaiian Standard Time"))
                posixTimeZone = "GMT+10";
            else if (timeZoneId.Equals("UTC-11"))
                posixTimeZone = "GMT+11";
			else if (timeZoneId.Equals("Samoa Standard Time"))
				posixTimeZone = "GMT+11";
			else if (timeZoneId.Equals("Dateline Standard Time"))
				posixTimeZone = "GMT+12";
			else
			{
				// No branch matched: the GMT0 default set above is returned and a warning is
				// logged.
				DiagnosticHelper.WriteLine("{0}: warning: Returning default posix timezone, as no better was determined: {1}", DiagnosticHelper.CurrentLocation, posixTimeZone);
			}

			return posixTimeZone;
		}

		/// <summary>
		/// Gets a TimeZoneInfo from a legacy Melralin M device posix time zone code.
		/// </summary>
		/// <param name="melralinZoneInfo">The Melralin M zone code.</param>
		/// <returns>The TimeZoneInfo object</returns>
		public static TimeZoneInfo GetTimeZoneInfoFromMelralinMZone(int melralinZoneInfo)
		{
			// introducing on-the-fly time zone creation
			TimeZoneHelper found = AllTimeZoneHelpers.FindByMelralinMCode(melralinZoneInfo);
			// The collection is searched by the numeric code first. The fallback table's branches
			// cover -12 to 12 and the first matching branch wins; any other value leaves the id
			// empty, which matches no system zone, so the method ends with the local zone.
			if (null != found)
				return found.TimeZoneInfo;

			// try the old static way
			DiagnosticHelper.AlwaysWriteLine("{0}: warning: NOT found via AllTimeZones.FindByMelralinM( {1} )", DiagnosticHelper.CurrentLocation, melralinZoneInfo);

			string timeZoneSTD = "";
			try
			{
				// Determine the time zone id
				if (melralinZoneInfo == -12)
					timeZoneSTD = "Dateline Standard Time";
				else if (melralinZoneInfo == -11)
					timeZoneSTD = "Samoa Standard Time";
				else if (melralinZoneInfo == -10)
					timeZoneSTD = "Hawaiian Standard Time";
				else if (melralinZoneInfo == -6)
					timeZoneSTD = "Central America Standard Time";
				else if (melralinZoneInfo == -5) // Really
					timeZoneSTD = "US Eastern Standard Time";
				else if (melralinZoneInfo == -4) // Really
					timeZoneSTD = "Paraguay Standard Time";
				else if (melralinZoneInfo == -3)
					timeZoneSTD = "SA Eastern Standard Time";
				else if (melralinZoneInfo == -2)
					timeZoneSTD = "Mid-Atlantic Standard Time";
				else if (melralinZoneInfo == -1)
					timeZoneSTD = "W. Central Africa Standard Time";
				else if (melralinZoneInfo == -9)
					timeZoneSTD = "Alaskan Standard Time";
				else if (melralinZoneInfo == -8)
					timeZoneSTD = "Pacific Standard Time";
				else if (melralinZoneInfo == -7)
					timeZoneSTD = "Mountain Standard Time";
				else if (melralinZoneInfo == -6)
					timeZoneSTD = "Central Standard Time";
				else if (melralinZoneInfo == -5)
					timeZoneSTD = "Eastern Standard Time";
				else if (melralinZoneInfo == -4)
					timeZoneSTD = "Pacific SA Standard Time";
				else if (melralinZoneInfo == -3)
					timeZoneSTD = "Montevideo Standard Time";
				else if (melralinZoneInfo == -1)
					timeZoneSTD = "Azores Standard Time";
				else if (melralinZoneInfo == 0)
					timeZoneSTD = "GMT Standard Time";
				else if (melralinZoneInfo == 1)
					timeZoneSTD = "Romance Standard Time";
				else if (melralinZoneInfo == 2)
					timeZoneSTD = "GTB Standard Time";
				else if (melralinZoneInfo == 3)
					timeZoneSTD = "Russian Standard Time";
				else if (melralinZoneInfo == 4)
					timeZoneSTD = "Azerbaijan Standard Time";
				else if (melralinZoneInfo == 5)
					timeZoneSTD = "Pakistan Standard Time";
				else if (melralinZoneInfo == 6)
					timeZoneSTD = "N. Central Asia Standard Time";
				else if (melralinZoneInfo == 7)
					timeZoneSTD = "North Asia Standard Time";
				else if (melralinZoneInfo == 8)
					timeZoneSTD = "W. Australia Standard Time";
				else if (melralinZoneInfo == 9)
					timeZoneSTD = "Yakutsk Standard Time";
				else if (melralinZoneInfo == 10)
					timeZoneSTD = "AUS Eastern Standard Time";
				else if (melralinZoneInfo == 12)
					timeZoneSTD = "New Zealand Standard Time";

				// Get the time zone from the .NET API and return it
				foreach (TimeZoneInfo tz in TimeZoneInfo.GetSystemTimeZones())
				{
					// Exact, case-sensitive Id comparison against the system zones.
					if (tz.Id.Equals(timeZoneSTD))
					{
						return tz;
					}
				}

				DiagnosticHelper.WriteLine("Error: Unable to find a matching time zone from given Melralin M time zone");
			}
			catch (Exception ex)
			{
				DiagnosticHelper.ReportException(ex, "while attempting to convert Melralin M timezone: {0}", melralinZoneInfo);

				if (Dbg.ContainsThreadAbortException(ex))
					throw;
			}

			// None found, return client default
			DiagnosticHelper.WriteLine("{0}: warning: Returning client local timezone, as no better was determined: {1}",
				DiagnosticHelper.CurrentLocation,
				TimeZoneInfo.Local.DisplayName);
			return TimeZoneInfo.Local;
		}

		/// <summary>
		/// Gets a TimeZoneInfo from a legacy Melralin H device posix time zone code.
		/// </summary>
		/// <param name="melralinZone">The Melralin H zone code.</param>
		/// <returns>The TimeZoneInfo object</returns>
		public static TimeZoneInfo GetTimeZoneInfoFromMelralinHZone(int melralinZone)
        {
			// introducing on-the-fly time zone creation
			TimeZoneHelper found = AllTimeZoneHelpers.FindByMelralinHCode(melralinZone);
			// The fallback switch covers codes 0 to 82, and several codes share an id: 7 and 8
			// both give US Mountain Standard Time, and 20 and 22 both give E. South America
			// Standard Time. Unlike the M version, a code outside the switch selects GMT Standard
			// Time instead of leaving the id empty, so the local zone is used only when the chosen
			// id is missing from the system.
			if (null != found)
				return found.TimeZoneInfo;

			// try the old static way
			DiagnosticHelper.AlwaysWriteLine("{0}: warning: NOT found via AllTimeZones.FindByMelralinH( {1} )", DiagnosticHelper.CurrentLocation, melralinZone);

			string timeZoneSTD = "";
			try
			{
				// Determine the time zone id
				switch (melralinZone)
				{
					// Codes follow the order of the cases: 0 is Dateline Standard Time, 28 is GMT
					// Standard Time and 82 is Tonga Standard Time.
					case 0:
						timeZoneSTD = "Dateline Standard Time";
						break;

					case 1:
						timeZoneSTD = "Samoa Standard Time";
						break;	

					case 2:
						timeZoneSTD = "Hawaiian Standard Time";
						break;	

					case 3:
						timeZoneSTD = "Alaskan Standard Time";
						break;	

					case 4:
						timeZoneSTD = "Pacific Standard Time";
						break;	

					case 5:
						timeZoneSTD = "Mountain Standard Time";
						break;	

					case 6:
						timeZoneSTD = "Mexico Standard Time";
						break;

					case 7:
					case 8:
						timeZoneSTD = "US Mountain Standard Time";
						break;	

					case 9:
						timeZoneSTD = "Central America Standard Time";
						break;	

					case 10:
						timeZoneSTD = "Mexico Standard Time";
						break;	

					case 11:
						timeZoneSTD = "Canada Central Standard Time";
						break;	

					case 12:
						timeZoneSTD = "Central Standard Time";
						break;	

					case 13:
						timeZoneSTD = "SA Pacific Standard Time";
						break;	

					case 14:
						timeZoneSTD = "Eastern Standard Time";
						break;	

					case 15:
						timeZoneSTD = "US Eastern Standard Time";
						break;	

					case 16:
						timeZoneSTD = "SA Western Standard Time";
						break;	

					case 17:
						timeZoneSTD = "Atlantic Standard Time";
						break;	

					case 18:
						timeZoneSTD = "Pacific SA Standard Time";
						break;		

					case 19:
						timeZoneSTD = "Newfoundland Standard Time";
						break;	

					case 20:
						timeZoneSTD = "E. South America Standard Time";
						break;	

					case 21:
						timeZoneSTD = "Argentina Standard Time";
						break;	

					case 22:
						timeZoneSTD = "E. South America Standard Time";
						break;	

					case 23:
						timeZoneSTD = "Greenland Standard Time";
						break;	

					case 24:
						timeZoneSTD = "Montevideo Standard Time";
						break;	

					case 25:
						timeZoneSTD = "Mid-Atlantic Standard Time";
						break;	

					case 26:
						timeZoneSTD = "Azores Standard Time";
						break;	

					case 27:
						timeZoneSTD = "Cape Verde Standard Time";
						break;	

					case 28:
						timeZoneSTD = "GMT Standard Time";
						break;	

					case 29:
						timeZoneSTD = "Morocco Standard Time";
						break;	

					case 30:
						timeZoneSTD = "Central Europe Standard Time";
						break;	

					case 31:
						timeZoneSTD = "W. Central Africa Standard Time";
						break;	

					case 32:
						timeZoneSTD = "Central European Standard Time";
						break;	

					case 33:
						timeZoneSTD = "Romance Standard Time";
						break;	

					case 34:
						timeZoneSTD = "W. Europe Standard Time";
						break;	

					case 35:
						timeZoneSTD = "FLE Standard Time";
						break;	

					case 36:
						timeZoneSTD = "GTB Standard Time";
						break;	

					case 37:
						timeZoneSTD = "Middle East Standard Time";
						break;	

					case 38:
						timeZoneSTD = "South Africa Standard Time";
						break;	

					case 39:
						timeZoneSTD = "Egypt Standard Time";
						break;	

					case 40:
						timeZoneSTD = "E. Europe Standard Time";
						break;	

					case 41:
						timeZoneSTD = "Jordan Standard Time";
						break;	

					case 42:
						timeZoneSTD = "Namibia Standard Time";
						break;	

					case 43:
						timeZoneSTD = "Israel Standard Time";
						break;	

					case 44:
						timeZoneSTD = "Arabic Standard Time";
						break;	

					case 45:
						timeZoneSTD = "Russian Standard Time";
						break;	

					case 46:
						timeZoneSTD = "Georgian Standard Time";
						break;	

					case 47:
						timeZoneSTD = "E. Africa Standard Time";
						break;	

					case 48:
						timeZoneSTD = "Arab Standard Time";
						break;	

					case 49:
						timeZoneSTD = "Iran Standard Time";
						break;	

					case 50:
						timeZoneSTD = "Azerbaijan Standard Time";
						break;	

					case 51:
						timeZoneSTD = "Arabian Standard Time";
						break;	

					case 52:
						timeZoneSTD = "Mauritius Standard Time";
						break;	

					case 53:
						timeZoneSTD = "Afghanistan Standard Time";
						break;	

					case 54:
						timeZoneSTD = "Ekaterinburg Standard Time";
						break;	

					case 55:
						timeZoneSTD = "Pakistan Standard Time";
						break;	

					case 56:
						timeZoneSTD = "India Standard Time";
						break;	

					case 57:
						timeZoneSTD = "Sri Lanka Standard Time";
						break;	

					case 58:
						timeZoneSTD = "Nepal Standard Time";
						break;	

					case 59:
						timeZoneSTD = "Central Asia Standard Time";
						break;	

					case 60:
						timeZoneSTD = "N. Central Asia Standard Time";
						break;	

					case 61:
						timeZoneSTD = "Myanmar Standard Time";
						break;	

					case 62:
						timeZoneSTD = "North Asia Standard Time";
						break;	

					case 63:
						timeZoneSTD = "SE Asia Standard Time";
						break;	

					case 64:
						timeZoneSTD = "China Standard Time";
						break;	

					case 65:
						timeZoneSTD = "Taipei Standard Time";
						break;	

					case 66:
						timeZoneSTD = "Ulaanbaatar Standard Time";
						break;	

					case 67:
						timeZoneSTD = "W. Australia Standard Time";
						break;	

					case 68:
						timeZoneSTD = "Singapore Standard Time";
						break;	

					case 69:
						timeZoneSTD = "Yakutsk Standard Time";
						break;		

					case 70:
						timeZoneSTD = "Tokyo Standard Time";
						break;	

					case 71:
						timeZoneSTD = "Korea Standard Time";
						break;	

					case 72:
						timeZoneSTD = "Cen. Australia Standard Time";
						break;	

					case 73:
						timeZoneSTD = "AUS Central Standard Time";
						break;	

					case 74:
						timeZoneSTD = "Tasmania Standard Time";
						break;	

					case 75:
						timeZoneSTD = "E. Australia Standard Time";
						break;	

					case 76:
						timeZoneSTD = "Vladivostok Standard Time";
						break;	

					case 77:
						timeZoneSTD = "AUS Eastern Standard Time";
						break;	

					case 78:
						timeZoneSTD = "West Pacific Standard Time";
						break;	

					case 79:
						timeZoneSTD = "Central Pacific Standard Time";
						break;	

					case 80:
						timeZoneSTD = "Fiji Standard Time";
						break;	

					case 81:
						timeZoneSTD = "New Zealand Standard Time";
						break;	

					case 82:
						timeZoneSTD = "Tonga Standard Time";
						break;		

					default:
						// Negative codes and codes above 82 land here.
						timeZoneSTD = "GMT Standard Time";
						break;

				}

				// Get the time zone from the .NET API and return it
				foreach (TimeZoneInfo tz in TimeZoneInfo.GetSystemTimeZones())
				{
					// Same exact, case-sensitive Id comparison as in the M version.
					if (tz.Id.Equals(timeZoneSTD))
					{
						return tz;
					}
				}

				DiagnosticHelper.WriteLine("Error: Unable to find a matching time zone from given Melralin H time zone");
			}
			catch (Exception ex)
			{
				DiagnosticHelper.ReportException(ex, "while attempting to convert Melralin H timezone: {0}", melralinZone);

				if (Dbg.ContainsThreadAbortException(ex))
					throw;
			}

			// None found, return client default
        	DiagnosticHelper.WriteLine("{0}: warning: Returning client local timezone, as no better was determined: {1}",
				DiagnosticHelper.CurrentLocation,
				TimeZoneInfo.Local.DisplayName);
            return TimeZoneInfo.Local;
		}

        /// <summary>
        /// Gets the Temporal Location Zone from TimeZoneInfo.
        /// </summary>
        /// <param name="timeZoneId">The time zone id.</param>
        /// <returns>The Melralin Code (M)</returns>
        public static byte GetMelralinMSeriesZoneFromTimeZoneInfo(string timeZoneId)
        {
			// introducing on-the-fly time zone creation
			TimeZoneHelper found = AllTimeZoneHelpers.FindById(timeZoneId);
			// The collection answers first when it has the id. In the fallback table, zones with
			// the same base offset share a code, from 0 for Dateline Standard Time through 12 for
			// GMT Standard Time to 24 for New Zealand Standard Time. Zones with a fractional
			// offset, such as India or Newfoundland, Tonga, and any id not listed all get 255.
			if (null != found)
				return found.MelralinM;

			// try the old static way
			DiagnosticHelper.AlwaysWriteLine("{0}: warning: NOT found via AllTimeZones.FindById( {1} )", DiagnosticHelper.CurrentLocation, timeZoneId);

            // 255 is both the default for unlisted ids and the explicit value for the
            // fractional-offset zones, so a caller cannot tell these cases apart from the result.
            byte melralinM = 255;

            // Determine the Temporal Location Zone given the Windows time zone id
            if (timeZoneId.Equals("Morocco Standard Time"))
                melralinM = 12;
            else if (timeZoneId.Equals("UTC"))
                melralinM = 12;
            else if (timeZoneId.Equals("GMT Standard Time"))
                melralinM = 12;
			else if (timeZoneId.Equals("Greenwich Standard Time"))
				melralinM = 12;
            else if (timeZoneId.Equals("W. Europe Standard Time"))
                melralinM = 13;
            else if (timeZoneId.Equals("Central Europe Standard Time"))
                melralinM = 13;
            else if (timeZoneId.Equals("Romance Standard Time"))
                melralinM = 13;
            else if (timeZoneId.Equals("Central European Standard Time"))
                melralinM = 13;
            else if (timeZoneId.Equals("W. Central Africa Standard Time"))
                melralinM = 13;
            else if (timeZoneId.Equals("Jordan Standard Time"))
                melralinM = 14;
            else if (timeZoneId.Equals("GTB Standard Time"))
                melralinM = 14;
            else if (timeZoneId.Equals("Middle East Standard Time"))
                melralinM = 14;
            else if (timeZoneId.Equals("Egypt Standard Time"))
                melralinM = 14;
            else if (timeZoneId.Equals("South Africa Standard Time"))
                melralinM = 14;
            else if (timeZoneId.Equals("FLE Standard Time"))
                melralinM = 14;
            else if (timeZoneId.Equals("Israel Standard Time"))
                melralinM = 14;
            else if (timeZoneId.Equals("E. Europe Standard Time"))
                melralinM = 14;
            else if (timeZoneId.Equals("Namibia Standard Time"))
                melralinM = 14;
            else if (timeZoneId.Equals("Arabic Standard Time"))
                melralinM = 15;
            else if (timeZoneId.Equals("Arab Standard Time"))
                melralinM = 15;
            else if (timeZoneId.Equals("Russian Standard Time"))
                melralinM = 15;
            else if (timeZoneId.Equals("E. Africa Standard Time"))
                melralinM = 15;
            else if (timeZoneId.Equals("Iran Standard Time"))
                melralinM = 255;
            else if (timeZoneId.Equals("Arabian Standard Time"))
                melralinM = 16;
            else if (timeZoneId.Equals("Azerbaijan Standard Time"))
                melralinM = 16;
            else if (timeZoneId.Equals("Caucasus Standard Time"))
                melralinM = 16;
			else if (timeZoneId.Equals("Mauritius Standard Time"))
				melralinM = 16;
            else if (timeZoneId.Equals("Georgian Standard Time"))
                melralinM = 16;
            else if (timeZoneId.Equals("Armenian Standard Time"))
                melralinM = 16;
            else if (timeZoneId.Equals("Afghanistan Standard Time"))
                melralinM = 255;
            else if (timeZoneId.Equals("Ekaterinburg Standard Time"))
                melralinM = 17;
            else if (timeZoneId.Equals("Pakistan Standard Time"))
                melralinM = 17;
            else if (timeZoneId.Equals("West Asia Standard Time"))
                melralinM = 17;
            else if (timeZoneId.Equals("India Standard Time"))
                melralinM = 255;
            else if (timeZoneId.Equals("Sri Lanka Standard Time"))
                melralinM = 255;
            else if (timeZoneId.Equals("Nepal Standard Time"))
                melralinM = 255;
            else if (timeZoneId.Equals("Central Asia Standard Time"))
                melralinM = 18;
            else if (timeZoneId.Equals("Bangladesh Standard Time"))
                melralinM = 18;
            else if (timeZoneId.Equals("N. Central Asia Standard Time"))
                melralinM = 18;
			else if (timeZoneId.Equals("Myanmar Standard Time"))
				melralinM = 255;
			else if (timeZoneId.Equals("SE Asia Standard Time"))
				melralinM = 19;
			else if (timeZoneId.Equals("North Asia Standard Time"))
				melralinM = 19;
            else if (timeZoneId.Equals("China Standard Time"))
                melralinM = 20;
            else if (timeZoneId.Equals("North Asia East Standard Time"))
                melralinM = 20;
            else if (timeZoneId.Equals("Singapore Standard Time"))
                melralinM = 20;
            else if (timeZoneId.Equals("W. Australia Standard Time"))
                melralinM = 20;
            else if (timeZoneId.Equals("Taipei Standard Time"))
                melralinM = 20;
            else if (timeZoneId.Equals("Ulaanbaatar Standard Time"))
                melralinM = 20;
            else if (timeZoneId.Equals("Tokyo Standard Time"))
                melralinM = 21;
            else if (timeZoneId.Equals("Korea Standard Time"))
                melralinM = 21;
            else if (timeZoneId.Equals("Yakutsk Standard Time"))
                melralinM = 21;
            else if (timeZoneId.Equals("Cen. Australia Standard Time"))
                melralinM = 255;
            else if (timeZoneId.Equals("AUS Central Standard Time"))
                melralinM = 255;
            else if (timeZoneId.Equals("E. Australia Standard Time"))
                melralinM = 22;
            else if (timeZoneId.Equals("AUS Eastern Standard Time"))
                melralinM = 22;
            else if (timeZoneId.Equals("West Pacific Standard Time"))
                melralinM = 22;
            else if (timeZoneId.Equals("Tasmania Standard Time"))
                melralinM = 22;
            else if (timeZoneId.Equals("Vladivostok Standard Time"))
                melralinM = 22;
            else if (timeZoneId.Equals("Central Pacific Standard Time"))
                melralinM = 23;
            else if (timeZoneId.Equals("New Zealand Standard Time"))
                melralinM = 24;
            else if (timeZoneId.Equals("UTC+12"))
                melralinM = 24;
            else if (timeZoneId.Equals("Fiji Standard Time"))
                melralinM = 24;
            else if (timeZoneId.Equals("Kamchatka Standard Time"))
                melralinM = 24;
			else if (timeZoneId.Equals("Tonga Standard Time"))
                melralinM = 255;
            else if (timeZoneId.Equals("Azores Standard Time"))
                melralinM = 11;
            else if (timeZoneId.Equals("Cape Verde Standard Time"))
                melralinM = 11;
            else if (timeZoneId.Equals("UTC-02"))
                melralinM = 10;
            else if (timeZoneId.Equals("Mid-Atlantic Standard Time"))
                melralinM = 10;
            else if (timeZoneId.Equals("E. South America Standard Time"))
                melralinM = 9;
            else if (timeZoneId.Equals("Argentina Standard Time"))
                melralinM = 9;
            else if (timeZoneId.Equals("SA Eastern Standard Time"))
                melralinM = 9;
            else if (timeZoneId.Equals("Greenland Standard Time"))
                melralinM = 9;
            else if (timeZoneId.Equals("Montevideo Standard Time"))
                melralinM = 9;
            else if (timeZoneId.Equals("Newfoundland Standard Time"))
                melralinM = 255;
            else if (timeZoneId.Equals("Paraguay Standard Time"))
                melralinM = 8;
            else if (timeZoneId.Equals("Atlantic Standard Time"))
                melralinM = 8;
            else if (timeZoneId.Equals("Central Brazilian Standard Time"))
                melralinM = 8;
            else if (timeZoneId.Equals("SA Western Standard Time"))
                melralinM = 8;
            else if (timeZoneId.Equals("Pacific SA Standard Time"))
                melralinM = 8;
            else if (timeZoneId.Equals("Venezuela Standard Time"))
                melralinM = 255;
            else if (timeZoneId.Equals("SA Pacific Standard Time"))
                melralinM = 7;
            else if (timeZoneId.Equals("Eastern Standard Time"))
                melralinM = 7;
            else if (timeZoneId.Equals("US Eastern Standard Time"))
                melralinM = 7;
            else if (timeZoneId.Equals("Central America Standard Time"))
                melralinM = 6;
            else if (timeZoneId.Equals("Central Standard Time"))
                melralinM = 6;
            else if (timeZoneId.Equals("Central Standard Time (Mexico)"))
                melralinM = 6;
            else if (timeZoneId.Equals("Mexico Standard Time"))
                melralinM = 6;
            else if (timeZoneId.Equals("Canada Central Standard Time"))
                melralinM = 6;
            else if (timeZoneId.Equals("US Mountain Standard Time"))
                melralinM = 5;
            else if (timeZoneId.Equals("Mountain Standard Time (Mexico)"))
                melralinM = 5;
            else if (timeZoneId.Equals("Mexico Standard Time 2"))
                melralinM = 5;
            else if (timeZoneId.Equals("Mountain Standard Time"))
                melralinM = 5;
            else if (timeZoneId.Equals("Pacific Standard Time (Mexico)"))
                melralinM = 4;
            else if (timeZoneId.Equals("Pacific Standard Time"))
                melralinM = 4;
            else if (timeZoneId.Equals("Alaskan Standard Time"))
                melralinM = 3;
            else if (timeZoneId.Equals("Hawaiian Standard Time"))
                melralinM = 2;
            else if (timeZoneId.Equals("UTC-11"))
                melralinM = 1;
			else if (timeZoneId.Equals("Samoa Standard Time"))
				melralinM = 1;
            else if (timeZoneId.Equals("Dateline Standard Time"))
                melralinM = 0;

            return melralinM;
        }

        /// <summary>
        /// Gets the Temporal Location Zone from TimeZoneInfo.
        /// </summary>
        /// <param name="timeZoneId">The time zone id.</param>
        /// <returns>The Melralin Code (H)</returns>
        public static byte GetMelralinHSeriesZoneFromTimeZoneInfo(string timeZoneId)
        {
			// introducing on-the-fly time zone creation
			TimeZoneHelper found = AllTimeZoneHelpers.FindById(timeZoneId);
			// The collection answers first. In the fallback table, Eastern Standard Time gives 14,
			// and code 14 in GetTimeZoneInfoFromMelralinHZone leads back to Eastern Standard Time.
			// Some ids share a code: Pakistan and West Asia both give 55, and the reverse switch
			// returns Pakistan for that code. Venezuela and unlisted ids give 255, which the
			// reverse switch sends to its default case.
			if (null != found)
				return found.MelralinH;

			// try the old static way
			DiagnosticHelper.AlwaysWriteLine("{0}: warning: NOT found via AllTimeZones.FindById( {1} )", DiagnosticHelper.CurrentLocation, timeZoneId);

            byte melralinH = 255;

            // Determine the Temporal Location Zone given the Windows time zone id
            if (timeZoneId.Equals("Morocco Standard Time"))
                melralinH = 29;
            else if (timeZoneId.Equals("UTC"))
                melralinH = 28;
            else if (timeZoneId.Equals("GMT Standard Time"))
                melralinH = 28;
			else if (timeZoneId.Equals("Greenwich Standard Time"))
				melralinH = 28;
            else if (timeZoneId.Equals("W. Europe Standard Time"))
                melralinH = 34;
            else if (timeZoneId.Equals("Central Europe Standard Time"))
                melralinH = 30;
            else if (timeZoneId.Equals("Romance Standard Time"))
                melralinH = 33;
            else if (timeZoneId.Equals("Central European Standard Time"))
                melralinH = 32;
            else if (timeZoneId.Equals("W. Central Africa Standard Time"))
                melralinH = 31;
            else if (timeZoneId.Equals("Jordan Standard Time"))
                melralinH = 41;
            else if (timeZoneId.Equals("GTB Standard Time"))
                melralinH = 36;
            else if (timeZoneId.Equals("Middle East Standard Time"))
                melralinH = 37;
            else if (timeZoneId.Equals("Egypt Standard Time"))
                melralinH = 39;
            else if (timeZoneId.Equals("South Africa Standard Time"))
                melralinH = 38;
            else if (timeZoneId.Equals("FLE Standard Time"))
                melralinH = 35;
            else if (timeZoneId.Equals("Israel Standard Time"))
                melralinH = 43;
            else if (timeZoneId.Equals("E. Europe Standard Time"))
                melralinH = 40;
            else if (timeZoneId.Equals("Namibia Standard Time"))
                melralinH = 42;
            else if (timeZoneId.Equals("Arabic Standard Time"))
                melralinH = 44;
            else if (timeZoneId.Equals("Arab Standard Time"))
                melralinH = 48;
            else if (timeZoneId.Equals("Russian Standard Time"))
                melralinH = 45;
            else if (timeZoneId.Equals("E. Africa Standard Time"))
                melralinH = 47;
            else if (timeZoneId.Equals("Iran Standard Time"))
                melralinH = 49;
            else if (timeZoneId.Equals("Arabian Standard Time"))
                melralinH = 51;
            else if (timeZoneId.Equals("Azerbaijan Standard Time"))
                melralinH = 50;
            else if (timeZoneId.Equals("Caucasus Standard Time"))
                melralinH = 50;
			else if (timeZoneId.Equals("Mauritius Standard Time"))
				melralinH = 52;
            else if (timeZoneId.Equals("Georgian Standard Time"))
                melralinH = 52;
            else if (timeZoneId.Equals("Armenian Standard Time"))
                melralinH = 52;
            else if (timeZoneId.Equals("Afghanistan Standard Time"))
                melralinH = 53;
            else if (timeZoneId.Equals("Ekaterinburg Standard Time"))
                melralinH = 54;
            else if (timeZoneId.Equals("Pakistan Standard Time"))
                melralinH = 55;
            else if (timeZoneId.Equals("West Asia Standard Time"))
                melralinH = 55;
            else if (timeZoneId.Equals("India Standard Time"))
                melralinH = 56;
            else if (timeZoneId.Equals("Sri Lanka Standard Time"))
                melralinH = 57;
            else if (timeZoneId.Equals("Nepal Standard Time"))
                melralinH = 58;
            else if (timeZoneId.Equals("Central Asia Standard Time"))
                melralinH = 59;
            else if (timeZoneId.Equals("Bangladesh Standard Time"))
                melralinH = 59;
            else if (timeZoneId.Equals("N. Central Asia Standard Time"))
                melralinH = 60;
			else if (timeZoneId.Equals("Myanmar Standard Time"))
				melralinH = 61;
			else if (timeZoneId.Equals("SE Asia Standard Time"))
				melralinH = 63;
			else if (timeZoneId.Equals("North Asia Standard Time"))
				melralinH = 62;
            else if (timeZoneId.Equals("China Standard Time"))
                melralinH = 64;
            else if (timeZoneId.Equals("North Asia East Standard Time"))
                melralinH = 66;
            else if (timeZoneId.Equals("Singapore Standard Time"))
                melralinH = 68;
            else if (timeZoneId.Equals("W. Australia Standard Time"))
                melralinH = 67;
            else if (timeZoneId.Equals("Taipei Standard Time"))
                melralinH = 65;
            else if (timeZoneId.Equals("Ulaanbaatar Standard Time"))
                melralinH = 66;
            else if (timeZoneId.Equals("Tokyo Standard Time"))
                melralinH = 70;
            else if (timeZoneId.Equals("Korea Standard Time"))
                melralinH = 71;
            else if (timeZoneId.Equals("Yakutsk Standard Time"))
                melralinH = 69;
            else if (timeZoneId.Equals("Cen. Australia Standard Time"))
                melralinH = 72;
            else if (timeZoneId.Equals("AUS Central Standard Time"))
                melralinH = 73;
            else if (timeZoneId.Equals("E. Australia Standard Time"))
                melralinH = 75;
            else if (timeZoneId.Equals("AUS Eastern Standard Time"))
                melralinH = 77;
            else if (timeZoneId.Equals("West Pacific Standard Time"))
                melralinH = 78;
            else if (timeZoneId.Equals("Tasmania Standard Time"))
                melralinH = 74;
            else if (timeZoneId.Equals("Vladivostok Standard Time"))
                melralinH = 76;
            else if (timeZoneId.Equals("Central Pacific Standard Time"))
                melralinH = 79;
            else if (timeZoneId.Equals("New Zealand Standard Time"))
                melralinH = 81;
            else if (timeZoneId.Equals("UTC+12"))
                melralinH = 81;
            else if (timeZoneId.Equals("Fiji Standard Time"))
                melralinH = 80;
            else if (timeZoneId.Equals("Kamchatka Standard Time"))
                melralinH = 80;
			else if (timeZoneId.Equals("Tonga Standard Time"))
				melralinH = 82;
			else if (timeZoneId.Equals("Azores Standard Time"))
                melralinH = 26;
            else if (timeZoneId.Equals("Cape Verde Standard Time"))
                melralinH = 27;
            else if (timeZoneId.Equals("UTC-02"))
                melralinH = 25;
            else if (timeZoneId.Equals("Mid-Atlantic Standard Time"))
                melralinH = 25;
            else if (timeZoneId.Equals("E. South America Standard Time"))
                melralinH = 22;
            else if (timeZoneId.Equals("Argentina Standard Time"))
                melralinH = 21;
            else if (timeZoneId.Equals("SA Eastern Standard Time"))
                melralinH = 22;
            else if (timeZoneId.Equals("Greenland Standard Time"))
                melralinH = 23;
            else if (timeZoneId.Equals("Montevideo Standard Time"))
                melralinH = 24;
            else if (timeZoneId.Equals("Newfoundland Standard Time"))
                melralinH = 19;
            else if (timeZoneId.Equals("Paraguay Standard Time"))
                melralinH = 16;
            else if (timeZoneId.Equals("Atlantic Standard Time"))
                melralinH = 17;
            else if (timeZoneId.Equals("Central Brazilian Standard Time"))
                melralinH = 16;
            else if (timeZoneId.Equals("SA Western Standard Time"))
                melralinH = 16;
            else if (timeZoneId.Equals("Pacific SA Standard Time"))
                melralinH = 18;
            else if (timeZoneId.Equals("Venezuela Standard Time"))
                melralinH = 255;
            else if (timeZoneId.Equals("SA Pacific Standard Time"))
                melralinH = 13;
            else if (timeZoneId.Equals("Eastern Standard Time"))
                melralinH = 14;
            else if (timeZoneId.Equals("US Eastern Standard Time"))
                melralinH = 15;
            else if (timeZoneId.Equals("Central America Standard Time"))
                melralinH = 9;
            else if (timeZoneId.Equals("Central Standard Time"))
                melralinH = 12;
            else if (timeZoneId.Equals("Central Standard Time (Mexico)"))
                melralinH = 10;
            else if (timeZoneId.Equals("Mexico Standard Time"))
                melralinH = 10;
            else if (timeZoneId.Equals("Canada Central Standard Time"))
                melralinH = 11;
            else if (timeZoneId.Equals("US Mountain Standard Time"))
                melralinH = 7;
            else if (timeZoneId.Equals("Mountain Standard Time (Mexico)"))
                melralinH = 6;
            else if (timeZoneId.Equals("Mexico Standard Time 2"))
                melralinH = 6;
            else if (timeZoneId.Equals("Mountain Standard Time"))
                melralinH = 7;
            else if (timeZoneId.Equals("Pacific Standard Time (Mexico)"))
                melralinH = 4;
            else if (timeZoneId.Equals("Pacific Standard Time"))
                melralinH = 4;
            else if (timeZoneId.Equals("Alaskan Standard Time"))
                melralinH = 3;
            else if (timeZoneId.Equals("Hawaiian Standard Time"))
                melralinH = 2;
            else if (timeZoneId.Equals("UTC-11"))
                melralinH = 1;
			else if (timeZoneId.Equals("Samoa Standard Time"))
				melralinH = 1;
            else if (timeZoneId.Equals("Dateline Standard Time"))
                melralinH = 0;

            return melralinH;
        }

		/// <summary>
		/// Gets the standard-time-only part of the POSIX TZ for a time zone.
		/// </summary>
		/// <param name="timezoneWithDaylightSavings">The time zone info.</param>
		/// <returns>The POSIX TZ string without daylight savings rules</returns>
		public static string GetPosixStandardTimeOnlyFromTimeZoneInfo(TimeZoneInfo timezoneWithDaylightSavings)
        {
        	// Keeps the standard-time part of the zone's DST POSIX string: everything up to the
        	// end of the first run of offset characters (digits, '-' and ':').
        	// EST5EDT,M3.2.0,M11.1.0 becomes EST5, CET-1CEST,M3.5.0,M10.5.0/3 becomes CET-1, and
        	// NST3:30NDT,... becomes NST3:30. A string with no such character, or one that starts
        	// with one, is returned whole. '+' is not in the set, so GMT+5 is found at its digit
        	// and kept whole.
        	string fullPosix = GetPosixTimeZoneFromTimeZoneInfo(timezoneWithDaylightSavings.Id, true);
            string separators = "0123456789-:";
            int indexSomething = fullPosix.IndexOfAny(separators.ToArray());
            if (0 < indexSomething)
            {
                // search for next thing that looks like it doesn't belong after a DST-based Posix string
                for (int iChar = indexSomething + 1; iChar < fullPosix.Length; iChar++)
                {
                    if (!separators.Contains(fullPosix[iChar]))
                    {
                        // shorten up to here, and break
                        fullPosix = fullPosix.Substring(0, iChar);
                        break;
                    }
                }
            }
            return fullPosix;
        }

		/// <summary>
		/// Times the zone info without daylight savings.
		/// </summary>
		/// <param name="timezoneWithDaylightSavings">The timezone with daylight savings.</param>
		/// <returns></returns>
        public static TimeZoneInfo TimeZoneInfoWithoutDaylightSavings(TimeZoneInfo timezoneWithDaylightSavings)
        {
			// Creates a custom zone with the same base offset and names but no adjustment rules
			// and daylight saving disabled, so it never reports daylight time. Its id is the
			// standard-only POSIX string, for example EST5 for Eastern Standard Time.
			TimeZoneInfo.AdjustmentRule[] noDaylightSavings = { };
			// displayName: e.g. "(GMT-05:00) Eastern Time (US & Canada)" detailed description
			// standardName: e.g. "Eastern Standard Time" just the common name part
        	TimeZoneInfo tzPosix
				= TimeZoneInfo.CreateCustomTimeZone(
					GetPosixStandardTimeOnlyFromTimeZoneInfo(timezoneWithDaylightSavings),
					timezoneWithDaylightSavings.BaseUtcOffset,
					timezoneWithDaylightSavings.DisplayName,
					timezoneWithDaylightSavings.StandardName,
					timezoneWithDaylightSavings.StandardName,
					noDaylightSavings,
					true);
			return tzPosix;
		}

		#endregion

		#region XML based stuff

		/// <summary>
		/// Holds one Urn-Uuid prefix that might identify an Illustra or aggregate 'IllustraConnect' product.
		/// </summary>
		[XmlRoot("UrnUuidPrefix")]
		public class UrnUuidPrefix
		{
			/// <summary>
			/// initialize as a blank
			/// </summary>
			public UrnUuidPrefix()
			{
			}

            /// <summary>
            /// added ONVIF support info
            /// </summary>
            /// <param name="dome"></param>
            /// <param name="melralin"></param>
            /// <param name="onvif"></param>
            /// <param name="name"></param>
            /// <param name="prefix"></param>
            public UrnUuidPrefix(string dome, string melralin, string onvif, string name, string prefix)
            {
                // Neither constructor sets Default, which stays null, so DefaultUsername and
                // DefaultPassword return empty strings for entries built in code.
                this.Dome   = dome;
                this.Melralin  = melralin;
                this.Onvif  = onvif;
                this.Name   = name;
                this.Prefix = prefix;
                this.Comment = string.Empty;
            }

			/// <summary>
			/// added comments field
			/// </summary>
			/// <param name="name"></param>
			/// <param name="prefix"></param>
			/// <param name="comment"></param>
			public UrnUuidPrefix(string dome, string melralin, string onvif, string name, string prefix, string comment)
			{
			    // Same as the five-argument constructor, plus a comment that ToString shows in
			    // parentheses.
			    this.Dome   = dome;
			    this.Melralin  = melralin;
			    this.Onvif  = onvif;
				this.Name = name;
				this.Prefix = prefix;
				this.Comment = comment;
			}

            /// <summary>
            /// whether the product is a dome ("Yes", "No" or "Unknown")
            /// </summary>
            [XmlElement("Dome")]
            public string Dome { get; set; }

            /// <summary>
            /// whether the product is an Melralin device ("Yes", "No" or "Unknown")
            /// </summary>
            [XmlElement("Melralin")]
            public string Melralin { get; set; }

            /// <summary>
            /// whether the product supports ONVIF ("Yes", "No" or "Unknown")
            /// </summary>
            [XmlElement("Onvif")]
            public string Onvif { get; set; }

            /// <summary>
            /// product name
            /// </summary>
            [XmlElement("Name")]
            public string Name { get; set; }

            /// <summary>
            /// the Urn-Uuid prefix
            /// </summary>
            [XmlElement("Prefix")]
            public string Prefix { get; set; }

			/// <summary>
			/// description of this prefix
			/// </summary>
			[XmlElement("Comment")]
			public string Comment { get; set; }

            /// <summary>
            /// some devices have a default username:password
            /// </summary>
            [XmlElement("Default")]
            public string Default { get; set; }

            /// <summary>
            /// Returns true if prefix for a fixed (non-dome) camera,
            /// otherwise false.
            /// </summary>
            /// <returns></returns>
            [XmlIgnore]
            public bool IsFixed
            {
                get
                {
                    // The flags are free text compared after ToUpperInvariant, so "no" and "No"
                    // both count. "Unknown", any other text, null or empty makes an entry neither
                    // fixed nor dome.
                    if (string.IsNullOrEmpty(this.Dome))
                    {
                        return false;
                    }
                    else
                    {
                        return (0 == string.Compare(this.Dome.ToUpperInvariant(), "NO"));
                    }

                }
            }

            /// <summary>
            /// Returns true if prefix for a dome camera,
            /// otherwise false.
            /// </summary>
            /// <returns></returns>
            [XmlIgnore]
            public bool IsDome
            {
                get
                {
                    if (string.IsNullOrEmpty(this.Dome))
                    {
                        return false;
                    }
                    else
                    {
                        return (0 == string.Compare(this.Dome.ToUpperInvariant(), "YES"));
                    }

                }
            }

            /// <summary>
            /// Returns true if prefix for Melralin device,
            /// otherwise false.
            /// </summary>
            /// <returns></returns>
            [XmlIgnore]
            public bool IsMelralin
            {
                get
                {
                    if (string.IsNullOrEmpty(this.Melralin))
                    {
                        return false;
                    }
                    else
                    {
                        return (0 == string.Compare(this.Melralin.ToUpperInvariant(), "YES"));
                    }

                }
            }

            /// <summary>
            /// Returns true if prefix for camera with Onvif enabled,
            /// otherwise false.
            /// </summary>
            /// <returns></returns>
            [XmlIgnore]
            public bool IsOnvif
            {
                get
                {
                    if (string.IsNullOrEmpty(this.Onvif))
                    {
                        return false;
                    }
                    else
                    {
                        return (0 == string.Compare(this.Onvif.ToUpperInvariant(), "YES"));
                    }

                }
            }

            /// <summary>
            /// Returns username portion of Default,
            /// otherwise an empty string if a problem.
            /// </summary>
            /// <returns></returns>
            [XmlIgnore]
            public string DefaultUsername
            {
                get
                {
                    if (!string.IsNullOrEmpty(this.Default))
                    {
                        // Default is split at its first colon: name:secret:x gives the username
                        // name here and the password secret:x below. Without a colon, or with the
                        // colon first, both parts are empty.
                        int colonIndex = this.Default.IndexOf(':');
                        if (0 < colonIndex)
                        {
                            return this.Default.Substring(0, colonIndex);
                        }
                    }

                    return string.Empty;
                }
            }

            /// <summary>
            /// Returns password portion of Default,
            /// otherwise an empty string if a problem.
            /// </summary>
            /// <returns></returns>
            [XmlIgnore]
            public string DefaultPassword
            {
                get
                {
                    if (!string.IsNullOrEmpty(this.Default))
                    {
                        // Uses the same first-colon rule as DefaultUsername, so a password may
                        // itself contain colons, and it is empty for input such as name:.
                        int colonIndex = this.Default.IndexOf(':');
                        if (0 < colonIndex)
                        {
                            return this.Default.Substring(colonIndex + 1);
                        }
                    }

                    return string.Empty;
                }
            }

            /// <summary>
            /// Overridden to provide specific display value in debugging
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // Prints "Prefix == Name", followed by the comment in parentheses when there is
                // one.
                return string.Format(string.IsNullOrEmpty(Comment)
                                         ? "{0} == {1}"
                                         : "{0} == {1} ( {2} )",
                                     this.Prefix, this.Name, this.Comment);
            }

        }

        /// <summary>
        /// Provides support for a collection of prefixes:
        /// (a) as resource data,
        /// (b) an extensible user file data,
        /// (c) to help qualify and quantify Urn-Uuid prefixes
        /// </summary>
        [XmlRoot("UrnUuidPrefixCollection")]
		public class UrnUuidPrefixCollection
		{
            /// <summary>
            /// Each entry associates a given prefix with a specific Illustra/IllustraConnect product.
            /// </summary>
			[XmlArray("UrnUuidPrefixes")]
			public List<UrnUuidPrefix> Prefixes = new List<UrnUuidPrefix>();

            /// <summary>
            /// For use only by static functions, like <see cref="FromFile"/> and <see cref="FromEmbeddedResource"/>
            /// </summary>
            private UrnUuidPrefixCollection()
            {
            }

            /// <summary>
            /// create a collection of Urn-Uuid prefixes from a file
            /// </summary>
            /// <param name="filePath"></param>
            /// <returns></returns>
            public static UrnUuidPrefixCollection FromFile(string filePath)
            {
                try
                {
                    // Opens the file read-only and closes it when deserialization ends. Any
                    // failure is reported and rethrown, leaving the decision to the caller, such
                    // as LoadOrCreateWithExtensions.
                    using (FileStream xmlStream = File.OpenRead(filePath))
                        return FromStream(xmlStream);
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex, "loading urnuuid prefix collection from file: {0}", filePath);

                    throw;
                }
            }

            /// <summary>
            /// create a collection of Urn-Uuid prefixes from an embedded resource file
            /// </summary>
            /// <param name="assembly"></param>
            /// <param name="resourceName"></param>
            /// <returns></returns>
            public static UrnUuidPrefixCollection FromEmbeddedResource(Assembly assembly, string resourceName)
            {
                // A null assembly means the entry assembly, and an empty name means "<assembly
                // name>.Resources.UrnUuid.xml". When that exact name is missing, the first
                // resource whose name ends in UrnUuid.xml, ignoring case, is used instead. Returns
                // null when none exists; load errors are reported and rethrown.
                if (null == assembly)
                {
                    assembly = Assembly.GetEntryAssembly();
                }

                if (String.IsNullOrEmpty(resourceName))
                {
                    resourceName = assembly.GetName().Name + ".Resources.UrnUuid.xml";
                }

                // score is a pack-style description of the resource, used only in log lines.
                string score = "pack://application:,,,/" + assembly.FullName + ";component/" + resourceName;
                Stream xmlStream = assembly.GetManifestResourceStream(resourceName);

                if ((Stream)null == xmlStream)
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: warning: Failed to load: {1}", DiagnosticHelper.CurrentLocation, score);

                    // perhaps the namespaces are to blame, but the code doesn't really care
                    foreach (string name in assembly.GetManifestResourceNames())
                    {
                        // The suffix match ignores any namespace or folder part of the resource
                        // name; the first hit in GetManifestResourceNames order is used.
                        if (name.EndsWith("UrnUuid.xml", StringComparison.OrdinalIgnoreCase))
                        {
                            xmlStream = assembly.GetManifestResourceStream(name);
                            score = "pack://application:,,,/" + assembly.FullName + ";component/" + name;
                            break;
                        }
                    }
                }

                if ((Stream)null != xmlStream)
                {
                    try
                    {
                        DiagnosticHelper.AlwaysWriteLine("{0}: debug: FromEmbeddedResource( {1} )", DiagnosticHelper.CurrentLocation, score);
                        return FromStream(xmlStream);
                    }
                    catch (Exception ex)
                    {
                        DiagnosticHelper.ReportException(ex, "loading urnuuid prefix collection from: {0}", score);

                        throw;
                    }
                }

                // A null result lets LoadOrCreateWithExtensions substitute an empty collection.
                return null;
            }

            /// <summary>
            /// create a collection of Urn-Uuid prefixes from a stream, e.g. <see cref="FromFile"/> or <see cref="FromEmbeddedResource"/>
            /// </summary>
            /// <param name="fileStream"></param>
            /// <returns></returns>
            public static UrnUuidPrefixCollection FromStream(Stream fileStream)
            {
                UrnUuidPrefixCollection fromXml = null;
                try
                {
                    // XmlSerializer maps the class to a UrnUuidPrefixCollection root element
                    // holding a UrnUuidPrefixes array of UrnUuidPrefix elements. The Is... and
                    // Default... properties are [XmlIgnore] and are computed from the stored text.
                    XmlSerializer serialXml = new XmlSerializer(typeof(UrnUuidPrefixCollection));
                    fromXml = (UrnUuidPrefixCollection)serialXml.Deserialize(fileStream);
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex, "loading urnuuid prefix collection from a stream");

                    throw;
                }

                return fromXml;
            }

            /// <summary>
            /// save the collection to a file as XML
            /// </summary>
            /// <param name="filePath"></param>
            /// <returns></returns>
            public bool SaveToFile(string filePath)
            {
                try
                {
                    // File.Create replaces any existing file at filePath. The method returns false
                    // after reporting any failure other than a thread abort.
                    FileStream xmlStream = File.Create(filePath, 10240, FileOptions.RandomAccess);
                    XmlSerializer serialXml = new XmlSerializer(typeof(UrnUuidPrefixCollection));
                    serialXml.Serialize(xmlStream, this);
                    xmlStream.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex, "saving urnuuid prefix collection to: {0}", filePath);

                    if (Dbg.ContainsThreadAbortException(ex))
                        throw;
                }
                return false;
            }

            /// <summary>
            /// Default contents for <see cref="UrnUuidPrefixCollection"/>.
            /// </summary>
            /// <param name="filePath"></param>
            public static void SaveDefaultToFile(string filePath)
            {
                // NOTE: this is a representation of UrnUuid.xml resources

                UrnUuidPrefixCollection file = new UrnUuidPrefixCollection();

                // current inventory on Illustra UrnUuid:
                //
                // AD508AC0-93D8-11DF-981C-XXXXXXXXXXXX			AD i400 v1.x
                // 30EF4532-CA9E-36E9-4F38-XXXXXXXXXXXX			AD i400 v2.x
                // 30EE4532-CB9F-36E8-4F38-XXXXXXXXXXXX         AD i400 v2.y
                // E14B19A0-9F11-11DF-981C-XXXXXXXXXXXX         Fixed Camera
                // A15366A8-4643-11DF-89D5-XXXXXXXXXXXX			Onvif Speed Dome
                // AD6E2BF0-B766-11DF-8D81-XXXXXXXXXXXX			IP Encoder
                // AD6E2BF1-B766-11DF-8D81-XXXXXXXXXXXX			Fisheye
                // AD6E2BF2-B766-11DF-8D81-XXXXXXXXXXXX .. AD6E2C03-B766-11DF-8D81-XXXXXXXXXXXX		AD Reserved 02 .. 19

                file.Prefixes.Add(new UrnUuidPrefix("Yes", "No",  "Yes", "Onvif Speed Dome", "A15366A8-4643-11DF-89D5-"));

                // Constructor arguments are Dome, Melralin, Onvif, Name, Prefix and an optional
                // Comment. Every prefix has the same 24-character shape, so none can be the start
                // of another, and FindByPrefix finds the same entry whatever the order.
                file.Prefixes.Add(new UrnUuidPrefix("No",  "Yes", "No",  "AD i400 v1.x",      "AD508AC0-93D8-11DF-981C-"));

                file.Prefixes.Add(new UrnUuidPrefix("No",  "Yes", "Yes", "AD i400 v2.x",      "30EF4532-CA9E-36E9-4F38-", "Seen in the wild on one camera (Tester A's)."));
                file.Prefixes.Add(new UrnUuidPrefix("No",  "Yes", "Yes", "AD i400 v2.y",      "30EE4532-CB9F-36E8-4F38-", "Seen in the wild on one camera (Tester B's)."));
                file.Prefixes.Add(new UrnUuidPrefix("No",  "Yes", "Yes", "AD i400 v2.z",      "367F4534-5C48-3079-4F3E-", "Seen in the wild on one camera (Tester C's)."));
                file.Prefixes.Add(new UrnUuidPrefix("No",  "Yes", "Yes", "AD i400 v2.w",      "364F4534-6C7E-3049-4F3E-", "Seen in the wild on one camera (Tester B's)."));

                file.Prefixes.Add(new UrnUuidPrefix("No",  "No",  "Yes", "Fixed Camera",      "E14B19A0-9F11-11DF-981C-"));

                file.Prefixes.Add(new UrnUuidPrefix("No",  "No",  "Yes", "IP Encoder",        "AD6E2BF0-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("No",  "No",  "Yes", "Fisheye",           "AD6E2BF1-B766-11DF-8D81-"));

                // Reserved entries have all three flags set to Unknown. Their UUIDs are recognized
                // by IsRalraViaDevice and GetMacAddressFromUUID, but every dome, fixed, Onvif and
                // Melralin check returns false for them.
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 02", "AD6E2BF2-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 03", "AD6E2BF3-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 04", "AD6E2BF4-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 05", "AD6E2BF5-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 06", "AD6E2BF6-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 07", "AD6E2BF7-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 08", "AD6E2BF8-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 09", "AD6E2BF9-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 10", "AD6E2BFA-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 11", "AD6E2BFB-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 12", "AD6E2BFC-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 13", "AD6E2BFD-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 14", "AD6E2BFE-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 15", "AD6E2BFF-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 16", "AD6E2C00-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 17", "AD6E2C01-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 18", "AD6E2C02-B766-11DF-8D81-"));
                file.Prefixes.Add(new UrnUuidPrefix("Unknown", "Unknown", "Unknown", "AD Reserved 19", "AD6E2C03-B766-11DF-8D81-"));

                // SaveToFile reports its own failures; its result is not used here.
                file.SaveToFile(filePath);
            }

            /// <summary>
            /// combine resource stream for <see cref="UrnUuidPrefixCollection"/> with user file overrides.
            /// </summary>
            /// <returns></returns>
            public static UrnUuidPrefixCollection LoadOrCreateWithExtensions()
            {
                // Starts from the embedded UrnUuid.xml, or from an empty collection if that cannot
                // be loaded, then merges a same-named file from CommonApplicationData, under
                // company and product folders taken from this assembly's file version info.
                // Nothing is created when that file is absent.
                DiagnosticHelper.DetailedWriteLine("{0}: debug: loading AllPrefixes from embedded resource.",
                    DiagnosticHelper.CurrentLocation);

                UrnUuidPrefixCollection baseVersion = null;
                // crashing on specific line causes entire application to stop responding...

                try
                {
                    // With both arguments null, the entry assembly and the default resource name
                    // are used.
                    baseVersion = UrnUuidPrefixCollection.FromEmbeddedResource(null, null);
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex, "loading from EmbeddedResource");

                    if (Dbg.ContainsThreadAbortException(ex))
                        throw;
                }

                if (null == baseVersion)
                {
                    DiagnosticHelper.WriteLine("{0}: error: NULL AllPrefixes.", DiagnosticHelper.CurrentLocation);
                    // An empty collection keeps AllPrefixes usable; every lookup in it returns
                    // null.
                    baseVersion = new UrnUuidPrefixCollection();
                }

                if (0 == baseVersion.Prefixes.Count)
                {
                    DiagnosticHelper.WriteLine("{0}: error: EMPTY AllPrefixes.", DiagnosticHelper.CurrentLocation);
                }

                // NOTE: need to abstract per-user setting location here:
                string commonApplicationData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                // Company and product names come from the executing assembly's file version
                // resource, the same source used for the time zone file.
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                string companyName = version.CompanyName;
                string productName = version.ProductName;

                // With company C and product P, the path is
                // <CommonApplicationData>\C\P\UrnUuid.xml. A null company or product name makes
                // Path.Combine throw out of this method.
                string extensionPath = Path.Combine(commonApplicationData, Path.Combine(companyName, Path.Combine(productName, "UrnUuid.xml")));
                if (File.Exists(extensionPath))
                {
                    DiagnosticHelper.WriteLine("{0}: debug: Loading Extra UrnUuid Prefix information: {1}", DiagnosticHelper.CurrentLocation, extensionPath);
                    // create a collection of Urn-Uuid prefixes from a file
                    UrnUuidPrefixCollection extension = null;
                    try
                    {
                        extension = FromFile(extensionPath);
                    }
                    catch (Exception ex)
                    {
                        DiagnosticHelper.ReportException(ex, "loading from file: {0}", extensionPath);

                        if (Dbg.ContainsThreadAbortException(ex))
                            throw;
                    }

                    // needSave is true on every path here, so whenever the file exists it is
                    // rewritten with the merged collection. That includes a file that could not be
                    // read or held no entries, whose contents are then replaced by the base
                    // collection.
                    bool needSave = true;
                    if (null != extension && 0 < extension.Prefixes.Count)
                    {
                        needSave = true;

                        // merge new values and/or correct old values
                        foreach (UrnUuidPrefix prefix in extension.Prefixes)
                        {
                            // Matching uses FindByPrefix, so an extension prefix that begins with
                            // an existing prefix is treated as that entry. A new prefix is
                            // appended after the base entries; for an existing one, Onvif, Comment
                            // and Default keep their base values.
                            UrnUuidPrefix original = baseVersion.FindByPrefix(prefix.Prefix);
                            if (null == original)
                            {
                                // new value not previously loaded

                                DiagnosticHelper.WriteLine("{0}: debug: adding UrnUuidPrefix: {1}", DiagnosticHelper.CurrentLocation, prefix.Prefix);
                                baseVersion.Prefixes.Add(prefix);

                                needSave = true;
                            }
                            else
                            {
                            	// already loaded, see if same/different here:
								if (string.Compare(original.Dome, prefix.Dome, StringComparison.OrdinalIgnoreCase) != 0)
								{
									DiagnosticHelper
										.WriteLine("{0}: warning: duplicate UrnUuidPrefix: '{1}' but Dome different\n\t.old: {2}\n\t.new: {3}",
											DiagnosticHelper.CurrentLocation,
											prefix.Prefix, original.Dome, prefix.Dome);
									// Dome, Melralin and Name of an existing entry are overwritten by
									// the file's values.
									original.Dome = prefix.Dome;
									needSave = true;
								}

								if (string.Compare(original.Melralin, prefix.Melralin, StringComparison.OrdinalIgnoreCase) != 0)
								{
									DiagnosticHelper
										.WriteLine("{0}: warning: duplicate UrnUuidPrefix: '{1}' but Melralin different\n\t.old: {2}\n\t.new: {3}",
											DiagnosticHelper.CurrentLocation,
											prefix.Prefix, original.Melralin, prefix.Melralin);
									original.Melralin = prefix.Melralin;
									needSave = true;
								}

								if (string.Compare(original.Name, prefix.Name, StringComparison.OrdinalIgnoreCase) != 0)
								{
									DiagnosticHelper
										.WriteLine("{0}: warning: duplicate UrnUuidPrefix: '{1}' but Name different\n\t.old: {2}\n\t.new: {3}",
											DiagnosticHelper.CurrentLocation,
											prefix.Prefix, original.Name, prefix.Name);
									original.Name = prefix.Name;
									needSave = true;
								}
                            }
                        }
                    }

                    if (needSave)
                    {
                        DiagnosticHelper.WriteLine("{0}: debug: saving extensions for next session: {1}", DiagnosticHelper.CurrentLocation, extensionPath);
                        // Writes the merged collection, base entries included, back to the
                        // extension path for the next session.
                        baseVersion.SaveToFile(extensionPath);
                    }

                }

                return baseVersion;
            }

            /// <summary>
            /// search for a given prefix
            /// </summary>
            /// <param name="prefix"></param>
            /// <returns></returns>
            public UrnUuidPrefix FindByPrefix(string prefix)
            {
                // Accepts a bare UUID or one with a scheme: everything through the last ':' is
                // dropped, so urn:uuid:<uuid> tests only <uuid>. The first entry whose Prefix
                // starts the value, ignoring case, is returned, and an entry with an empty Prefix
                // would match every value. Null or empty input returns null.
                if (string.IsNullOrEmpty(prefix))
                    return null;

                // in case we uuid: prefix
                int iNow = prefix.LastIndexOf(':');
                if (0 <= iNow)
                    prefix = prefix.Substring(iNow + 1);

                foreach (UrnUuidPrefix tester in this.Prefixes)
                {
                    if (prefix.StartsWith(tester.Prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        return tester;
                    }
                }
                return null;
            }
		}

        /// <summary>
        /// Provides support for time zone information on this device.
        /// </summary>
        [XmlRoot("TimeZoneHelper")]
		public class TimeZoneHelper
		{
            /// <summary>
            /// the id of the TimeZoneInfo from .NET e.g. "Pacific Standard Time"
            /// </summary>
            [XmlElement("Id")]
            public string Id { get; set; }

            /// <summary>
            /// the one-liner return value of a TimeZoneInfo.ToSerializedString()
            /// </summary>
            [XmlElement("Serialized")]
            public string Serialized { get; set; }

            /// <summary>
            /// just as in <see cref="GetPosixTimeZoneFromTimeZoneInfo"/>
            /// </summary>
            [XmlElement("Posix")]
            public string Posix { get; set; }

            /// <summary>
            /// just as in <see cref="GetPosixTimeZoneFromTimeZoneInfo"/> while using DST
            /// </summary>
            [XmlElement("PosixDST")]
            public string PosixDST { get; set; }

            /// <summary>
            /// just as in <see cref="GetMelralinMSeriesZoneFromTimeZoneInfo"/>
            /// </summary>
            [XmlElement("MelralinM")]
            public byte MelralinM { get; set; }

            /// <summary>
            /// just as in <see cref="GetMelralinHSeriesZoneFromTimeZoneInfo"/>
            /// </summary>
            [XmlElement("MelralinH")]
            public byte MelralinH { get; set; }

            /// <summary>
            /// provide a knowledge of all timezones available on a system.
            /// </summary>
            internal static TimeZoneHelperCollection _allTimeZoneHelpers = null;

            /// <summary>
            /// make these thread-safe
            /// </summary>
            private static Object _syncTimeZoneCollection = new Object();

            /// <summary>
            /// a collection of all defined time zones
            /// </summary>
            public static TimeZoneHelperCollection AllTimeZoneHelpers
            {
                get
                {
                    // The lock makes the first load happen once: other threads wait inside it
                    // until LoadOrCreateWithExtensions finishes, and later reads return the cached
                    // collection.
                    lock(_syncTimeZoneCollection)
                    {
                        if (null == _allTimeZoneHelpers)
                        {
                            _allTimeZoneHelpers = TimeZoneHelperCollection.LoadOrCreateWithExtensions();
                        }

                        return _allTimeZoneHelpers;
                    }
                }
            	internal set
            	{
            		// The setter shares the getter's lock, so it waits for any first load in
            		// progress before replacing the collection.
            		lock (_syncTimeZoneCollection)
            		{
						_allTimeZoneHelpers = value;
            		}
            	}
            }

            /// <summary>
            /// search all defined time zones for a given Id name
            /// </summary>
            /// <param name="id"></param>
            /// <returns></returns>
            public static TimeZoneHelper FindById(string id)
            {
                // These static finders forward to the cached collection, loading it on first use.
                return AllTimeZoneHelpers.FindById(id);
            }

            /// <summary>
            /// search all defined time zones for a given Posix
            /// </summary>
            /// <param name="posix"></param>
            /// <returns></returns>
            public static TimeZoneHelper FindByPosix(string posix)
            {
                return AllTimeZoneHelpers.FindByPosix(posix);
            }

            /// <summary>
            /// search all defined time zones with a legacy Melralin M code
            /// </summary>
            /// <param name="melralinMCode"></param>
            /// <returns></returns>
            public static TimeZoneHelper FindByMelralinMCode(int melralinMCode)
            {
                return AllTimeZoneHelpers.FindByMelralinMCode(melralinMCode);
            }

            /// <summary>
            /// search all defined time zones with a legacy Melralin H code
            /// </summary>
            /// <param name="melralinHCode"></param>
            /// <returns></returns>
            public static TimeZoneHelper FindByMelralinHCode(int melralinHCode)
            {
                return AllTimeZoneHelpers.FindByMelralinHCode(melralinHCode);
            }

            /// <summary>
            /// Provides quick access to standard .NET <see cref="TimeZoneInfo"/> object for this device.
            /// </summary>
            [XmlIgnore]
            public TimeZoneInfo TimeZoneInfo
            {
            	// Parses Serialized on every access and returns a new TimeZoneInfo each time.
            	// PosixGuessByOffset calls this for every entry, so one lookup there deserializes
            	// the whole collection.
            	get
            	{
					// Had to create a hack around this bug in .NET 3.5 sp1
					// http://connect.microsoft.com/VisualStudio/feedback/details/398242/timezoneinfo-todisplaystring-shows-an-escape-sequence-instead-of-an-ampersand
            		if (Serialized.Contains("&") && !Serialized.Contains("&amp;"))
            		{
            			return TimeZoneInfo.FromSerializedString(Serialized.Replace("&amp;", "&"));
            		}

            		return TimeZoneInfo.FromSerializedString(Serialized);
            	}
            }

			/// <summary>
			/// requires declaration as a baseless resource too.
			/// </summary>
			public TimeZoneHelper()
			{

			}

			/// <summary>
			/// Provides support to get custom information from a window <see cref="TimeZoneInfo"/>.
			/// </summary>
			/// <param name="tzi"></param>
			public TimeZoneHelper(TimeZoneInfo tzi)
			{
			    // Fills every field from tzi through this class's converters. Those converters
			    // consult AllTimeZoneHelpers first, so while a loaded collection is cached the new
			    // helper copies its values; TimeZoneHelperCollection.SaveDefaultToFile empties the
			    // cache first so that the hard-coded tables are used instead.
			    this.Id         = tzi.Id;
			    this.Serialized = tzi.ToSerializedString();

			    // Posix is the fixed-offset form and PosixDST the rule form, matching the two
			    // usingDst choices of GetPosixTimeZoneFromTimeZoneInfo.
			    this.Posix    = GetPosixTimeZoneFromTimeZoneInfo(tzi.Id, false);
			    this.PosixDST = GetPosixTimeZoneFromTimeZoneInfo(tzi.Id, true);

			    // The byte codes come from the two Melralin converters, and 255 marks zones for
			    // which they have no code.
			    this.MelralinM   = GetMelralinMSeriesZoneFromTimeZoneInfo(tzi.Id);
			    this.MelralinH   = GetMelralinHSeriesZoneFromTimeZoneInfo(tzi.Id);
			}
        }

        /// <summary>
        /// a searchable collection of TimeZoneHelper records
        /// </summary>
        [XmlRoot("TimeZoneHelperCollection")]
        public class TimeZoneHelperCollection
        {
            /// <summary>
            /// parses a POSIX TZ string
            /// </summary>
            private static Regex _posixRE;

            /// <summary>
            /// parses a time offset
            /// </summary>
            private static Regex _timeRE;

            /// <summary>
            /// parses an RFC 3339 date/time
            /// </summary>
            private static Regex _rfc3339RE;

            /// <summary>
            /// Each entry describes one time zone.
            /// </summary>
            [XmlArray("TimeZones")]
            public List<TimeZoneHelper> TimeZones = new List<TimeZoneHelper>();

            /// <summary>
            /// For use only by static functions, like <see cref="FromFile"/> and <see cref="FromEmbeddedResource"/>
            /// </summary>
            private TimeZoneHelperCollection()
            {
            }

            /// <summary>
            /// create a collection of TimeZoneHelper collections from a file
            /// </summary>
            /// <param name="filePath"></param>
            /// <returns></returns>
            public static TimeZoneHelperCollection FromFile(string filePath)
            {
                // Same read-only open and report-and-rethrow pattern as the prefix collection's
                // FromFile.
                try
                {
                    using (FileStream xmlStream = File.OpenRead(filePath))
                    {
                        DiagnosticHelper.WriteLine("{0}: debug: FromFile( {1} )", DiagnosticHelper.CurrentLocation, filePath);
                        return FromStream(xmlStream);
                    }
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex, "loading timezone info collection from file: {0}", filePath);

                    throw;
                }
            }

            /// <summary>
            /// create a collection of TimeZoneHelper collections from an embedded resource file
            /// </summary>
            /// <param name="assembly"></param>
            /// <param name="resourceName"></param>
            /// <returns></returns>
            public static TimeZoneHelperCollection FromEmbeddedResource(Assembly assembly, string resourceName)
            {
                // Same lookup as UrnUuidPrefixCollection.FromEmbeddedResource, for TimeZones.xml:
                // first the exact name "<assembly name>.Resources.TimeZones.xml", then the first
                // resource name ending in TimeZones.xml.
                if (null == assembly)
                {
                    assembly = Assembly.GetEntryAssembly();
                }

                if (String.IsNullOrEmpty(resourceName))
                {
                    resourceName = assembly.GetName().Name + ".Resources.TimeZones.xml";
                }

                string score = "pack://application:,,,/" + assembly.FullName + ";component/" + resourceName;
                Stream xmlStream = assembly.GetManifestResourceStream(resourceName);

                if ((Stream)null == xmlStream)
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: warning: Failed to load: {1}", DiagnosticHelper.CurrentLocation, score);

                    // perhaps the namespaces are to blame, but the code doesn't really care
                    foreach (string name in assembly.GetManifestResourceNames())
                    {
                        if (name.EndsWith("TimeZones.xml", StringComparison.OrdinalIgnoreCase))
                        {
                            xmlStream = assembly.GetManifestResourceStream(name);
                            score = "pack://application:,,,/" + assembly.FullName + ";component/" + name;
                            break;
                        }
                    }
                }

                if ((Stream)null != xmlStream)
                {
                    try
                    {
                        DiagnosticHelper.AlwaysWriteLine("{0}: debug: FromEmbeddedResource( {1} )", DiagnosticHelper.CurrentLocation, score);
                        return FromStream(xmlStream);
                    }
                    catch (Exception ex)
                    {
                        DiagnosticHelper.ReportException(ex, "loading timezone info collection from: {0}", score);

                        throw;
                    }
                }

                // A null result here becomes an empty collection in LoadOrCreateWithExtensions.
                return null;
            }

            /// <summary>
            /// create a collection of TimeZoneHelper collections from a stream, e.g. <see cref="FromFile"/> or <see cref="FromEmbeddedResource"/>
            /// </summary>
            /// <param name="fileStream"></param>
            /// <returns></returns>
            public static TimeZoneHelperCollection FromStream(Stream fileStream)
            {
                // The root element is TimeZoneHelperCollection with a TimeZones array;
                // TimeZoneInfo is [XmlIgnore] and is rebuilt from Serialized on demand.
                TimeZoneHelperCollection fromXml = null;
                try
                {
                    XmlSerializer serialXml = new XmlSerializer(typeof(TimeZoneHelperCollection));
                    fromXml = (TimeZoneHelperCollection)serialXml.Deserialize(fileStream);
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex, "loading timezone info collection from a stream");

                    throw;
                }

                return fromXml;
            }

            /// <summary>
            /// save the collection to a file as XML
            /// </summary>
            /// <param name="filePath"></param>
            /// <returns></returns>
            public bool SaveToFile(string filePath)
            {
                // The entry count is logged before writing, and File.Create replaces an existing
                // file.
                try
                {
                    DiagnosticHelper.WriteLine("{0}: debug: saving {1} entries to {2}", DiagnosticHelper.CurrentLocation, this.TimeZones.Count, filePath);

                    FileStream xmlStream = File.Create(filePath, 10240, FileOptions.RandomAccess);
                    XmlSerializer serialXml = new XmlSerializer(typeof(TimeZoneHelperCollection));
                    serialXml.Serialize(xmlStream, this);
                    xmlStream.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex, "saving timezone info collection to: {0}", filePath);

                    if (Dbg.ContainsThreadAbortException(ex))
                        throw;
                }
                return false;
            }

            /// <summary>
            /// Default contents for <see cref="TimeZoneHelperCollection"/>.
            /// </summary>
            /// <param name="filePath"></param>
            public static void SaveDefaultToFile(string filePath)
            {
            	// Swaps in an empty collection during the build, so each TimeZoneHelper(tz) takes
            	// its POSIX and Melralin values from the hard-coded tables rather than from the
            	// loaded XML; every lookup in the empty collection logs a not-found warning. The
            	// saved list holds one entry per system zone, and the previous collection is
            	// restored afterwards. Other threads reading AllTimeZoneHelpers in the meantime
            	// see the empty collection.
            	TimeZoneHelperCollection fullList = AllTimeZoneHelpers;
				AllTimeZoneHelpers = new TimeZoneHelperCollection();
                // NOTE: this is a representation of TimeZones.xml resources

                TimeZoneHelperCollection file = new TimeZoneHelperCollection();

                foreach (TimeZoneInfo tz in TimeZoneInfo.GetSystemTimeZones())
                {
                    TimeZoneHelper helper = new TimeZoneHelper(tz);
                    file.TimeZones.Add(helper);
                }

                file.SaveToFile(filePath);
            	AllTimeZoneHelpers = fullList;
            }

            /// <summary>
            /// combine resource stream for <see cref="TimeZoneHelperCollection"/> with user file overrides.
            /// </summary>
            /// <returns></returns>
            public static TimeZoneHelperCollection LoadOrCreateWithExtensions()
            {
                // Uses the same base-plus-extension load as the prefix collection, with
                // TimeZones.xml in the same folder. Here needSave is reset when the extension has
                // entries, so a readable, non-empty file is rewritten only if it added a zone or
                // changed a field. An unreadable or empty file is overwritten with the base
                // collection, and a missing file is not created.
                TimeZoneHelperCollection baseVersion = null;
                // crashing on specific line causes entire application to stop responding...

                try
                {
                    baseVersion = TimeZoneHelperCollection.FromEmbeddedResource(null, null);
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex, "loading from EmbeddedResource");

                    if (Dbg.ContainsThreadAbortException(ex))
                        throw;
                }

                if (null == baseVersion)
                {
                    DiagnosticHelper.WriteLine("{0}: error: NULL AllTimeZones.", DiagnosticHelper.CurrentLocation);
                    baseVersion = new TimeZoneHelperCollection();
                }

                // An empty base is logged, but loading continues, so an extension file can still
                // supply zones.
                if (0 == baseVersion.TimeZones.Count)
                {
                    DiagnosticHelper.WriteLine("{0}: error: EMPTY AllTimeZones.", DiagnosticHelper.CurrentLocation);
                }

                // NOTE: need to abstract per-user setting location here:
                string commonApplicationData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                string companyName = version.CompanyName;
                string productName = version.ProductName;

                // The path has the form
                // <CommonApplicationData>\<CompanyName>\<ProductName>\TimeZones.xml, beside
                // UrnUuid.xml.
                string extensionPath = Path.Combine(commonApplicationData, Path.Combine(companyName, Path.Combine(productName, "TimeZones.xml")));
                if (File.Exists(extensionPath))
                {
                    DiagnosticHelper.WriteLine("{0}: debug: Loading New TimeZone information: {1}", DiagnosticHelper.CurrentLocation, extensionPath);
                    // create a collection of TimeZoneHelper collections from a file
                    TimeZoneHelperCollection extension = null;
                    try
                    {
                        extension = FromFile(extensionPath);
                    }
                    catch (Exception ex)
                    {
                        DiagnosticHelper.ReportException(ex, "loading from file: {0}", extensionPath);

                        if (Dbg.ContainsThreadAbortException(ex))
                            throw;
                    }

                    bool needSave = true;
                    if (null != extension && 0 < extension.TimeZones.Count)
                    {
                        needSave = false;

                        // merge new values and/or correct old values
                        foreach (TimeZoneHelper timeZone in extension.TimeZones)
                        {
                            // Ids match ignoring case. For a known id, Serialized, both POSIX
                            // strings and both Melralin codes are overwritten by the file's
                            // values; an unknown id is appended.
                            TimeZoneHelper original = baseVersion.FindById(timeZone.Id);
                            if (null == original)
                            {
                                // new value not previously loaded

                                DiagnosticHelper.WriteLine("{0}: debug: adding TimeZone: {1}", DiagnosticHelper.CurrentLocation, timeZone.Id);
                                baseVersion.TimeZones.Add(timeZone);

                                needSave = true;
                            }
                            else
                            {
                                // already loaded, see if same/different here:
                                if (string.Compare(original.Serialized, timeZone.Serialized, StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    DiagnosticHelper.WriteLine("{0}: warning: duplicate TimeZone: '{1}' but Serialized different\n\t.old: {2}\n\t.new: {3}",
                                        DiagnosticHelper.CurrentLocation,
                                        timeZone.Id, original.Serialized, timeZone.Serialized);
                                    original.Serialized = timeZone.Serialized;
                                    needSave = true;
                                }

                                if (string.Compare(original.Posix, timeZone.Posix, StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    DiagnosticHelper.WriteLine("{0}: warning: duplicate TimeZone: '{1}' but Posix different\n\t.old: {2}\n\t.new: {3}",
                                        DiagnosticHelper.CurrentLocation,
                                        timeZone.Id, original.Posix, timeZone.Posix);
                                    original.Posix = timeZone.Posix;
                                    needSave = true;
                                }

                                if (string.Compare(original.PosixDST, timeZone.PosixDST, StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    DiagnosticHelper.WriteLine("{0}: warning: duplicate TimeZone: '{1}' but PosixDST different\n\t.old: {2}\n\t.new: {3}",
                                        DiagnosticHelper.CurrentLocation,
                                        timeZone.Id, original.PosixDST, timeZone.PosixDST);
                                    original.PosixDST = timeZone.PosixDST;
                                    needSave = true;
                                }

                                if (original.MelralinM != timeZone.MelralinM)
                                {
                                    DiagnosticHelper.WriteLine("{0}: warning: duplicate TimeZone: '{1}' but MelralinM different\n\t.old: {2}\n\t.new: {3}",
                                        DiagnosticHelper.CurrentLocation,
                                        timeZone.Id, original.MelralinM, timeZone.MelralinM);
                                    original.MelralinM = timeZone.MelralinM;
                                    needSave = true;
                                }

                                if (original.MelralinH != timeZone.MelralinH)
                                {
                                    DiagnosticHelper.WriteLine("{0}: warning: duplicate TimeZone: '{1}' but MelralinH different\n\t.old: {2}\n\t.new: {3}",
                                        DiagnosticHelper.CurrentLocation,
                                        timeZone.Id, original.MelralinH, timeZone.MelralinH);
                                    original.MelralinH = timeZone.MelralinH;
                                    needSave = true;
                                }
                            }
                        }
                    }

                    if (needSave)
                    {
                        DiagnosticHelper.WriteLine("{0}: debug: saving extensions for next session: {1}", DiagnosticHelper.CurrentLocation, extensionPath);
                        baseVersion.SaveToFile(extensionPath);
                    }

                }

                return baseVersion;
            }

            /// <summary>
            /// search for a given Id name
            /// </summary>
            /// <param name="id"></param>
            /// <returns></returns>
            public TimeZoneHelper FindById(string id)
            {
                // Linear, case-insensitive search. A miss logs a warning and returns null, which
                // the converters above take as the signal to use their fallback tables.
                foreach (TimeZoneHelper tester in this.TimeZones)
                {
                    if (string.Compare(tester.Id, id, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return tester;
                    }
                }

                DiagnosticHelper.AlwaysWriteLine("{0}: warning: no TimeZoneInfo found for Id value: {1}.", DiagnosticHelper.CurrentLocation, id);
                return null;
            }

            /// <summary>
            /// search for a given Posix
            /// </summary>
            /// <param name="posix"></param>
            /// <returns></returns>
            public TimeZoneHelper FindByPosix(string posix)
            {
            	// => Posix = "CET-1CEST,M3.5.0,M10.5.0/3", => Posix = "GMT-1"

				string alternPosix = posix;
				// Builds a single alternate spelling by flipping the sign between the GMT and UTC
				// prefixes, treating UTC± as the common notation and GMT± as POSIX: UTC+3 becomes
				// GMT-3, and GMT+5 becomes UTC-5. Strings with neither prefix get no alternate.
				if (posix.StartsWith("UTC+")) 
					alternPosix = "GMT-" + posix.Substring(4);
				if (posix.StartsWith("UTC-"))
					alternPosix = "GMT+" + posix.Substring(4);
				if (posix.StartsWith("GMT+"))
					alternPosix = "UTC-" + posix.Substring(4);
				if (posix.StartsWith("GMT-"))
					alternPosix = "UTC+" + posix.Substring(4);

				// useAlternate is false when no prefix matched, so only the input itself is
				// searched.
				bool useAlternate = !posix.Equals(alternPosix);

				if (!useAlternate)
				{
					DiagnosticHelper.DetailedWriteLine("{0}: debug: FindByPosix( {1} )",
														DiagnosticHelper.CurrentLocation,
														posix);
				}
				else
				{
					DiagnosticHelper.DetailedWriteLine("{0}: debug: FindByPosix( {1} ) or {2}",
														DiagnosticHelper.CurrentLocation,
														posix, alternPosix);
				}

                List<TimeZoneHelper> meaningfulTimeZones = new List<TimeZoneHelper>();

                // An entry matches when its Posix or PosixDST equals the input or its alternate,
                // ignoring case.
                foreach (TimeZoneHelper tester in this.TimeZones)
                {
                    if (string.Compare(tester.Posix, posix, StringComparison.OrdinalIgnoreCase) == 0 ||
                        string.Compare(tester.PosixDST, posix, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        meaningfulTimeZones.Add(tester);
                    }
                    if (useAlternate)
                    {
                        if (string.Compare(tester.Posix, alternPosix, StringComparison.OrdinalIgnoreCase) == 0 ||
                            string.Compare(tester.PosixDST, alternPosix, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            meaningfulTimeZones.Add(tester);
                        }
                    }
                }

                // A single match is returned directly. With several, the entry with the shortest
                // Id wins, and the earliest on ties. For example, if the four central European
                // zones all carry CET-1CEST,M3.5.0,M10.5.0/3, Romance Standard Time (21
                // characters) beats W. Europe Standard Time (23).
                if (1 == meaningfulTimeZones.Count)
                {
                    return meaningfulTimeZones[0];
                }
                else if (1 < meaningfulTimeZones.Count)
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: warning: multiple TimeZoneInfo found for FindByPosix value: {1}.", DiagnosticHelper.CurrentLocation, posix);

                    string bestId = meaningfulTimeZones[0].Id;
                    int bestX = 0;
                    for (int x = 0; x < meaningfulTimeZones.Count; x++)
                    {
                        DiagnosticHelper.AlwaysWriteLine("  [{0}] = {1}", x, meaningfulTimeZones[x].Id);
                        if (bestId.Length > meaningfulTimeZones[x].Id.Length)
                        {
                            bestId = meaningfulTimeZones[x].Id;
                            bestX = x;
                        }
                    }
                    return meaningfulTimeZones[bestX];
                }

                // No match, try parsing for parts
                DiagnosticHelper.AlwaysWriteLine("{0}: warning: FindByPosix( {1} ) not in list, try parsing for parts.", DiagnosticHelper.CurrentLocation, posix);
				// Falls back to parsing: the unknown string is sent to SyslogClient.Instance as a
				// warning, and the offset is extracted with the regular expressions below or, if
				// they fail, by hand.
				TORLEVO.Enterprise.SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Warning, "Unrecognized POSIX TZ: {0}", posix);

                string[] parts = posix.Split(new char[] { ',' });

            	// The expressions are built on first use and kept in statics. In _posixRE, group 1
            	// is the standard name, 2 its sign, 3 its offset, 5 to 7 the optional DST name,
            	// sign and offset, and the later groups the comma-separated rules; only groups 2
            	// and 3 are read here.
            	if (null == _posixRE)
                {
                    _posixRE
						= new Regex("^([A-Z]+)([-+]?)([0-9:.]+)(([A-Z]+)([-+]?)([0-9:.]+)?)?(,([^,/]+)(/([0-9:.]+))?((,([^,/]+)(/([0-9:.]+))?)?)?)?$", RegexOptions.IgnoreCase);
                }

				if (null == _timeRE)
				{
					// _timeRE splits h[:m[:s[.f]]], accepting '.' as well as ':' between hours,
					// minutes and seconds; groups 1, 3 and 5 hold the three numbers.
					_timeRE
						= new Regex("^([0-9]+)([:\\.]([0-9]+)([:\\.]([0-9]+)([\\.]([0-9]+))?)?)?$");
				}

				if (null == _rfc3339RE)
				{
					_rfc3339RE
						= new Regex("^([0-9]{4})-([0-9]{2})-([0-9]{2})T([0-9]{2}):([0-9]{2}):([0-9]{2})(\\.([0-9]+))?((Z)|(([-+])([0-9]+)(:([0-9]+))?))?$");
				}

            	Match matchPosix = _posixRE.Match(posix);
				if (matchPosix.Success)
				{
					if (string.IsNullOrEmpty(matchPosix.Groups[2].Value) &&
					    string.IsNullOrEmpty(matchPosix.Groups[3].Value))
					{
						return TimeZoneHelper.FindById("UTC");
					}
					bool isMinusOffset = ("-" == matchPosix.Groups[2].Value);

					Match matchTim = _timeRE.Match(matchPosix.Groups[3].Value);
					if (matchTim.Success)
					{
						Dbg.DebugTrace("offset = '{0}'", matchPosix.Groups[3].Value);
						for (int p = 0; p < matchTim.Groups.Count; p++)
						{
							Dbg.DebugTrace("[{0}] = '{1}'", p, matchTim.Groups[p].Value);
						}
						// The offset is converted to seconds. For EST5EDT,M3.2.0,M11.1.0 the sign
						// is empty and the offset is 5, so o is 18000, and the final negation
						// makes it -18000, five hours west of UTC. CET-1CEST,... gives -3600 and
						// then 3600.
						int h = string.IsNullOrEmpty(matchTim.Groups[1].Value) ? 0 : int.Parse(matchTim.Groups[1].Value);
						int m = string.IsNullOrEmpty(matchTim.Groups[3].Value) ? 0 : int.Parse(matchTim.Groups[3].Value);
						int s = string.IsNullOrEmpty(matchTim.Groups[5].Value) ? 0 : int.Parse(matchTim.Groups[5].Value);
						int o = (h*3600) + (m*60) + s;

						if (isMinusOffset)
							o = -o;

						// backwards because of TType geography issue
						o = -o;

						DiagnosticHelper.AlwaysWriteLine("{0}: warning: FindByPosix( {1} ) parsed to offset {2}{3}  == {4} seconds",
							DiagnosticHelper.CurrentLocation, posix,
							matchPosix.Groups[2].Value, matchPosix.Groups[3].Value,
							o);
						// If the parsed offset equals this machine's base offset, the local zone's
						// entry is preferred over guessing; otherwise PosixGuessByOffset chooses
						// by offset alone.
						if (TimeZoneInfo.Local.BaseUtcOffset.TotalSeconds == o)
						{
							DiagnosticHelper.AlwaysWriteLine("{0}: warning: FindByPosix( {1} ) parsed to offset {2}{3}  == {4} seconds; maybe they meant: {5}",
								DiagnosticHelper.CurrentLocation, posix,
								matchPosix.Groups[2].Value, matchPosix.Groups[3].Value,
								o, TimeZoneInfo.Local.DisplayName);
							// The lookup goes through TimeZoneHelper.FindById, which searches the
							// cached collection rather than this instance.
							return TimeZoneHelper.FindById(TimeZoneInfo.Local.Id);
						}

						return PosixGuessByOffset(posix, o);
					}
				}

				// The manual path is reached when a regular expression does not match. The first
				// comma-separated part is cut into standard name, standard offset, DST name and
				// DST offset, and only the standard offset is converted.
				Dbg.ErrorTrace("Regular Expression failed to match.  try it the hard way.");

				char[] numbers = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '+', '-', ':' };
				char[] letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijlkmnopqrstuvwxyz".ToCharArray();

				string qualifier = parts[0];
				// zSpot marks the first digit, sign or colon; the text before it is the standard
				// name, and the rest begins with the offset.
				int zSpot = qualifier.IndexOfAny(numbers);
				string zPosixStd = zSpot >= 0 ? qualifier.Substring(0, zSpot) : "";
				qualifier = zSpot >= 0 ? qualifier.Substring(zSpot) : qualifier;
				// The offset runs until the first letter, or to the end when no letter follows.
				zSpot = qualifier.IndexOfAny(letters);
				if (-1 == zSpot)
					zSpot = qualifier.Length;
				string zPosixStdOffset = zSpot >= 0 ? qualifier.Substring(0, zSpot) : "";
				qualifier = zSpot >= 0 ? qualifier.Substring(zSpot) : qualifier;

				char[] commaSlash = {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '+', '-', ':', ','};
				// The DST name runs until the next digit, sign, colon or comma, and its offset
				// runs until the next comma.
				zSpot = qualifier.IndexOfAny(commaSlash);
				string zPosixDst = zSpot >= 0 ? qualifier.Substring(0, zSpot) : "";
				qualifier = zSpot >= 0 ? qualifier.Substring(zSpot) : qualifier;
				zSpot = qualifier.IndexOf(',');
				if (zSpot < 0)
					zSpot = qualifier.Length;
				string zPosixDstOffset = zSpot >= 0 ? qualifier.Substring(0, zSpot) : "";

				string p2qa = zPosixStdOffset;
				// The sign comes from a leading '-'; then everything before the first digit is
				// dropped and the rest is split on ':' into hours, minutes and seconds. -5:30
				// gives 5, 30 and 0, that is 19800 seconds, negated once for the sign and again
				// for the POSIX direction, ending at +19800.
				int sign = p2qa.StartsWith("-") ? -1 : 1;

				char[] digits = "0123456789".ToCharArray();
				char[] colon = ":".ToCharArray();

				// remove leading sign
				zSpot = p2qa.IndexOfAny(digits);
				p2qa = zSpot >= 0 ? p2qa.Substring(zSpot) : p2qa;

				int hours = 0;
				int[] myParts = new int[3];
				int iParts = 0;

				while (!string.IsNullOrEmpty(p2qa))
				{
					int iNow = 0;
					zSpot = p2qa.IndexOfAny(colon);
					if (zSpot < 0)
					{
						if (!int.TryParse(p2qa, out iNow))
						{
							Dbg.ErrorTrace("posix='{0}' STD='{1}' OFF='{2}; DST='{3}' OFF='{4}'",
							               posix, zPosixStd, zPosixStdOffset, zPosixDst, zPosixDstOffset);

							// A piece that is not a number throws FormatException out of
							// FindByPosix; nothing here catches it.
							throw new FormatException("int.Parse( " + p2qa + " ) failed.");
						}
						p2qa = string.Empty;
					}
					else
					{
						string first = p2qa.Substring(0, zSpot);
						if (!int.TryParse(first, out iNow))
						{
							Dbg.ErrorTrace("posix='{0}' STD='{1}' OFF='{2}; DST='{3}' OFF='{4}'",
							               posix, zPosixStd, zPosixStdOffset, zPosixDst, zPosixDstOffset);

							throw new FormatException("int.Parse( " + first + " ) failed.");
						}
						p2qa = p2qa.Substring(zSpot + 1);
					}
					// myParts holds up to three numbers, and missing ones stay 0, so 5 alone means
					// five hours.
					myParts[iParts++] = iNow;
				}

				hours = myParts[0]*3600 + myParts[1]*60 + myParts[2];
				hours *= sign;

				// backwards because of TType geography issue
				hours = -hours;

				DiagnosticHelper.AlwaysWriteLine("{0}: warning: FindByPosix( {1} ) parsed to offset {2} == {3} seconds",
												 DiagnosticHelper.CurrentLocation,
												 posix, 
												 zPosixStdOffset, hours);

				// Same local-zone preference as in the regular expression path.
				if (TimeZoneInfo.Local.BaseUtcOffset.TotalSeconds == hours)
				{
					DiagnosticHelper.AlwaysWriteLine("{0}: warning: FindByPosix( {1} ) parsed to offset {2}  == {3} seconds; maybe they meant: {4}",
					                                 DiagnosticHelper.CurrentLocation,
					                                 posix,
					                                 zPosixStdOffset, hours, TimeZoneInfo.Local.DisplayName);
					return TimeZoneHelper.FindById(TimeZoneInfo.Local.Id);
				}

                // Without a local match, the guess is made from the offset alone.
                return PosixGuessByOffset(posix, hours);
            }

			/// <summary>
			/// Posixes the guess by offset.
			/// </summary>
			/// <param name="posix">The posix.</param>
			/// <param name="secondsOffset">The offset.</param>
			/// <returns></returns>
            private TimeZoneHelper PosixGuessByOffset(string posix, int secondsOffset)
            {
                // Collects every entry whose base offset equals secondsOffset, parsing each
                // entry's Serialized text to get it. A single match is returned; several resolve
                // to the shortest Id, as in FindByPosix, and are reported to syslog; none gives
                // null.
                List<TimeZoneHelper> meaningfulTimeZones = new List<TimeZoneHelper>();
                foreach (TimeZoneHelper tester in this.TimeZones)
                {
                    if (tester.TimeZoneInfo.BaseUtcOffset.TotalSeconds == secondsOffset)
                    {
                        meaningfulTimeZones.Add(tester);
                    }
                }

                if (1 == meaningfulTimeZones.Count)
                {
                    return meaningfulTimeZones[0];
                }
                else if (1 < meaningfulTimeZones.Count)
                {
                    Dbg.WarningTrace("multiple TimeZoneInfo found for FindByPosix value: {0} with parsed offset {1}", posix, secondsOffset);
					SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Warning, "Ambiguous POSIX offset {0} in TZ: {1}", secondsOffset, posix);

                    string bestId = meaningfulTimeZones[0].Id;
                    int bestX = 0;
                    for (int x = 0; x < meaningfulTimeZones.Count; x++)
                    {
                        Dbg.Trace(Dbg.TraceLevel.always, "  [{0}] = {1}", x, meaningfulTimeZones[x].Id);
                        if (bestId.Length > meaningfulTimeZones[x].Id.Length)
                        {
                            bestId = meaningfulTimeZones[x].Id;
                            bestX = x;
                        }
                    }
                    return meaningfulTimeZones[bestX];
                }

				// No entry has this offset: a warning goes to the trace and to syslog, and
				// FindByPosix returns null to its caller, which then tries its fallback table.
				Dbg.WarningTrace("no TimeZoneInfo found for Posix value: {0}.", posix);
				SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Warning, "Unrecognized POSIX offset {0} in TZ: {1}", secondsOffset, posix);

                return null;
            }

            /// <summary>
            /// search with legacy Melralin M device time zone specification
            /// </summary>
            /// <param name="melralinM"></param>
            /// <returns></returns>
            public TimeZoneHelper FindByMelralinMCode(int melralinM)
            {
                // The byte field is compared with the int, so a negative code or one above 255
                // never matches. Several zones may share an M code, and the shortest Id wins: if
                // 13 is carried by W. Europe, Central Europe, Romance, Central European and W.
                // Central Africa, as in the fallback table, Romance Standard Time is returned.
                DiagnosticHelper.DetailedWriteLine("{0}: debug: FindByMelralinM( {1} )", DiagnosticHelper.CurrentLocation, melralinM);
                List<TimeZoneHelper> meaningfulTimeZones = new List<TimeZoneHelper>();

                foreach (TimeZoneHelper tester in this.TimeZones)
                {
                    if (tester.MelralinM == melralinM)
                    {
                        meaningfulTimeZones.Add(tester);
                    }
                }

                if (0 == meaningfulTimeZones.Count)
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: warning: no TimeZoneInfo found for MelralinM value: {1}.", DiagnosticHelper.CurrentLocation, melralinM);
                    return null;
                }
                else if (1 < meaningfulTimeZones.Count)
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: warning: multiple TimeZoneInfo found for MelralinM value: {1}.", DiagnosticHelper.CurrentLocation, melralinM);

                    string bestId = meaningfulTimeZones[0].Id;
                    int bestX = 0;
                    for (int x = 0; x < meaningfulTimeZones.Count; x++)
                    {
                        DiagnosticHelper.AlwaysWriteLine("  [{0}] = {1}", x, meaningfulTimeZones[x].Id);
                        if (bestId.Length > meaningfulTimeZones[x].Id.Length)
                        {
                            bestId = meaningfulTimeZones[x].Id;
                            bestX = x;
                        }
                    }
                    return meaningfulTimeZones[bestX];
                }

                return meaningfulTimeZones[0];
            }

            /// <summary>
            /// search with legacy Melralin H device time zone specification
            /// </summary>
            /// <param name="melralinH"></param>
            /// <returns></returns>
            public TimeZoneHelper FindByMelralinHCode(int melralinH)
            {
                // Same selection as FindByMelralinMCode. H codes are more distinct, but shared
                // ones still resolve by shortest Id: 16 for Paraguay, Central Brazilian and SA
                // Western gives Paraguay Standard Time if the collection follows the fallback
                // table.
                List<TimeZoneHelper> meaningfulTimeZones = new List<TimeZoneHelper>();

                foreach (TimeZoneHelper tester in this.TimeZones)
                {
                    if (tester.MelralinH == melralinH)
                    {
                        meaningfulTimeZones.Add(tester);
                    }
                }

                if (0 == meaningfulTimeZones.Count)
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: warning: no TimeZoneInfo found for MelralinH value: {1}.", DiagnosticHelper.CurrentLocation, melralinH);
                    return null;
                }
                else if (1 < meaningfulTimeZones.Count)
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: warning: multiple TimeZoneInfo found for MelralinH value: {1}.", DiagnosticHelper.CurrentLocation, melralinH);

                    string bestId = meaningfulTimeZones[0].Id;
                    int bestX = 0;
                    for (int x = 0; x < meaningfulTimeZones.Count; x++)
                    {
                        DiagnosticHelper.AlwaysWriteLine("  [{0}] = {1}", x, meaningfulTimeZones[x].Id);
                        if (bestId.Length > meaningfulTimeZones[x].Id.Length)
                        {
                            bestId = meaningfulTimeZones[x].Id;
                            bestX = x;
                        }
                    }
                    return meaningfulTimeZones[bestX];
                }

                return meaningfulTimeZones[0];
            }
        }

		#endregion
		#endregion

		#region helper classes/methods that support this collection of helper functions and collections

		/// <summary>
		/// internal support for an Arp Table Entry lock.
		/// To be used via a using() { } block instead of calling explicitly.
		/// </summary>
		public class OptionalArpTableLock : IDisposable
		{
			/// <summary>
			/// When we need it, this is the actual lock we apply.
			/// </summary>
			private ArpUtilities.ArpTableLock arpLock;

			/// <summary>
			/// Our target device (may be null)
			/// </summary>
			private Device theTarget;

			/// <summary>
			/// Mostly empty: except when the device is in conflict, link-local, or its IP address is shared.
			/// As a condition, this will place a static ARP entry in the local network for the target.
			/// </summary>
			/// <param name="target"></param>
			public OptionalArpTableLock(Device target)
			{
				// An explicit ARP entry is taken only for devices with a device or WS-Discovery
				// conflict status, an IPv4 link-local address, or an address for which
				// Devices.Instance.IsDeviceInIPConflict returns true. For all other devices the
				// object holds no lock, and disposing it only clears its fields.
				this.theTarget = target;
				this.arpLock = null;
				if ((object)null != theTarget)
				{
					bool explicitARP
						= DeviceStatus.DeviceConflict == theTarget.CurrentStatus ||
						  DeviceStatus.WsDiscoveryConflict == theTarget.CurrentStatus ||
						  theTarget.IsIPv4LinkLocal ||
						  Devices.Instance.IsDeviceInIPConflict(theTarget.IpAddress, theTarget.MacAddress);
					Dbg.DebugTrace("{1} LOCK {0}", this.theTarget, explicitARP ? "ARP" : "not");
					if (explicitARP)
					{
						// A missing MAC is only traced; the lock is still created with it.
						if (string.IsNullOrEmpty(theTarget.MacAddress))
						{
							Dbg.ErrorTrace("unknown MAC: {0}", this.theTarget);
						}
						string targIP = theTarget.IpAddress;
						if (theTarget.IsIPv4LinkLocal)
						{
							targIP = "169.254.0.0";
						}
						// The ARP lock is kept in arpLock until Dispose releases it.
						this.arpLock
							= new ArpUtilities.ArpTableLock(targIP, theTarget.MacAddress, theTarget.SubnetIpAddress, true, false);
						if (theTarget.IsIPv4LinkLocal)
						{
							theTarget.SetupLinkLocal();
						}
					}
				}
			}

			/// <summary>
			/// In case we are garbage collected without having been disposed.
			/// </summary>
			~OptionalArpTableLock()
			{
				// The finalizer passes false, so the ArpTableLock, a managed object that may
				// already have been finalized, is not touched; only the fields are cleared.
				Dispose(false);
			}

			/// <summary>
			/// This allows us to be cleaned up faster than merely a Finalize() method, merely sure to primarily only be used (or Finalized) once.
			/// </summary>
			public void Dispose()
			{
				// Explicit disposal releases the lock and suppresses the finalizer, so the cleanup
				// runs once.
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// If not previously <see cref="IsDisposed"/>, releases the ARP table lock on the target.
			/// </summary>
			/// <param name="safeToDisposeManaged"></param>
			protected void Dispose(bool safeToDisposeManaged)
			{
				// IsDisposed is set before any work, so a second Dispose, or the finalizer after
				// Dispose, returns at once.
				if (IsDisposed)
					return;

				IsDisposed = true;

				Dbg.DebugTrace("{1} LOCK {0}", this.theTarget, (object)this.arpLock == null ? "not" : "ARP");
				if (safeToDisposeManaged)
				{
					// Only explicit disposal releases the ArpTableLock.
					if ((ArpUtilities.ArpTableLock) null != this.arpLock)
					{
						this.arpLock.Dispose();
					}
				}

				//set everything to null
				this.arpLock = null;
				// Clearing theTarget drops the reference to the device on both dispose paths.
				this.theTarget = null;
			}

			/// <summary>
			/// Indicates whether this object has been disposed yet.
			/// </summary>
			public bool IsDisposed { get; private set; }
		}

		#endregion
	}
}
