/*
 * Reads Windows network adapter settings through the WMI Win32_NetworkAdapterConfiguration class
 * and through the NicInfoSummary lists from ArpUtilities, and changes adapter addresses by running
 * netsh. MaskedIPAddress pairs an address with a subnet mask, kept both as a mask address and as a
 * prefix length. The Set, Add and Del methods check their arguments, build one netsh command line
 * and pass it to UseCommand. UseCommand runs commands one at a time under a lock, and these
 * callers treat an empty trimmed reply as success. ConvertToStatic chains UsesDHCP,
 * GetNicAddresses, SetSTATIC and then AddSTATIC to turn DHCP-assigned addresses into persistent
 * static ones.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace TORLEVO.Enterprise
{
	public static class NicManagement
	{
		public enum NetConnectionStatus : int
		{
			OTHER = -1,
			DISCONNECTED = 0,
			CONNECTED = 2,
		};

		public enum ConfigManagerErrorCode : int
		{
			OTHER = -1,
			ENABLED = 0,
			DISABLED = 22,
		};


		/// <summary>
		/// An IPAddress that also carries a subnet mask. _mask and _maskLen are kept in step: each
		/// property setter recomputes the other field. Constructors that take no mask call
		/// SetDefaultSubnetMask, so every constructor leaves _mask set.
		/// </summary>
		public class MaskedIPAddress : IPAddress
		{
			public MaskedIPAddress( byte[] address ) : base( address )
			{
				SetDefaultSubnetMask();
			}
			public MaskedIPAddress( long newAddress ) : base( newAddress )
			{
				SetDefaultSubnetMask();
			}
			public MaskedIPAddress( byte[] address, long scopeid ) : base( address, scopeid )
			{
				SetDefaultSubnetMask();
			}
			public MaskedIPAddress( IPAddress ipAddress, IPAddress mask ) : base( ipAddress.GetAddressBytes() )
			{
				byte[] maskBytes = mask.GetAddressBytes();
				// Is this a subnet prefix length (0.0.0.nn), e.g. 0.0.0.24
				if( maskBytes[0] == 0 && maskBytes[maskBytes.Length-1] != 0 )
				{
					// Then convert to mask, e.g. 255.255.255.0
					MaskLength = maskBytes[maskBytes.Length-1];
				}
				else
				{
					// Goes through the SubnetMask setter, which also derives _maskLen.
					SubnetMask = new IPAddress( maskBytes );
				}
			}
			public MaskedIPAddress( IPAddress ipAddress, int lenMask ) : base( ipAddress.GetAddressBytes() )
			{
				MaskLength = lenMask;
			}
			public MaskedIPAddress( IPAddress ipAddress ) : base( ipAddress.GetAddressBytes() )
			{
				SetDefaultSubnetMask();
			}

			/// <summary>
			/// Returns a plain IPAddress without the mask, so comparisons and text output do not
			/// carry the "/len" suffix.
			/// </summary>
			public IPAddress IPAddress
			{
				get { return new IPAddress( GetAddressBytes() ); }
			}
			private IPAddress _mask;
			public IPAddress SubnetMask
			{
				get { return _mask; }
				set
				{
					_mask = value;
					_maskLen = 0;
					if( _mask != null )
					{
						byte[] ba = _mask.GetAddressBytes();
						for( int b = 0 ; b < ba.Length ; b++ )
						{
							if( ba[b] == 255 )
							{
								_maskLen += 8;
							}
							else
							{
								for( int bit = 0 ; bit < 8 ; bit++ )
								{
									if( ( ba[b] & (1<<( 7 - bit )) ) == 0 )
									{
										break;
									}
									_maskLen++;
								}
								// Bytes after the boundary byte are not examined, so bits set past
								// the first zero bit are not counted.
								break;
							}
						}
					}
				}
			}
			private int _maskLen;
			public int MaskLength
			{
				get { return _maskLen; }
				// Rebuilds _mask from the length, using the address's own byte count: 4 for IPv4,
				// 16 for IPv6. For example, 20 on IPv4 sets bytes 0 and 1 to 255, then for byte 2
				// sets bits i where 16+i < 20 (i = 0..3), giving 255.255.240.0. A length of 0 or
				// less gives all zeros, and one past the address width gives all 255s.
				set
				{
					_maskLen = value;
					// Only the byte count of the address matters here; every byte is overwritten
					// below.
					byte[] ipBytes = base.GetAddressBytes();

					for( int b = 0 ; b < ipBytes.Length ; b++ )
					{
						if( b < ( _maskLen / 8 ) )
						{
							ipBytes[b] = 255;
							continue;
						}

						// lenMask starts after this byte, so zero it and all that follow
						for( int c = b ; c < ipBytes.Length ; c++ )
						{
							ipBytes[c] = 0;
						}

						// For the "boundary" byte, set relevant bits
						for( int i = 0 ; i < 8 ; i++ )
						{
							// Stops at the first bit position at or beyond the prefix, so the
							// boundary byte gets its top (_maskLen mod 8) bits.
							if( (( b * 8 ) + i) >= _maskLen )
							{
								break;
							}
							ipBytes[b] |= (byte) ( 1<<(7-i) );
						}

						// Done
						break;
					}

					_mask = new IPAddress( ipBytes );
				}
			}

			public void SetDefaultSubnetMask()
			{
				if( AddressFamily.InterNetworkV6 == AddressFamily )
				{
					MaskLength = 64;
					return;
				}

				byte[] bytes = GetAddressBytes();
				if( bytes[0] < 128 )
				{
					MaskLength = 8;
				}
				else if( bytes[0] < 192 )
				{
					MaskLength = 16;
				}
				else if( bytes[0] < 224 )
				{
					MaskLength = 24;
				}
				else
				{
					MaskLength = 0;
				}
			}

			public override string ToString()
			{
				return string.Format( "{0}/{1}", base.ToString(), MaskLength );
			}

			public override int GetHashCode()
			{
				// _mask is non-null after any constructor, but it becomes null if SubnetMask is
				// later set to null.
				return base.GetHashCode() ^ _mask.GetHashCode();
			}

			/// <summary>
			/// The text after the first '/' is tried as an address first (a dotted mask, or
			/// 0.0.0.nn as handled by the constructor). Otherwise it is read as an integer length,
			/// and int.Parse throws on non-numeric text. With no '/', the classful default applies.
			/// Parts after a second '/' are ignored. The result is always a MaskedIPAddress, which
			/// callers cast to reach the mask.
			/// </summary>
			static public IPAddress Parse( string ipString )
			{
				string[] split = ipString.Split( new char[]{ '/' } );
				IPAddress ip = IPAddress.Parse( split[0] );
				if( split.Length >= 2 )
				{
					IPAddress mask = NetUtilities.ParseIPAddress( split[ 1 ] );
					if( mask != null )
					{
						return new MaskedIPAddress( ip, mask );
					}

					int lenMask = int.Parse( split[ 1 ] );
					return new MaskedIPAddress( ip, lenMask );
				}

				return new MaskedIPAddress( ip );
			}
			static public bool TryParse( string ipString, out MaskedIPAddress address )
			{
				address = null;
				if( !string.IsNullOrEmpty( ipString ) )
				{
					string[] split = ipString.Split( new char[]{ '/' } );
					IPAddress ip;
					if( IPAddress.TryParse( split[0], out ip ) )
					{
						if( split.Length >= 2 )
						{
							IPAddress mask = NetUtilities.ParseIPAddress( split[ 1 ] );
							if( mask != null )
							{
								address = new MaskedIPAddress( ip, mask );
							}
							else
							{
								int lenMask;
								if( !int.TryParse( split[1], out lenMask ) )
								{
									lenMask = 24;
								}
								address = new MaskedIPAddress( ip, lenMask );
							}
						}
						else
						{
							address = new MaskedIPAddress( ip );
						}
						return true;
					}
				}
				return false;
			}
		}


		/// <summary>
		/// Builds one text block listing each IP-enabled WMI adapter (by Description) with its
		/// addresses and interface indexes, then checks every pair of adapters for shared subnets.
		/// The block is written with a single trace at the end.
		/// </summary>
		public static void dump_NIC_AddressConflictInfo()
		{
			string tmp = string.Empty;

			System.Collections.ArrayList NICNames = GetNICNames();
			tmp += string.Format( "This machine has {0} NIC{1}{3}{2}: debug: [{4}] {5}: This machine has {0} NIC{1}{3}",
				NICNames.Count, 1 == NICNames.Count ? "" : "s", Dbg.CallersLocation, Environment.NewLine,
				System.Threading.Thread.CurrentThread.ManagedThreadId, Dbg.CallersMethod );

			// NIC name vs. masked ip addresses
			Dictionary<string,List<MaskedIPAddress>> nicAddressTable = new Dictionary<string,List<MaskedIPAddress>>();

			for( int n = 0 ; n < NICNames.Count ; n++ )
			{
				string nicName = NICNames[n].ToString();
				// Skipped names get no entry in nicAddressTable. Adapters with equal descriptions
				// share one entry, and the later one replaces it.
				if( string.IsNullOrEmpty( nicName ) )
				{
					continue;
				}

				tmp += string.Format( "[{0}].Name: {1}", n, nicName );
				tmp += Environment.NewLine;

				ReadOnlyCollection<MaskedIPAddress> masked = GetNicAddresses( nicName );
				nicAddressTable[nicName] = new List<MaskedIPAddress>( masked );		// for conflict comparisons

				tmp += string.Format( "[{0}] has {1} IPAddress{2}", n, masked.Count, 1 == masked.Count ? "" : "es" );
				tmp += Environment.NewLine;

				for( int a = 0 ; a < masked.Count ; a++ )
				{
					// GetNicInterfaceIndex returns null when no summary has this address, which
					// formats as empty text.
					string iface = GetNicInterfaceIndex( masked[a].IPAddress );	// "#[nic.if]" e.g. 7.19
					tmp += string.Format( "[{0}][{1}] = \"#[{2}.{1}]\" = {3}", n, a, iface, masked[a] );
					tmp += Environment.NewLine;
				}
			}

			//
			// Verify that no NIC IP addresses use the same subnet
			//
			int conflictCount = 0;
			for( int na = 0 ; na < NICNames.Count - 1 ; na++ )
			{
				string nicName_A = NICNames[na].ToString();
				List<MaskedIPAddress> masked_A = nicAddressTable[nicName_A];
				for( int a = 0 ; a < masked_A.Count ; a++ )
				{
					MaskedIPAddress address_A = masked_A[a];

					for( int nb = na + 1 ; nb < NICNames.Count ; nb++ )
					{
						string nicName_B = NICNames[nb].ToString();
						List<MaskedIPAddress> masked_B = nicAddressTable[nicName_B];
						for( int b = 0 ; b < masked_B.Count ; b++ )
						{
							MaskedIPAddress address_B = masked_B[b];
							if( 0 == NetUtilities.CompareIPAddress( address_A.IPAddress, address_B.IPAddress, address_B.SubnetMask ) )
							{
								if( NetUtilities.IsIPv4( address_A.IPAddress ) )
								{
									tmp += string.Format( "error: NIC[{0}].IP={1} and NIC[{2}].IP={3} share a subnet!", na, address_A.IPAddress, nb, address_B.IPAddress );
								}
								else
								{
									tmp += string.Format( "warning: NIC[{0}].IP={1} and NIC[{2}].IP={3} share a subnet!", na, address_A.IPAddress, nb, address_B.IPAddress );
								}
								tmp += Environment.NewLine;
								conflictCount++;
							}
						}
					}
				}
			}

			tmp += string.Format( "Found {0} NIC.subnet conflict{1}.", conflictCount, 1 == conflictCount ? "" : "s" );
			tmp += Environment.NewLine;

			Dbg.DebugTrace( "{0}", tmp );
		}

		/// <summary>
		/// Prints the class path, then each property and each system property. Names are
		/// right-padded with spaces to longestName so the values line up, and longestName 0 means
		/// no padding. string[] values are joined with ", ", UInt16[] values are joined by hand,
		/// and other values are formatted as they are.
		/// </summary>
		internal static void dump_ManagementBaseObject( System.Management.ManagementBaseObject baseObject, int longestName = 0 )
		{
			Dbg.DebugTrace( "ManagementObject.ClassPath  = {0}", baseObject.ClassPath );
			foreach( System.Management.PropertyData p in baseObject.Properties )
			{
				string name = p.Name;
				while( name.Length < longestName )
				{
					name += " ";
				}

				if( p.Value is string[] )
				{
					Dbg.DebugTrace( "ManagementObject.Property[{0}] = {1}", name, string.Join( ", ", p.Value as string[] ) );
				}
				else if( p.Value is UInt16[] )
				{
					string value = string.Empty;
					foreach( UInt16 ui in p.Value as UInt16[] )
					{
						if( !string.IsNullOrEmpty( value ) ) { value += ", "; }
						value += ui;
					}
					Dbg.DebugTrace( "ManagementObject.Property[{0}] = {1}", name, value );
				}
				else
				{
					Dbg.DebugTrace( "ManagementObject.Property[{0}] = {1}", name, p.Value );
				}
			}
			foreach( System.Management.PropertyData sp in baseObject.SystemProperties )
			{
				string name = sp.Name;
				while( name.Length < longestName )
				{
					name += " ";
				}

				if( sp.Value is string[] )
				{
					Dbg.DebugTrace( "ManagementObject.SystemProperties[{0}] = {1}", name, string.Join( ", ", sp.Value as string[] ) );
				}
				else if( sp.Value is UInt16[] )
				{
					string value = string.Empty;
					foreach( UInt16 ui in sp.Value as UInt16[] )
					{
						if( !string.IsNullOrEmpty( value ) ) { value += ", "; }
						value += ui;
					}
					Dbg.DebugTrace( "ManagementObject.SystemProperties[{0}] = {1}", name, value );
				}
				else
				{
					Dbg.DebugTrace( "ManagementObject.SystemProperties[{0}] = {1}", name, sp.Value );
				}
			}
		}
		/// <summary>
		/// Adds the object path, the scope path and each named context option, padded like the
		/// properties.
		/// </summary>
		internal static void dump_ManagementObject( System.Management.ManagementObject adapterObject, int longestName = 0 )
		{
			dump_ManagementBaseObject( adapterObject, longestName );
			Dbg.DebugTrace( "ManagementObject.Path       = {0}", adapterObject.Path );
			Dbg.DebugTrace( "ManagementObject.Scope.Path = {0}", adapterObject.Scope.Path );
			foreach( string o in adapterObject.Options.Context )
			{
				string name = o;
				while( name.Length < longestName )
				{
					name += " ";
				}
				Dbg.DebugTrace( "ManagementObject.Option[{0}] = {1}", name, adapterObject.Options.Context[o] );
			}
		}
		/// <summary>
		/// The padding width is computed per object from its longest property or system-property
		/// name. With names of 9 and 16 characters, every name in that object is padded to 16.
		/// </summary>
		internal static void dump_ManagementObjects( ReadOnlyCollection<System.Management.ManagementObject> moList )
		{
			for( int o = 0 ; o < moList.Count ; o++ )
			{
				System.Management.ManagementObject mo = moList[o];

				// How wide should our "Property, SystemProperty, and Option" columns be?
				int longestName = 0;
				foreach( System.Management.PropertyData p in mo.Properties )
				{
					if( p.Name.Length > longestName )
						longestName = p.Name.Length;
				}
				foreach( System.Management.PropertyData sp in mo.SystemProperties )
				{
					if( sp.Name.Length > longestName )
						longestName = sp.Name.Length;
				}


				Dbg.DebugTrace( "NIC Managment Object [{0}]", o );
				dump_ManagementObject( mo, longestName );
			}
		}

		internal static void dump_AllManagementObjects()
		{
			Dbg.DebugTrace( "All NIC Managment Objects" );
			// Covers only configurations with ipEnabled true, as filtered by GetNICInfo.
			dump_ManagementObjects( GetNICInfo() );
		}



		/*******
		 *
		 * Accessing a System.Management class from a static initializer can error with:
		 * System.NullReferenceException: Object reference not set to an instance of an object.
		 *
		 * Therefore, smoothe things out with lazy initialization:
		 *
		 *******/
		private static System.Management.ManagementClass _mc;
		/// <summary>
		/// The ManagementClass is created on first use and the same instance is reused for every
		/// later query.
		/// </summary>
		private static System.Management.ManagementClass NicConfigs
		{
			get
			{
				if( _mc == null )
				{
					_mc = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration");
				}
				return _mc;
			}
		}
		/// <summary>
		/// Collects the Description of each configuration whose ipEnabled is true, in the order
		/// GetInstances yields them. The items are objects, so callers call ToString on them.
		/// </summary>
		public static ArrayList GetNICNames()
		{
			ArrayList names = new ArrayList();

			foreach( System.Management.ManagementObject manItem in NicConfigs.GetInstances() )
			{
				if( (bool)manItem["ipEnabled"] )
				{
					names.Add( manItem["Description"] );
				}
			}

			return names;
		}

		/// <summary>
		/// A null argument fails the type test and returns null. Otherwise it returns the Index of
		/// the first AllNicInfo summary whose address compares equal, as text, or null when none
		/// matches.
		/// </summary>
		public static string GetNicInterfaceIndex( IPAddress nicIP )
		{
			if( nicIP is IPAddress )
			{
				foreach( NicInfoSummary ni in ArpUtilities.AllNicInfo )
				{
					if( 0 == NetUtilities.CompareIPAddress( ni.IPAddress, nicIP ) )
					{
						return ni.Index.ToString();
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Applies the same ipEnabled filter as GetNICNames but returns the WMI objects themselves,
		/// wrapped read-only.
		/// </summary>
		public static ReadOnlyCollection<System.Management.ManagementObject> GetNICInfo()
		{
			List<System.Management.ManagementObject> manItemList = new List<System.Management.ManagementObject>();
			foreach( System.Management.ManagementObject manItem in NicConfigs.GetInstances() )
			{
				if( (bool)manItem["ipEnabled"] )
				{
					manItemList.Add( manItem );
				}
			}

			return manItemList.AsReadOnly();
		}

		/// <summary>
		/// A summary matches when the argument equals its name, description, ID or address text
		/// (ignoring case) or its index number as text. Each matching summary adds one address, so
		/// passing an address text returns only entries with that address. A missing mask falls
		/// back to DefaultSubnetMask. The list is sorted with CompareIPAddress, so index 0 is the
		/// lowest address, and it is empty when nothing matches.
		/// </summary>
		public static ReadOnlyCollection<MaskedIPAddress> GetNicAddresses( string nicNameOrIndex )
		{
			List<MaskedIPAddress> addresses = new List<MaskedIPAddress>();
			IPAddress subnetMask;
			foreach( NicInfoSummary ni in ArpUtilities.AllUsefulNicInfo )
			{
				if( 0 == string.Compare( nicNameOrIndex, ni.Name, StringComparison.OrdinalIgnoreCase ) ||
					0 == string.Compare( nicNameOrIndex, ni.Description, StringComparison.OrdinalIgnoreCase ) ||
					0 == string.Compare( nicNameOrIndex, ni.ID, StringComparison.OrdinalIgnoreCase ) ||
					0 == string.Compare( nicNameOrIndex, ni.IPAddress.ToString(), StringComparison.OrdinalIgnoreCase ) ||
					0 == string.Compare( nicNameOrIndex, ni.Index.ToString() ) )
				{
					subnetMask = ni.SubnetMask;
					if( null == subnetMask )
					{
						subnetMask = ni.DefaultSubnetMask;
					}
					addresses.Add( new MaskedIPAddress( ni.IPAddress, subnetMask ) );
				}
			}
			addresses.Sort( NetUtilities.CompareIPAddress );
			return addresses.AsReadOnly();
		}


		/// <summary>
		/// Parses the text, delegates to the IPAddress overload, and returns the mask as text or
		/// null.
		/// </summary>
		public static string GetNicMask( string ipAddress )
		{
			IPAddress mask = GetNicMask( NetUtilities.ParseIPAddress( ipAddress ) );
			return mask == null ? null : mask.ToString();
		}
		// WMI, as wrapped by System.Management, provides the mask(s), but only for IP addresses enabled for IP
		public static IPAddress GetNicMask( IPAddress ipAddress )
		{
			string[] mc_IPAddress = null;
			string[] mc_IPSubnet = null;
			ReadOnlyCollection<System.Management.ManagementObject> mo_list = GetNICInfo();
			for( int o = 0 ; o < mo_list.Count ; o++ )
			{
				System.Management.ManagementObject mo = mo_list[o];
				try
				{
					mc_IPAddress = mo["IPAddress"] as string[];
				}
				catch( System.Management.ManagementException ex )
				{
					Dbg.ReportException( ex, "GetNicMask( {0} ) fetch mo.[IPAddress]", ipAddress );
					continue;
				}
				try
				{
					mc_IPSubnet = mo["IPSubnet"] as string[];
				}
				catch( System.Management.ManagementException ex )
				{
					Dbg.ReportException( ex, "GetNicMask( {0} ) fetch mo.[IPSubnet]", ipAddress );
					continue;
				}

				for( int a = 0 ; a < mc_IPAddress.Length ; a++ )
				{
					if( 0 == NetUtilities.CompareIPAddress( mc_IPAddress[a], ipAddress ) )
					{
						return ( MaskedIPAddress.Parse( mc_IPAddress[a] + "/" + mc_IPSubnet[a] ) as MaskedIPAddress ).SubnetMask;
					}
				}
			}

			return null;
		}


		/// <summary>
		/// Throws on null or empty input. An adapter matches by name (ignoring case) or by index as
		/// text. The result is true when any matching summary uses DHCP. When the matches are
		/// mixed, all of them are marked as using DHCP on the summary objects returned by
		/// AllNicInfo. With no match the result is false.
		/// </summary>
		public static bool UsesDHCP( string nicName )
		{
			if( string.IsNullOrEmpty( nicName ) )
			{
				throw new ArgumentNullException( "nicName" );
			}

			List<NicInfoSummary> matches = new List<NicInfoSummary>();
			bool is_DHCP = false;
			bool is_ALL_DHCP = true;

			foreach( NicInfoSummary ni in ArpUtilities.AllNicInfo )
			{
				if( 0 != string.Compare( ni.Name, nicName, StringComparison.OrdinalIgnoreCase ) &&
					0 != string.Compare( ni.Index.ToString(), nicName ) )
				{
					continue;
				}

				if( ni.UsesDHCP )
				{
					is_DHCP = true;
				}
				else
				{
					is_ALL_DHCP = false;
				}

				matches.Add( ni );
			}

			if( is_DHCP )
			{
				if( !is_ALL_DHCP )
				{
					foreach( NicInfoSummary nim in matches )
					{
						nim.UsesDHCP = true;
					}
				}
				return true;
			}

			return false;
		}


		/// <summary>
		/// Works only on adapters that use DHCP. The lowest address replaces the adapter's
		/// configuration through SetSTATIC with its prefix length, and each further address is then
		/// added with AddSTATIC. The return value reflects only the SetSTATIC call; AddSTATIC
		/// results are not checked.
		/// </summary>
		public static bool ConvertToStatic( string nicName )
		{
			Dbg.DebugTrace( "( {0} )", nicName );

			if( !UsesDHCP( nicName ) )
			{
				Dbg.WarningTrace( "Not using DHCP for: {0}", nicName );
				return false;
			}

			ReadOnlyCollection<MaskedIPAddress> addresses = GetNicAddresses( nicName );
			if( addresses.Count == 0 )
			{
				Dbg.WarningTrace( "No addresses found for: {0}", nicName );
				return false;
			}
			bool rc = SetSTATIC( nicName, addresses[0].IPAddress.ToString(), addresses[0].MaskLength );
			if( rc )
			{
				for( int a = 1 ; a < addresses.Count ; a++ )
				{
					AddSTATIC( nicName, addresses[a].IPAddress.ToString(), addresses[a].MaskLength );
				}
			}

			return rc;
		}


		// The NIC name is quoted and the other values are unquoted netsh arguments, so they must not break out of them
		private static bool IsSafeNetshArgs( string nicName, params string[] values )
		{
			if( nicName != null && nicName.IndexOf( '"' ) >= 0 )
			{
				return false;
			}
			foreach( string v in values )
			{
				if( v != null && ( v.IndexOf( '"' ) >= 0 || v.Any( char.IsWhiteSpace ) ) )
				{
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// Switches only IPv4 to DHCP. Success means netsh gave an empty trimmed reply; a null from
		/// UseCommand or any output text counts as failure.
		/// </summary>
		public static bool SetDHCP( string nicName )
		{
			if( !IsSafeNetshArgs( nicName ) )
			{
				Dbg.WarningTrace( "Rejected netsh arguments for: {0}", nicName );
				return false;
			}
			string cmd = string.Format( "interface ipv4 set address name=\"{0}\" source=dhcp store=persistent", nicName );
			Dbg.DebugTrace( "netsh: {0}", cmd );
			string ret = UseCommand( CommandType.NETSH, cmd );
			Dbg.DebugTrace( "netsh= {0}", ret );
			return ret != null && ret.Length == 0;
		}

		/// <summary>
		/// Text containing a colon is treated as IPv6, and that command does not use the mask. IPv4
		/// gets the dotted mask and source=static, which replaces the existing settings.
		/// </summary>
		public static bool SetSTATIC( string nicName, string ip, string mask )
		{
			if( !IsSafeNetshArgs( nicName, ip, mask ) )
			{
				Dbg.WarningTrace( "Rejected netsh arguments for: {0}", nicName );
				return false;
			}
			String cmd;
			if( ip.Contains( ':' ) )
			{
				cmd = string.Format( "interface ipv6 set address interface=\"{0}\" address={1} store=persistent", nicName, ip );
			}
			else
			{
				cmd = string.Format( "interface ipv4 set address name=\"{0}\" source=static address={1} mask={2} store=persistent", nicName, ip, mask );
			}
			Dbg.DebugTrace( "netsh: {0}", cmd );
			string ret = UseCommand( CommandType.NETSH, cmd );
			Dbg.DebugTrace( "netsh= {0}", ret );
			return ret != null && ret.Length == 0;
		}
		/// <summary>
		/// Like the string-mask overload, except that IPv4 passes the prefix as an address/length
		/// suffix; the IPv6 command omits lenMask.
		/// </summary>
		public static bool SetSTATIC( string nicName, string ip, int lenMask )
		{
			if( !IsSafeNetshArgs( nicName, ip ) )
			{
				Dbg.WarningTrace( "Rejected netsh arguments for: {0}", nicName );
				return false;
			}
			String cmd;
			if( ip.Contains( ':' ) )
			{
				cmd = string.Format( "interface ipv6 set address interface=\"{0}\" address={1} store=persistent", nicName, ip );
			}
			else
			{
				cmd = string.Format( "interface ipv4 set address name=\"{0}\" source=static address={1}/{2} store=persistent", nicName, ip, lenMask );
			}
			Dbg.DebugTrace( "netsh: {0}", cmd );
			string ret = UseCommand( CommandType.NETSH, cmd );
			Dbg.DebugTrace( "netsh= {0}", ret );
			return ret != null && ret.Length == 0;
		}


		/// <summary>
		/// Returns false without running netsh when the adapter already has this address. If
		/// ParseIPAddress yields null, NicServesIp throws ArgumentNullException before any argument
		/// check.
		/// </summary>
		public static bool AddSTATIC( string nicName, string ip, string mask )
		{
			if( NicServesIp( nicName, NetUtilities.ParseIPAddress( ip ) ) )
			{
				Dbg.DebugTrace( "NIC \"{0}\" already has IP {1}", nicName, ip );
				return false;
			}
			if( !IsSafeNetshArgs( nicName, ip, mask ) )
			{
				Dbg.WarningTrace( "Rejected netsh arguments for: {0}", nicName );
				return false;
			}
			String cmd;
			if( ip.Contains( ':' ) )
			{
				cmd = string.Format( "interface ipv6 add address interface=\"{0}\" address={1} store=persistent", nicName, ip );
			}
			else
			{
				cmd = string.Format( "interface ipv4 add address name=\"{0}\" address={1} mask={2} store=persistent", nicName, ip, mask );
			}
			Dbg.DebugTrace( "netsh: {0}", cmd );
			string ret = UseCommand( CommandType.NETSH, cmd );
			Dbg.DebugTrace( "netsh= {0}", ret );
			return ret != null && ret.Length == 0;
		}
		/// <summary>
		/// Unlike the string-mask overload, both the IPv4 and IPv6 commands here carry the prefix
		/// as an address/length suffix.
		/// </summary>
		public static bool AddSTATIC( string nicName, string ip, int lenMask )
		{
			if( NicServesIp( nicName, NetUtilities.ParseIPAddress( ip ) ) )
			{
				Dbg.DebugTrace( "NIC \"{0}\" already has IP {1}", nicName, ip );
				return false;
			}
			if( !IsSafeNetshArgs( nicName, ip ) )
			{
				Dbg.WarningTrace( "Rejected netsh arguments for: {0}", nicName );
				return false;
			}
			String cmd;
			if( ip.Contains( ':' ) )
			{
				cmd = string.Format( "interface ipv6 add address interface=\"{0}\" address={1}/{2} store=persistent", nicName, ip, lenMask );
			}
			else
			{
				cmd = string.Format( "interface ipv4 add address name=\"{0}\" address={1}/{2} store=persistent", nicName, ip, lenMask );
			}
			Dbg.DebugTrace( "netsh: {0}", cmd );
			string ret = UseCommand( CommandType.NETSH, cmd );
			Dbg.DebugTrace( "netsh= {0}", ret );
			return ret != null && ret.Length == 0;
		}


		/// <summary>
		/// Runs only when the adapter currently has the address. The IPv4 delete also passes
		/// gateway=0.0.0.0.
		/// </summary>
		public static bool DelSTATIC( string nicName, string ip )
		{
			if( !NicServesIp( nicName, NetUtilities.ParseIPAddress( ip ) ) )
			{
				Dbg.DebugTrace( "NIC \"{0}\" doesn't have IP {1}", nicName, ip );
				return false;
			}
			if( !IsSafeNetshArgs( nicName, ip ) )
			{
				Dbg.WarningTrace( "Rejected netsh arguments for: {0}", nicName );
				return false;
			}
			String cmd;
			if( ip.Contains( ':' ) )
			{
				cmd = string.Format( "interface ipv6 delete address interface=\"{0}\" address={1}", nicName, ip );
			}
			else
			{
				cmd = string.Format( "interface ipv4 delete address name=\"{0}\" address={1} gateway=0.0.0.0", nicName, ip );
			}
			Dbg.DebugTrace( "netsh: {0}", cmd );
			string ret = UseCommand( CommandType.NETSH, cmd );
			Dbg.DebugTrace( "netsh= {0}", ret );
			return ret != null && ret.Length == 0;
		}


		/// <summary>
		/// Throws on an empty name or a null address. An adapter matches by name, description or ID
		/// (ignoring case) or by index as text, but not by address text as GetNicAddresses allows.
		/// Returns true at the first matching summary whose address compares equal.
		/// </summary>
		public static bool NicServesIp( string nicName, IPAddress ip )
		{
			if( string.IsNullOrEmpty( nicName ) )
			{
				throw new ArgumentNullException( "nicName" );
			}
			if( null == ip )
			{
				throw new ArgumentNullException( "ip" );
			}

			foreach( NicInfoSummary ni in ArpUtilities.AllNicInfo )
			{
				if( 0 != string.Compare( nicName, ni.Name, StringComparison.OrdinalIgnoreCase ) &&
					0 != string.Compare( nicName, ni.Description, StringComparison.OrdinalIgnoreCase ) &&
					0 != string.Compare( nicName, ni.ID, StringComparison.OrdinalIgnoreCase ) &&
					0 != string.Compare( nicName, ni.Index.ToString() ) )
				{
					continue;
				}
				if( 0 == NetUtilities.CompareIPAddress( ni.IPAddress, ip ) )
				{
					return true;
				}
			}
			return false;
		}


		public enum CommandType : int
		{
			DEVCON,
			NETSH,
		};
		/// <summary>
		/// Passed to RunCommand as its timeout and read again on every call, so a change applies to
		/// later commands.
		/// </summary>
		public static int COMMAND_REPLY_TIMEOUT = 10000;
		public static readonly int OSTYPE = IntPtr.Size * 8; // A process' architecture (32 or 64 bits) will not change while it is running

		/// <summary>
		/// Relative paths. DEVCON uses the i386 build when OSTYPE is 32 and the amd64 build
		/// otherwise.
		/// </summary>
		public static string DEVCON32PATH = "devcon\\i386\\devcon.exe";
		public static string DEVCON64PATH = "devcon\\amd64\\devcon.exe";
		public static string NETSH_PATH = "netsh";

		/// <summary>
		/// Shared by all UseCommand calls, so at most one external command runs at a time.
		/// </summary>
		private static object thisLock = new object();
		/// <summary>
		/// The lock makes calls run one at a time. Returns trimmed stdout; stderr is read but
		/// dropped. Returns null for an unknown type, when running the command throws, or when it
		/// failed without output (for example, it could not be started). A thread
		/// abort is rethrown.
		/// </summary>
		public static string UseCommand( CommandType commandType, string command )
		{
			string execPath_relative = "";
			switch( commandType )
			{
			case CommandType.DEVCON:
				execPath_relative = ( OSTYPE == 32 ) ? DEVCON32PATH : DEVCON64PATH; break;
			case CommandType.NETSH:
				execPath_relative = NETSH_PATH; break;
			default:
				// Reached only for values outside the two defined CommandType members, for example
				// a cast integer.
				Console.WriteLine( "error: unknown CommandType = " + (int) commandType );
				return null;
			}

			string stdout = string.Empty;
			string stderr = string.Empty;
			lock( thisLock )
			{
				try
				{
					NetUtilities.RunCommandResult result = NetUtilities.RunCommand( execPath_relative, command, COMMAND_REPLY_TIMEOUT, out stdout, out stderr );
					// After trimming, a reply of only whitespace becomes empty, which is what the
					// netsh callers test as success.
					stdout = stdout.Trim();
					stderr = stderr.Trim();
					// A run that failed without output (not started, killed on timeout) is a failure too.
					return ( NetUtilities.RunCommandResult.Failure == result && 0 == stdout.Length ) ? null : stdout;
				} catch( Exception ex ) {
					Console.WriteLine( string.Format( "{0}: {1}", ex.GetType().Name, ex.Message ) );
					// Any other exception is written to the console and turned into null.
					if( Dbg.ContainsThreadAbortException( ex ) ) { throw; }
					return null;
				}
			}
		}
	}


	/*
	* NicInfoSummary: a summary of relevant networking properties
	*/
	public class NicInfoSummary
	{
		public int Index{ get; set; }
		public string Name{ get; set; }
		public string ID{ get; set; }
		public string Description{ get; set; }

		/// <summary>
		/// Set only through the IPAddress property, so the mask fields are reset with it.
		/// </summary>
		private IPAddress _ipAddress;
		public IPAddress IPAddress
		{
			get { return _ipAddress; }
			set
			{
				// Set IPAddress before SubnetMask, because setting it afterwards erases any mask
				// already assigned.
				_ipAddress = value;
				// A new IP address invalidates the subnet mask, so require it to be explicitly set...
				SubnetMask = null;
				_defaultMask = null;
			}
		}

		public IPAddress SubnetMask{ get; set; }

		public bool UsesDHCP{ get; set; }
		public bool UsesAPIPA{ get; set; }

		private IPAddress _defaultMask;
		/// <summary>
		/// Derived lazily from the address text through NetUtilities.SubnetMaskFromIPAddress and
		/// cached until IPAddress changes.
		/// </summary>
		public IPAddress DefaultSubnetMask
		{
			get
			{
				if( null == _defaultMask )
				{
					_defaultMask = NetUtilities.ParseIPAddress( NetUtilities.SubnetMaskFromIPAddress( _ipAddress ) );
				}
				return _defaultMask;
			}
		}


		// Helpers
		public bool IsIPv4
		{
			// Both family checks return false when no address is set.
			get { return null != IPAddress && AddressFamily.InterNetwork == IPAddress.AddressFamily; }
		}
		public bool IsIPv6
		{
			get { return null != IPAddress && AddressFamily.InterNetworkV6 == IPAddress.AddressFamily; }
		}
		public PhysicalAddress PhysicalAddress{ get; set; }
		/// <summary>
		/// Formats the hardware address as colon-separated uppercase hex pairs; bytes 00 1A 2B give
		/// "00:1A:2B". It is null without a PhysicalAddress and empty for a zero-length address.
		/// </summary>
		public string MACAddress
		{
			get
			{
				if( PhysicalAddress == null ) { return null; }
				string returnValue = string.Empty;
				foreach( byte b in PhysicalAddress.GetAddressBytes() )
				{
					if( !string.IsNullOrEmpty( returnValue ) ) { returnValue += ":"; }
					returnValue += b.ToString( "X2" );
				}
				return returnValue;
			}
		}
		public OperationalStatus OperationalStatus{ get; set; }
		public NetworkInterfaceType NetworkInterfaceType{ get; set; }
		public bool IsReceiveOnly{ get; set; }

		public override string ToString()
		{
			// Produces the address, name and ID, with a tab before the "==".
			return string.Format( "{0} + {1}\t== {2}", IPAddress, Name, ID );
		}

		public bool CanSee( IPAddress ip )
		{
			bool see = false;
			if( null != ip )
			{
				// Don't try to compare different IP address families
				if( IsIPv6 != NetUtilities.IsIPv6( ip ) )
				{
					see = false;
				}
				// IPv6 link-local:
				// "A link-local address is one whose prefix is fe80::/10. It can only communicate with other devices in the same subnet"
				else if( IsIPv6 && 0 != IPAddress.ScopeId && 0 != ip.ScopeId && IPAddress.ScopeId == ip.ScopeId )
				{
					see = true;
				}
				else
				{
					// Falls back to the classful default when no explicit mask has been set since
					// the address was assigned.
					IPAddress subnetMask = ( SubnetMask != null ) ? SubnetMask : DefaultSubnetMask;
					see = 0 == NetUtilities.CompareIPAddress( IPAddress, ip, subnetMask );
				}
			}
			return see;
		}

	}
}
