/*
 * Models one ONVIF device found by WS-Discovery. It turns the discovery metadata of an
 * announcement or reply into the address, MAC, name, scope and service-address properties that the
 * rest of the tool reads. Assigning MetaData drives most of the work: it orders the listen URIs by
 * closeness to the receiving NIC, picks one URI to supply the IP and device-management address,
 * then resolves the MAC and conflict status. The IpAddress setter feeds back into this by
 * re-sorting listen URIs and rewriting stored service addresses when the address changes. The
 * service-address getters prefer the entry whose host equals the current IpAddress.
 * SubnetIpAddress must be set before MetaData, because neighbor lookup, IPv6 scoping and sorting
 * only run when it is known.
 */
namespace DiscoveryTool
{
	using TORLEVO.Enterprise;
	using TORLEVO.Enterprise.OnvifClient;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.ServiceModel.Discovery;

	/// <summary>
	/// OnvifDevice object contains all the special variables/properties that Onvif devices discovery set and use
	/// </summary>
	internal class OnvifDevice : Device
	{
		#region public property MetaData
		/// <summary>
		/// Private field MetaData
		/// </summary>
		private EndpointDiscoveryMetadata _metadata;

		/// <summary>
		/// public property MetaData
		/// </summary>
		public System.ServiceModel.Discovery.EndpointDiscoveryMetadata MetaData
		{
			// Returns the metadata object itself, including any in-place rewrites of its
			// ListenUris made by the setter, SortMetadataListenUri or the IpAddress setter.
			get { return this._metadata; }

			set
			{
				// The field is stored before any derived property is touched, because the property
				// setters called below (IpAddress, OnvifXAddress and others) read MetaData back
				// through this field.
				this._metadata = value;

				int i;

				if (null != this._metadata)
				{
					// Stays null unless the NIC is known and there are several listen URIs. A null
					// list later sends MAC resolution down the MACAddressFromIPAddress path
					// instead of the neighbor table.
					List<NetUtilities.NetshEntry> nicNeighbors = null;

					// Neighbor lookup, scoping and sorting are only worth doing when there is a
					// choice between listen URIs and a NIC to judge them against. With zero or one
					// URI the order is left as received.
					if (!string.IsNullOrEmpty(this.SubnetIpAddress)
						&& 1 < this._metadata.ListenUris.Count)
					{
						// The neighbor entries for the receiving NIC are used further down to find
						// which listen URI host is actually reachable and to take its MAC
						// directly.
						nicNeighbors = NetUtilities.GetNicNeighbors(this.SubnetIpAddress);

						if (null == nicNeighbors)
						{
							TORLEVO.Enterprise.Dbg.ErrorTrace("null nicNeighbors from {0}", this.SubnetIpAddress);
						}

						// On an IPv6 NIC, IPv6 listen URIs are rewritten in place with the NIC's
						// scope, so that later connections through these URIs go out on the
						// interface that received the packet.
						if (NetUtilities.IsIPv6(this.SubnetIpAddress) && null != this._metadata.ListenUris)
						{
							for (i = 0; i < this._metadata.ListenUris.Count; i++)
							{
								if (NetUtilities.IsIPv6(this._metadata.ListenUris[i].AbsoluteUri))
								{
									// Each URI is replaced in the collection, not mutated, because
									// Uri instances cannot be changed.
									this._metadata.ListenUris[i] = new Uri(
										Device.ScopedUri(this._metadata.ListenUris[i].AbsoluteUri, this.SubnetIpAddress));
								}
							}
						}


						// The NIC address is parsed and passed as the reference point for
						// ordering. SortMetadataListenUri logs and does nothing if it parses to
						// null.
						IPAddress ipNic = NetUtilities.ParseIPAddress(this.SubnetIpAddress);	
						this.SortMetadataListenUri(ipNic);
					}

					// Important to have the URN set first for future calls
					if (null != this._metadata.Address)
					{
						// UrnUuid is read further down by IsRalraViaDevice and
						// GetMacAddressFromUUID, so it has to be set before the MAC is resolved.
						this.UrnUuid = this._metadata.Address.ToString();
					}

					// Scopes
					this.Scope = string.Empty;
					// Scope is rebuilt from scratch on every assignment. DeviceName and HardwareID
					// below only ever grow, with values already contained skipped, so re-assigning
					// the same metadata does not duplicate names.
					if (null != this._metadata.Scopes)
					{
						foreach (var scope in this._metadata.Scopes)
						{
							if (!string.IsNullOrEmpty(this.Scope))
							{
								this.Scope += " ";
							}

							// Scopes are joined with single spaces after URI-escaping, so a space
							// inside a scope cannot be confused with the separator.
							this.Scope += Uri.EscapeUriString(scope.AbsoluteUri);

							string sScope = scope.AbsoluteUri;
							// Only scopes whose URI contains the ONVIF web path are mined for a
							// name and hardware value. Other scopes still go into Scope.
							if (sScope.Contains("/www.onvif.org/"))
							{
								int loc = sScope.IndexOf("/name/");
								if (0 < loc)
								{
									// Everything after "/name/" is taken and unescaped. For
									// example, a scope ending "/name/Cam%20A" yields "Cam A",
									// which is appended to DeviceName after ", " if a name is
									// already there.
									string scopeDeviceName = Uri.UnescapeDataString(sScope.Substring(loc + "/name/".Length));
									if (!string.IsNullOrWhiteSpace(scopeDeviceName) && !this.DeviceName.Contains(scopeDeviceName))
									{
										if (!string.IsNullOrEmpty(this.DeviceName))
										{
											this.DeviceName += ", ";
										}
										this.DeviceName += scopeDeviceName;
									}
								}

								// The same extraction is repeated for "/hardware/", feeding
								// HardwareID with the same comma-joined, skip-if-contained rule.
								loc = sScope.IndexOf("/hardware/");
								if (0 < loc)
								{
									string scopeDeviceHardware = Uri.UnescapeDataString(sScope.Substring(loc + "/hardware/".Length));
									if (!string.IsNullOrWhiteSpace(scopeDeviceHardware) && !this.HardwareID.Contains(scopeDeviceHardware))
									{
										if (!string.IsNullOrEmpty(this.HardwareID))
										{
											this.HardwareID += ", ";
										}
										this.HardwareID += scopeDeviceHardware;
									}
								}
							}
						}
					}

					// Types
					if (null != this._metadata.ContractTypeNames)
					{
						// Contract type names are joined with spaces. If ContractTypeNames is
						// null, Types keeps its previous value.
						this.Types = string.Join(" ", this._metadata.ContractTypeNames);
					}

					// MacAddress
					NetUtilities.NetshEntry netshEntry = null;
					// The chosen URI supplies IpAddress and DevMgmtServiceAddress. Because the
					// list was sorted above, the first URI that matches a neighbor entry is also
					// the one closest to the NIC among those that match.
					Uri chosenUri = null;
					if (null != this._metadata.ListenUris)
					{
						foreach (Uri listenUri in this._metadata.ListenUris)
						{
							if (null != nicNeighbors)
							{
								// A listen URI counts as matched when its host compares equal to a
								// neighbor entry's IP. The matching entry is kept in netshEntry
								// for the MAC step.
								netshEntry = nicNeighbors.Find(delegate(NetUtilities.NetshEntry X)
								{
									return NetUtilities.CompareIPAddress(X.IP, listenUri.Host) == 0;
								});

								if (null != netshEntry)
								{
									chosenUri = listenUri;
									break;
								}
							}
						}
					}

					// Without a neighbor match, the first listen URI in the current order is used.
					// After sorting this is the one that best fits the NIC; unsorted, it is the
					// first one the device sent.
					if (null == chosenUri
						&& null != this._metadata.ListenUris
						&& 0 < this._metadata.ListenUris.Count)
					{
						chosenUri = this._metadata.ListenUris[0];
					}

					// XAddr and IpAddress
					if (null != this._metadata.ListenUris)
					{
						// Every http listen URI goes into OnvifXAddress and every https one into
						// OnvifSecureXAddress, each as a space-separated list. Other schemes go
						// into neither.
						string onvifXaddr = string.Empty;
						string onvifSecureXaddr = string.Empty;

						foreach (var listenUri in this._metadata.ListenUris)
						{
							if (listenUri.Scheme.Equals("http"))
							{
								if (!string.IsNullOrEmpty(onvifXaddr))
								{
									onvifXaddr += " ";
								}
								onvifXaddr += listenUri.AbsoluteUri;
							}

							if (listenUri.Scheme.Equals("https"))
							{
								if (!string.IsNullOrEmpty(onvifSecureXaddr))
								{
									onvifSecureXaddr += " ";
								}
								onvifSecureXaddr += listenUri.AbsoluteUri;
							}
						}

						// Both setters add the NIC scope when the NIC is IPv6, and the
						// OnvifXAddress setter raises change notifications for ServiceAddress and
						// DevMgmtServiceAddress as well.
						this.OnvifXAddress = onvifXaddr;
						this.OnvifSecureXAddress = onvifSecureXaddr;
					}

					if (null != chosenUri)
					{
						// This assignment goes through the IpAddress override. When an earlier
						// address differs it can re-sort ListenUris and rewrite the stored service
						// addresses.
						this.IpAddress = ScopedIPAddress(chosenUri.Host, this.SubnetIpAddress);
					}

					// DevMgmtServiceAddress
					if (null != chosenUri)
					{
						// The chosen URI, scoped to the NIC, becomes the device-management
						// address. Its getter still prefers a stored http entry whose host equals
						// IpAddress.
						this.DevMgmtServiceAddress = ScopedUri(chosenUri.AbsoluteUri, this.SubnetIpAddress);
					}

					// MacAddress
					if (DiscoveryHelper.IsRalraViaDevice(this.UrnUuid))
					{
						// For devices that IsRalraViaDevice accepts, the MAC is taken from the
						// UUID, and neither the neighbor table nor the IP address is consulted.
						this.MacAddress = DiscoveryHelper.GetMacAddressFromUUID(this.UrnUuid);
					}
					else if (null == netshEntry)
					{
						if (null != chosenUri)
						{
							// With no neighbor entry, IpAddress is reset to the bare chosen host,
							// replacing the scoped form set above, and the MAC is looked up from
							// that IP over the selected subnets.
							this.IpAddress = chosenUri.Host;
							this.MacAddress = TORLEVO.Enterprise.NetUtilities.MACAddressFromIPAddress(chosenUri.Host, Program.SelectedSubnetList);
						}
						else if (!string.IsNullOrEmpty(this.IpAddress))
						{
							this.MacAddress = TORLEVO.Enterprise.NetUtilities.MACAddressFromIPAddress(this.IpAddress, Program.SelectedSubnetList);
						}
						else 
						{
							Dbg.ErrorTrace("metadata doesn't contain a way to determine the IPAddress?");							
						}
					}
					else
					{
						// A neighbor entry was found, so its MAC is reformatted for display and no
						// further lookup is needed.
						this.MacAddress = NetUtilities.MacAddressInHumanFormat(netshEntry.MAC.ToString());
					}

					// The NVT-conflict check takes precedence over the non-NVT one. If neither
					// reports a conflict, CurrentStatus is left as it was.
					if (Devices.Instance.IsDeviceInNvtIPConflict(this.IpAddress, this.MacAddress))
					{
						this.CurrentStatus = DeviceStatus.DeviceConflict;
					}
					else if (Devices.Instance.IsDeviceInNonNvtIPConflict(this.IpAddress, this.MacAddress))
					{
						// Mark any non-NVT conflict device with a Red X
						this.CurrentStatus = DeviceStatus.WsDiscoveryConflict;
					}

					// Only logs. Nothing in the device changes for IPv6.
					if (null != chosenUri && NetUtilities.IsIPv6(chosenUri.Host))
					{
						DiagnosticHelper.AlwaysWriteLine("{0}: debug: device is IPv6: {1}", DiagnosticHelper.CurrentLocation, this.IpAddress);
					}
				}
				
				return;				
			}
		}

		/// <summary>
		/// Reorders MetaData.ListenUris so that the best URI for reaching the device from the given
		/// NIC comes first. The rest of the class relies on that order for the default URI and for
		/// SameDevice comparisons.
		/// </summary>
		private void SortMetadataListenUri(IPAddress ipNic)
		{
			if (null == ipNic)
			{
				Dbg.ErrorTrace("NULL ipNic!");
				return;
			}

				// Sorting is skipped when there is no metadata or fewer than two listen URIs.
				if ((null != this._metadata)
					&& (null != this._metadata.ListenUris)
					&& (1 < this._metadata.ListenUris.Count))
				{
					// The NIC's family, raw bytes and interface info are captured once and then
					// used inside every comparison.
					bool cNic4 = NetUtilities.IsIPv4(ipNic);
					byte[] bNic = ipNic.GetAddressBytes();
					NetUtilities.NicInfoSummary nicInfo = NetUtilities.GetNicInfo(ipNic);

					if (null == bNic)
					{
						Dbg.ErrorTrace("NULL GetAddressBytes( {0} )", ipNic);
						return;
					}
					else if (null == nicInfo)
					{
						Dbg.ErrorTrace("NULL GetNicInfo( {0} )", ipNic);
						return;
					}
					else
					{
						// The sort runs on a copy and is written back afterwards, so the live
						// collection is not modified while the comparison delegate reads it.
						List<Uri> temp = new List<Uri>(this._metadata.ListenUris);
						temp.Sort(delegate(Uri a, Uri b)
						{
							try
							{
								// Null URIs, and URIs whose host does not parse as an IP, sort
								// after real addresses. Two of them compare as equal.
								if (null == a && null == b)
								{
									return 0;
								}
								else if (null == a)
								{
									return 1;
								}
								else if (null == b)
								{
									return -1;
								}

								// Hosts are parsed from Uri.Host. A name that is not an IP address
								// gives null bytes and is ranked last by the checks below.
								IPAddress ipA = TORLEVO.Enterprise.NetUtilities.ParseIPAddress(a.Host);
								byte[] aBytes = (null == ipA) ? null : ipA.GetAddressBytes();
								IPAddress ipB = TORLEVO.Enterprise.NetUtilities.ParseIPAddress(b.Host);
								byte[] bBytes = (null == ipB) ? null : ipB.GetAddressBytes();

								if (null == aBytes)
								{
									Dbg.ErrorTrace("aBytes == null; uri A == {0}", a);
								}
								if (null == bBytes)
								{
									Dbg.ErrorTrace("bBytes == null; uri B == {0}", b);
								}
								if (null == aBytes && null == bBytes)
								{
									return 0;
								}
								else if (null == aBytes)
								{
									return 1;
								}
								else if (null == bBytes)
								{
									return -1;
								}

								// get the number of support bytes in both IP addresses
								int aSupport = bNic.Length - aBytes.Length;
								// The byte-length difference acts as a family test. A 4-byte IPv4
								// NIC gives 0 for IPv4 hosts and -12 for 16-byte IPv6 hosts, so
								// same-family hosts always come first.
								int bSupport = bNic.Length - bBytes.Length;
								if ((0 == aSupport) && (0 != bSupport))
								{
									return -1;
								}
								else if ((0 != aSupport) && (0 == bSupport))
								{
									return 1;
								}
								else if ((0 != aSupport) && (0 != bSupport))
								{
									// both addresses incompatible... so sort alphabetically
									return TORLEVO.Enterprise.NetUtilities.CompareByteArray(aBytes, bBytes);
								}

								// both addresses are equally compatible... so prioritize on match
								bool aNic4 = NetUtilities.IsIPv4(ipA);
								bool bNic4 = NetUtilities.IsIPv4(ipB);
								// Among same-family hosts, ones the NIC can see (per
								// NicInfoSummary.CanSee) come before ones it cannot. Two unseen
								// hosts are left equal.
								bool aInNic = aNic4 == cNic4 && nicInfo.CanSee(ipA);
								bool bInNic = bNic4 == cNic4 && nicInfo.CanSee(ipB);
								if (aInNic && !bInNic)
								{
									return -1;
								}
								else if (!aInNic && bInNic)
								{
									return 1;
								}
								else if (!aInNic && !bInNic)
								{
									return 0;
								}

								// get the matching index of the IP Address.  The least mismatch is the most matching IP will be selected
								aSupport = -1;
								bSupport = -1;
								// Finds, for each host, the first byte index where it differs from
								// the NIC address. A later mismatch means a longer shared prefix.
								for (int i = 0; i < bNic.Length; i++)
								{
									if ((-1 == aSupport) && (i < aBytes.Length) && (bNic[i] != aBytes[i]))
									{
										aSupport = i;
									}

									if ((-1 == bSupport) && (i < bBytes.Length) && (bNic[i] != bBytes[i]))
									{
										bSupport = i;
									}
								}

								// Compare the IP octet to index n order for a match.  beginning bytes[indexs] in order have higher priority than later index bytes[index]
								if (aSupport < bSupport)
								{
									return 1;
								}
								else if (aSupport > bSupport)
								{
									return -1;
								}
								else
								{
									return 0;
								}
							}
							catch (Exception e)
							{
								// Any exception in a comparison is logged and the pair treated as
								// equal, so one bad URI cannot abort the whole sort. A thread
								// abort is still rethrown.
								Dbg.ReportException(e, "uriSort( {0}, {1} ) for NIC {2}", a, b, ipNic);
								if (Dbg.ContainsThreadAbortException(e)) { throw; }
								return 0;
							}
						});

						// Important to update the metadata with sorted Uri
						for (int i = 0; i < temp.Count; i++)
						{
							// The sorted copy is written back slot by slot into the existing
							// ListenUris collection, so the metadata object held by MetaData sees
							// the new order.
							this._metadata.ListenUris[i] = temp[i];
						}
					}
				}
		}
		#endregion

		#region public property MessageType
		/// <summary>
		/// public property MessageType
		/// </summary>
		public string MessageType
		{
			get
			{
				// The message type is cached on first read. When it was never set, for example in
				// the public constructors, it is derived from the metadata on demand.
				if (string.IsNullOrEmpty(this._messageType) && null != this._metadata)
				{
					this._messageType = onvifDiscovery.ExtensionMessageType(this._metadata);
				}

				return this._messageType;
			}

			private set
			{
				this._messageType = value;
			}
		}

		/// <summary>
		/// Private field MessageType
		/// </summary>
		private string _messageType;
		#endregion

		#region public override object DiscoveryData
		/// <summary>
		/// public override object DiscoveryData
		/// </summary>
		public override object DiscoveryData
		{
			// Exposes the raw discovery metadata to code that only knows the Device base type.
			get { return this.MetaData; }
		}
		#endregion

		/// <summary>
		/// Create New Device
		/// </summary>
		/// <param name="udpPacket">byte[] udpPacket</param>
		/// <param name="nicIpAddress">string nicIpAddress</param>
		/// <returns>OnvifDevice</returns>
		public static OnvifDevice CreateNewDevice(
			byte[] udpPacket,
			string nicIpAddress)
		{
			string messageType;
			// Parses the raw UDP payload into endpoint metadata and reports which WS-Discovery
			// message it was.
			EndpointDiscoveryMetadata edm = TORLEVO.Enterprise.OnvifClient.Discovery.WsDiscoveryTranslator.ToEndpointDiscoveryMetadata(udpPacket, out messageType);
			// Probe and Resolve are requests looking for devices and Fault carries an error, so
			// none of them describes a device. Only other message types with parsed metadata are
			// considered.
			if (null != edm
				&& 0 != string.Compare(messageType, "Probe", StringComparison.OrdinalIgnoreCase)
				&& 0 != string.Compare(messageType, "Resolve", StringComparison.OrdinalIgnoreCase)
				&& 0 != string.Compare(messageType, "Fault", StringComparison.OrdinalIgnoreCase))
			{
				// Packets that parse but do not describe an ONVIF NetworkVideoTransmitter are
				// logged and dropped. The method returns null for every rejected packet.
				if (!onvifDiscovery.IsNetworkVideoTransmitter(edm))
				{
                    TORLEVO.Enterprise.Dbg.DebugTrace("ignoring packet as it is a {0} but not an ONVIF NetworkVideoTransmitter.", messageType);                    
				}
				else
				{
					// The message type from the packet is stored directly, so MessageType never
					// needs to re-derive it for devices created here.
					return new OnvifDevice(edm, nicIpAddress) { MessageType = messageType };
				}
			}

			return null;
		}

		/// <summary>
		/// Delegates with a null NIC, so the two-argument constructor has to find the NIC itself
		/// from the resolved IP and MAC.
		/// </summary>
		public OnvifDevice(EndpointDiscoveryMetadata edm)
			: this(edm, null)
		{
		}

		#region private class variables
		// Onvif device properties
		private string devMgmtServiceAddress = String.Empty;

		/// <summary>
		/// The service-address fields hold space-separated URI lists. Their getters choose one
		/// entry to match the current IpAddress or the preferred IP family.
		/// </summary>
		private string onvifXAddress = String.Empty;
		private string onvifSecureXAddress = String.Empty;
		private string ptzServiceAddress = String.Empty;
		private string mediaServiceAddress = String.Empty;

		private string scope = String.Empty;
		private string types = String.Empty;
		private string networkIfToken = String.Empty;
		private string defaultMediaProfile = String.Empty;
		#endregion
		
		// Special class constructor for Onvif devices
		public OnvifDevice(string serviceAddress, string macAddress = null)
		{
            // Builds a device from a service address only, for example one typed in by hand. The
            // card is found from the IP and hardware address; where GetNicInfoForNeighbor finds
            // none, SubnetIpAddress stays empty.
            string v4scoped = DiscoveryHelper.ExtractIPFromServiceAddress(serviceAddress);

            // A MAC passed in by the caller is used as given. Otherwise it is looked up from the
            // IP across the selected subnets, and both the NIC search and the final MacAddress
            // depend on it.
            string useMac = (string.IsNullOrEmpty(macAddress))
                ? TORLEVO.Enterprise.NetUtilities.MACAddressFromIPAddress(v4scoped, Program.SelectedSubnetList)
                : macAddress;
            NetUtilities.NicInfoSummary nis = NetUtilities.GetNicInfoForNeighbor(v4scoped, useMac, Program.SelectedSubnetList);

            // A null NIC leaves SubnetIpAddress null. ScopedIPAddress and ScopedUri then receive
            // null as the subnet.
            this.SubnetIpAddress = (null == nis) ? null : nis.IpAddress.ToString();
            this.IpAddress = Device.ScopedIPAddress(v4scoped, this.SubnetIpAddress);
            this.MacAddress = (string.IsNullOrEmpty(useMac)) ?
				TORLEVO.Enterprise.NetUtilities.MACAddressFromUri(serviceAddress, Program.SelectedSubnetList)
				: useMac;

			// Set status icon
            if (this.MacAddress.Contains(' '))
            {
                // The status is set to a conflict only when the MAC string contains a space.
                this.CurrentStatus = DeviceStatus.DeviceConflict;
            }

			// SubnetIpAddress is already set at this point, so the OnvifXAddress setter can apply
			// IPv6 scoping.
			this.OnvifXAddress = ScopedUri(serviceAddress, this.SubnetIpAddress);
			this.deviceType = DiscoveryTool.DeviceType.Onvif;
			// The port is taken from the service address. When it is not 80, a failed TCP probe
			// drops it back to 80.
			this.HttpPort = DiscoveryHelper.ExtractPortFromServiceAddress(serviceAddress);
			// we are here because web gui is not on port 80
			// we do not know if port 80 is available
			// however we know the right port to use
			if (80 != this.HttpPort)
			{
				// arp for next test: always do this before testing IP availability
				// not for dhcp conflicts
				this.ClearAndSetArp();
				// tcp pre-test to see if HttpPort is available
                if (!TORLEVO.Enterprise.NetUtilities.IsTcpPortOpen(this.IpAddress, this.HttpPort, 2))
				{
					// if TCP NACK then DHCP it is
					Dbg.WarningTrace("Switching HttpPort from {0} to {1}", this.HttpPort, 80);
					this.HttpPort = 80;
				}
			}
			// Every device built from a service address is marked as DHCP-capable, whatever the
			// port check found.
			this.DhcpSupported = true;
		}

		// Class constructor for Onvif devices
		//
		// Allow IpAddress blank or used for device selection
		public OnvifDevice(EndpointDiscoveryMetadata edm, string nicIpAddress)
		{
			// The metadata is required because the whole device is derived from it. A null is
			// logged and rejected with ArgumentNullException.
			if (null == edm)
			{
				DiagnosticHelper.WriteLine("{0}: error: new OnvifDevice( null ) is not possible!", DiagnosticHelper.CurrentLocation);
				throw new ArgumentNullException("edm");
			}

			// The NIC must be assigned before MetaData, because the MetaData setter only scopes
			// and sorts when SubnetIpAddress is non-empty.
			this.SubnetIpAddress = nicIpAddress;
			// The first pass derives IpAddress and MacAddress even without a NIC, and the fallback
			// below needs both to locate one.
			this.MetaData = edm;
			if (string.IsNullOrEmpty(this.SubnetIpAddress) && !string.IsNullOrEmpty(this.IpAddress))
			{
				DiagnosticHelper.WriteLine("{0}: warning: new OnvifDevice( edm, null ) will use 1st ListenUri to determine NIC.", DiagnosticHelper.CurrentLocation);
                // The NIC is searched for by the device's IP and MAC over the selected subnets. If
                // none is found, the device keeps an empty SubnetIpAddress.
                NetUtilities.NicInfoSummary cardInfo = NetUtilities.GetNicInfoForNeighbor(this.IpAddress, this.MacAddress, Program.SelectedSubnetList);
				if (null != cardInfo)
				{
					this.SubnetIpAddress = cardInfo.IpAddress.ToString();
					// Assigning the same metadata again now that the NIC is known runs the
					// neighbor lookup, IPv6 scoping and sorting that the first pass skipped.
					this.MetaData = edm;
				}
			}

			this.deviceType = DiscoveryTool.DeviceType.Onvif;

			if (!string.IsNullOrEmpty(this.ServiceAddress))
			{
				// HttpPort comes from ServiceAddress, which prefers the listen URI matching
				// IpAddress. When no port test is needed it stays at that value.
				this.HttpPort = DiscoveryHelper.ExtractPortFromServiceAddress(this.ServiceAddress);

				// we are here because web gui is not on port 80
				// we do not know if port 80 is available
				// however we know the right port to use
				if (80 != this.HttpPort)
				{
					// arp for next test: always do this before testing IP availability
					// not for dhcp conflicts
					this.ClearAndSetArp();

					// tcp pre-test to see if HttpPort is available
                    if (!TORLEVO.Enterprise.NetUtilities.IsTcpPortOpen(this.IpAddress, this.HttpPort, 2))
					{
						// if TCP NACK then DHCP it is
						this.HttpPort = 80;
						// The early return only skips the end of the constructor; no other setup
						// follows it.
						return;
					}
				}
			}
			else
			{
				Dbg.WarningTrace("Can't set HttpPort yet, no ServiceAddress!");
			}
		}
		#region private bool PreferIPv6
		/// <summary>
		/// private bool PreferIPv6
		/// </summary>
		private bool PreferIPv6
		{
			get
			{
				// Precedence is NIC address, then device IP, then the stored OnvifXAddress list.
				// If all three are empty the result is IPv4 (false).
				if (!string.IsNullOrEmpty(this.SubnetIpAddress))
				{
					return NetUtilities.IsIPv6(this.SubnetIpAddress);
				}
				else if (!string.IsNullOrEmpty(this.IpAddress))
				{
					return NetUtilities.IsIPv6(this.IpAddress);
				}
				else if (!string.IsNullOrEmpty(this.OnvifXAddress))
				{
					return NetUtilities.IsIPv6(this.OnvifXAddress);
				}

				return false;
			}
		}
		#endregion
		#region public override bool SameDevice
		/// <summary>
		/// public override bool SameDevice
		/// </summary>
		/// <param name="that">Device that</param>
		/// <returns>bool</returns>
		public override bool SameDevice(Device that)
		{
			// One of the worst problems on Windows based EM computers
			// is that the old device instance from the new packet
			// but the device list view is not updated.
			// This warrant for greater investigation of 
			// true unique device identity

			OnvifDevice thatOnvifDevice = that as OnvifDevice;
			// Only another OnvifDevice can match. The reference check comes after the type check,
			// so a non-ONVIF object is never equal.
			if (null == thatOnvifDevice) return false;

			if (this == that) return true;

			// devices must share the same MAC Address (if possible)
			if (!this.MacAddress.Equals(that.MacAddress, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			// The endpoint UUIDs must match case-insensitively.
			if (0 != String.Compare(thatOnvifDevice.UrnUuid, this.urnUuid, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			// The listen URIs must match in count and in order, so two instances whose URIs were
			// sorted against different NICs are treated as different devices.
			int sizeOfListenUris = this.MetaData.ListenUris.Count;
			if (sizeOfListenUris != thatOnvifDevice.MetaData.ListenUris.Count)
			{
				return false;
			}

			for (int i = 0; i < sizeOfListenUris; i++)
			{
				if (0 != String.Compare(thatOnvifDevice.MetaData.ListenUris[i].AbsoluteUri, this.MetaData.ListenUris[i].AbsoluteUri, StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
			}

			return true;
		}
		#endregion
		#region public bool SupportsProtocolVersion
		/// <summary>
		/// public bool SupportsProtocolVersion
		/// </summary>
		/// <param name="version">string version</param>
		/// <returns>bool</returns>
		public bool SupportsProtocolVersion(string version)
		{
			try
			{
				// At most two parts are split on '.' or ','. A version with no separator leaves
				// numbers[1] missing, which throws, is logged, and returns false.
				string[] numbers = version.Split(new char[] { '.', ',' }, 2);
				// The fraction is scaled by its digit count: "2.40" gives 2 + 40/100 = 2.4, the
				// same as "2.4"; "1.02" gives 1 + 2/100 = 1.02.
				double ver = Int32.Parse(numbers[0]) + (Int32.Parse(numbers[1]) / Math.Pow(10, numbers[1].Length));
				return this.SupportsProtocolVersion(ver);
			}
			catch (Exception e)
			{
				Dbg.ReportException(e, "SupportsProtocolVersion( {0} )", version);
				if (Dbg.ContainsThreadAbortException(e)) { throw; }
			}
			// Reached only after a caught exception, so any unparsable version reports as
			// unsupported.
			return false;
		}
		#endregion
		#region public bool SupportsProtocolVersion
		/// <summary>
		/// public bool SupportsProtocolVersion overload
		/// </summary>
		/// <param name="dblVersion">double dblVersion</param>
		/// <returns>bool</returns>
		public bool SupportsProtocolVersion(double dblVersion)
		{
			// Reads the device's SupportedVersions capability list. If its length capability was
			// never recorded, no version is supported.
			if (HasCapability(".System.SupportedVersions.Length"))
			{
				int sizeOfSupportedVersions = Int32.Parse(Capability(".System.SupportedVersions.Length"));

				for (int i = 0; i < sizeOfSupportedVersions; i++)
				{
					// True as soon as any listed version is at least the requested one. For
					// example, a device listing 2.4 supports a request for 2.0.
					if (Double.Parse(Capability(".System.SupportedVersions", i)) >= dblVersion)
					{
						return true;
					}
				}
			}

			return false;
		}
		#endregion
		#region public property AlternateListenServiceAddresses
		/// <summary>
		/// public property AlternateListenServiceAddresses
		/// </summary>
		public ReadOnlyCollection<Uri> AlternateListenServiceAddresses
		{
			get
			{
				// A new list is built on every read, so callers get a read-only snapshot of the
				// current ListenUris order. It is empty when there is no metadata.
				List<Uri> ret = new List<Uri>();

				if (MetaData != null
					&& null != MetaData.ListenUris
					&& 0 != MetaData.ListenUris.Count )
				{
					ret.AddRange(MetaData.ListenUris);
				}

				return ret.AsReadOnly();
			}
		}
		#endregion
		#region public property AlternateIPAddresses
		/// <summary>
		/// public property AlternateIPAddress
		/// </summary>
		public ReadOnlyCollection<string> AlternateIPAddresses
		{
			get
			{
				// Hosts are returned in listen-URI order, scoped to the NIC, so index positions
				// can be lined up with AlternateListenServiceAddresses.
				List<string> retVal = new List<string>();

				foreach (Uri uri in AlternateListenServiceAddresses)
				{
					if (!retVal.Contains(uri.Host))
					{
						retVal.Add(Device.ScopedIPAddress(uri.Host, this.SubnetIpAddress));
					}
				}
				return retVal.AsReadOnly();
			}
		}
		#endregion

		/// <summary>
		/// IpAddress at the AlternateListenServiceAddresses index
		/// </summary>
		private int IndexIpAddress
		{
			get
			{
				// Returns the position of the first http listen URI whose host equals IpAddress.
				// Otherwise it returns the position of a matching alternate IP, or -1 when the
				// current IP is in neither.
				int indexIpAddress = -1;
				for (int s = 0; s < AlternateListenServiceAddresses.Count; s++)
				{
					if ( 0 == string.Compare(AlternateListenServiceAddresses[s].Scheme, "http", StringComparison.OrdinalIgnoreCase) &&
						TORLEVO.Enterprise.NetUtilities.CompareIPAddress(this.IpAddress, AlternateListenServiceAddresses[s].Host) == 0)
					{
						indexIpAddress = s;
						break;
					}
				}

				// In the cases where the host does not have a listen uri
				// compare it against alternate IPAddress to get it's index.
				if (indexIpAddress < 0)
				{
					// Fallback for when the match only appears once the host is scoped, for
					// example IPv6 hosts compared after ScopedIPAddress is applied.
					for (int s = 0; s < AlternateIPAddresses.Count; s++)
					{
						if (NetUtilities.CompareIPAddress(this.IpAddress, AlternateIPAddresses[s]) == 0)
						{
							indexIpAddress = s;
							break;
						}
					}
				}

				return indexIpAddress;
			}
		}

		private static string FirstIPvSelect(string spacedList, bool wantIPv6)
		{
			// Only a list with at least one space is split. It returns the first item whose
			// IPv6-ness, as IsIPv6 reports it, equals wantIPv6.
			if (!string.IsNullOrEmpty(spacedList) && spacedList.Contains(' '))
			{
				string[] items = spacedList.Split(' ');

				foreach (string item in items)
				{
					if (wantIPv6 == NetUtilities.IsIPv6(item))
					{
						return item;
					}
				}
			}

			// A single entry, an empty or null input, or a list where no item has the wanted
			// family is returned unchanged, so the result may still hold several space-separated
			// entries.
			return spacedList;
		}

		#region public override string IpAddress
		/// <summary>
		/// public override string IpAddress
		/// </summary>
		public override string IpAddress
		{
			get
			{
				return base.IpAddress;
			}

			set
			{
				// The old value is captured before anything changes, because the listen-URI check
				// and the later service-address rewrites compare against it.
				String oldIpAddress = base.IpAddress;
				// Counts as a real change only when both the old and new values are non-empty and
				// compare as different addresses. The first assignment and clearing to empty skip
				// all the side effects below.
				bool newIpValue = !string.IsNullOrEmpty(value)
					&& !string.IsNullOrEmpty(oldIpAddress)
					&& NetUtilities.CompareIPAddress(oldIpAddress, value) != 0;

				// When changing IPv4 <=> IPv6,
				// the device is WRONG, because the NIC that found it is WRONG.
				if (newIpValue)
				{
					// A family change relative to the NIC means the NIC that found the device does
					// not fit the new address. The three NIC lookups only feed diagnostics, except
					// for the alternate NIC.
					bool nI_6 = NetUtilities.IsIPv6(this.SubnetIpAddress);
					bool oI_6 = NetUtilities.IsIPv6(value);
					if (oI_6 != nI_6)
					{
						Dbg.ErrorTrace("nic.{0} but item.{1}", ((nI_6) ? "IPv6" : "IPv4"), ((oI_6) ? "IPv6" : "IPv4"));
						Dbg.ErrorTrace("nic       = {0}", this.SubnetIpAddress);
						Dbg.ErrorTrace("item      = {0}", value);
						NetUtilities.NicInfoSummary cardInfo = NetUtilities.GetNicInfoForNeighbor(value);
						NetUtilities.NicInfoSummary infoNic = NetUtilities.GetNicInfo(SubnetIpAddress);
						NetUtilities.NicInfoSummary altNIC = NetUtilities.GetOtherNicInfo(infoNic);
						if (null != cardInfo)
						{
                            Dbg.DebugTrace("NIC.ip   : {0,2}, {1,12}, {2,15}, {3}", cardInfo.Index, cardInfo.PhysicalAddress, cardInfo.IpAddress, cardInfo.Name);
						}
						if (null != infoNic)
						{
                            Dbg.DebugTrace("NIC.nic  : {0,2}, {1,12}, {2,15}, {3}", infoNic.Index, infoNic.PhysicalAddress, infoNic.IpAddress, infoNic.Name);
						}
						if (null != altNIC)
						{
                            Dbg.DebugTrace("NIC.alt  : {0,2}, {1,12}, {2,15}, {3}", altNIC.Index, altNIC.PhysicalAddress, altNIC.IpAddress, altNIC.Name);

							// The subnet address is switched only when the alternate NIC's family
							// matches the new address.
							if (oI_6 == altNIC.IsIpv6)
							{
								CorrectSubnetAddress(altNIC.IpAddress.ToString());
							}
						}
					}

					// Update the listen URIs
					if (null != MetaData
						&& null != MetaData.ListenUris
						&& 0 != MetaData.ListenUris.Count)
					{
						// Checks whether the old address is one of the listen hosts. If so, the
						// URIs are re-ranked with the new address as the reference point instead
						// of the NIC.
						bool hostMatch = false;
						for (int i = 0; i < MetaData.ListenUris.Count; i++)
						{
							if (TORLEVO.Enterprise.NetUtilities.CompareIPAddress(oldIpAddress, MetaData.ListenUris[i].Host) == 0)
							{
								hostMatch = true;
							}
						}

						if (hostMatch)
						{
							IPAddress ipNic = NetUtilities.ParseIPAddress(value);
							this.SortMetadataListenUri(ipNic);
						}
						else
						{
							for (int i = 0; i < MetaData.ListenUris.Count; i++)
							{
								if (NetUtilities.CompareIPAddress(oldIpAddress, MetaData.ListenUris[i].Host) == 0)
								{
									string squem = string.Empty;
									string suinfo = string.Empty;
									string shost = string.Empty;
									string sport = string.Empty;
									string spath = string.Empty;
									string squery = string.Empty;
									string sparam = string.Empty;
									string sfrag = string.Empty;
									string sresidue = string.Empty;
									Dbg.DebugTrace("Changing {0} to {1} in {2}", oldIpAddress, value, MetaData.ListenUris[i]);
									if (TORLEVO.Enterprise.NetUtilities.TryParseUri(MetaData.ListenUris[i].AbsoluteUri,
										out squem, out suinfo, out shost, out sport, out spath, out squery, out sparam, out sfrag, out sresidue))
									{
										MetaData.ListenUris[i] = TORLEVO.Enterprise.NetUtilities.RebuildUri(
											TORLEVO.Enterprise.NetUtilities.CanonicalUri(squem, suinfo, value, sport, spath, squery, sparam, sfrag, sresidue));

										Dbg.DebugTrace("Changed  {0} to {1} in {2}", oldIpAddress, value, MetaData.ListenUris[i]);
									}
								}
							}
						}
					}
				}

				// The base value is only written when it actually differs, so the change is logged
				// only on a real replacement of a non-empty value.
				if (base.IpAddress != value)
				{
					if (!String.IsNullOrEmpty(base.IpAddress))
					{
						DiagnosticHelper.DetailedWriteLine("{0}: debug: IpAddress changing: {1} ==> {2}", DiagnosticHelper.CallersLocation, base.IpAddress, value);
					}
					base.IpAddress = value;
				}

				// The rewrites run after base.IpAddress is updated, because the getters they read
				// choose entries by comparing against the current IpAddress.
				if (newIpValue)
				{
					// Each stored service address is passed, with the new IP, through
					// UpdateUriProperty, and the result is written back through the setter, which
					// reapplies IPv6 scoping and raises change notifications.
					this.OnvifXAddress = UpdateUriProperty("OnvifXAddress", OnvifXAddress, value);
					this.OnvifSecureXAddress = UpdateUriProperty("OnvifSecureXAddress", OnvifSecureXAddress, value);
					this.DevMgmtServiceAddress = UpdateUriProperty("DevMgmtServiceAddress", DevMgmtServiceAddress, value);

					this.MediaServiceAddress = UpdateUriProperty("MediaServiceAddress", MediaServiceAddress, value);
					this.PtzServiceAddress = UpdateUriProperty("PtzServiceAddress", PtzServiceAddress, value);
				}
			}
		}
		#endregion
		#region public override bool VerifyHttpPort
		/// <summary>
		/// public override bool VerifyHttpPort
		/// </summary>
		/// <returns>bool</returns>
		public override bool VerifyHttpPort()
		{
			DateTime dtBefore = DateTime.Now;

			string pDevMgmt = this.DevMgmtServiceAddress;
			string pSnapMgmt = this.SnapshotUri;

			// The candidate ports come from the device-management URI and the snapshot URI. A
			// missing URI leaves its port at 0, which is never probed.
			int pDefault = 0;
			if (!string.IsNullOrEmpty(pDevMgmt))
			{
				pDefault = DiscoveryHelper.ExtractPortFromServiceAddress(pDevMgmt);
			}

			int wGuiPort = 0;
			if (!string.IsNullOrEmpty(pSnapMgmt))
			{
				wGuiPort = DiscoveryHelper.ExtractPortFromServiceAddress(pSnapMgmt);
			}

			// Port 80 is always probed first. The other two are probed only when non-zero and not
			// already covered by an earlier candidate.
			int useTcpPort = 80;
			int iniPort = useTcpPort;

			// All eligible probes run before any choice is made, so this method always takes as
			// long as every probe together.
			bool isGoodDefault = VerifyHttpPort(useTcpPort);
			bool isGoodProtocol = (0 != pDefault) && (useTcpPort != pDefault) && VerifyHttpPort(pDefault);
			bool isGoodGuiPort = (0 != wGuiPort) && (useTcpPort != wGuiPort) && (pDefault != wGuiPort) && VerifyHttpPort(wGuiPort);

			TORLEVO.Enterprise.Dbg.WarningTrace("Port {0}={1}, {2}={3}, {4}={5}", useTcpPort, isGoodDefault, pDefault, isGoodProtocol, wGuiPort, isGoodGuiPort);

			bool retVal = false;
			// Priority is port 80, then the device-management port, then the snapshot port. With
			// 80 closed and the management port 8080 open, HttpPort becomes 8080 and the result is
			// true.
			if (isGoodDefault)
			{
				useTcpPort = 80;
				retVal = true;
			}	
			else if (isGoodProtocol)
			{
				useTcpPort = pDefault;
				retVal = true;
			}
			else if (isGoodGuiPort)
			{
				useTcpPort = wGuiPort;
				retVal = true;
			}
			else
			{
				useTcpPort = 80;
				retVal = false;
			}

			// When no port answers, HttpPort falls back to 80 and false is returned.
			if (HttpPort != useTcpPort)
			{
				HttpPort = useTcpPort;
			}

			DateTime dtAfter = DateTime.Now;
            Dbg.DebugTrace("took {0} for {1} : {2} (Good? = {3})", (dtAfter - dtBefore).ToString("mm\\.ss\\.fff"), this.IpAddress, useTcpPort, retVal);
			return retVal;
		}
		#endregion

		#region public override string WebGuiAddress
		/// <summary>
		/// public override string WebGuiAddress
		/// </summary>
		public override string WebGuiAddress
		{
			get
			{
				// The base address is switched to https when the device-management URI is https,
				// so the web UI link uses the same scheme as the device's management service.
				string retVal = base.WebGuiAddress;
				if (this.DevMgmtServiceAddress.StartsWith("https:"))
				{
					retVal = retVal.Replace("http:", "https:");
				}
				return retVal;
			}
		}
		#endregion
		#region public string ServiceAddress
		/// <summary>
		/// public string ServiceAddress
		/// </summary>
		public string ServiceAddress
		{
			get
			{
				// Precedence is the listen URI matching the current IP, then
				// DevMgmtServiceAddress, then OnvifXAddress.
				int indexIpAddress = this.IndexIpAddress;

				if (0 <= indexIpAddress)
				{
					return AlternateListenServiceAddresses[indexIpAddress].AbsoluteUri;
				}
				else if (!string.IsNullOrEmpty(this.DevMgmtServiceAddress))
				{
					return this.DevMgmtServiceAddress;
				}

				return OnvifXAddress;
			}
		}
		#endregion
		#region public string OnvifXAddress
		/// <summary>
		/// public string OnvifXAddress
		/// </summary>
		public string OnvifXAddress
		{
			get
			{
				// An http listen URI whose host equals the current IpAddress wins over the stored
				// list. The check is case-sensitive on the scheme.
				if ( 0 < AlternateListenServiceAddresses.Count)
				{
					foreach (Uri uri in AlternateListenServiceAddresses)
					{
						if (uri.Scheme.Equals("http") && TORLEVO.Enterprise.NetUtilities.CompareIPAddress(this.IpAddress, uri.Host) == 0)
						{
							return uri.AbsoluteUri;
						}
					}
				}

				// Without a matching listen URI, the stored space-separated list is narrowed to
				// its first entry of the preferred family.
				return FirstIPvSelect(this.onvifXAddress, this.PreferIPv6);
			}

			set
			{
				// Values are scoped to the NIC only when the NIC is IPv6, matching the other
				// service-address setters.
				string pValue = value;
				if (!string.IsNullOrEmpty(pValue) && !string.IsNullOrEmpty(this.SubnetIpAddress) && NetUtilities.IsIPv6(this.SubnetIpAddress))
				{
					pValue = ScopedUri(pValue, this.SubnetIpAddress);
				}

				// The field is replaced only on a change, and only replacing a non-empty value is
				// logged. Notifications are raised either way.
				if (!this.onvifXAddress.Equals(pValue))
				{
					if (!String.IsNullOrEmpty(this.onvifXAddress))
					{
                        Dbg.DebugTrace("Changing onvifXAddress from {0} to {1}", this.onvifXAddress, pValue);
					}

					this.onvifXAddress = pValue;
				}

				// ServiceAddress falls back to OnvifXAddress, so its listeners are notified too,
				// along with DevMgmtServiceAddress.
				OnPropertyChanged("OnvifXAddress");
				OnPropertyChanged("ServiceAddress");
				OnPropertyChanged("DevMgmtServiceAddress");
			}
		}
		#endregion
		#region public string OnvifSecureXAddress
		/// <summary>
		/// public string OnvifSecureXAddress
		/// </summary>
		public string OnvifSecureXAddress
		{
			get
			{
				if (0 < AlternateListenServiceAddresses.Count)
				{
					foreach (Uri uri in AlternateListenServiceAddresses)
					{
						if (uri.Scheme.Equals("https") && TORLEVO.Enterprise.NetUtilities.CompareIPAddress(this.IpAddress, uri.Host) == 0)
						{
							return uri.AbsoluteUri;
						}
					}
				}

				return FirstIPvSelect(this.onvifSecureXAddress, this.PreferIPv6);
			}

			set
			{
				string pValue = value;
				if (!string.IsNullOrEmpty(pValue) && !string.IsNullOrEmpty(this.SubnetIpAddress) && NetUtilities.IsIPv6(this.SubnetIpAddress))
				{
					pValue = ScopedUri(pValue, this.SubnetIpAddress);
				}

				this.onvifSecureXAddress = pValue;
				OnPropertyChanged("OnvifSecureXAddress");
			}
		}
		#endregion
		#region public string PtzServiceAddress
		/// <summary>
		/// public string PtzServiceAddress
		/// </summary>
		public string PtzServiceAddress
		{
			get
			{
				// Returns the first http entry whose host equals the current IpAddress. Otherwise
				// the list is narrowed by the preferred IP family.
				string[] partStrIP = ptzServiceAddress.Split(' ');
				foreach (String item in partStrIP)
				{
					if (!string.IsNullOrEmpty(item))
					{
						Uri uri = new Uri(item);
						if (0 == string.Compare(uri.Scheme, "http", StringComparison.OrdinalIgnoreCase)
							&& 0 == TORLEVO.Enterprise.NetUtilities.CompareIPAddress(this.IpAddress, uri.Host))
						{
							// Return only if match
							return item;
						}
					}
				}

				return FirstIPvSelect(ptzServiceAddress, this.PreferIPv6);
			}

			set
			{
				string pValue = value;
				if (!string.IsNullOrEmpty(pValue) && !string.IsNullOrEmpty(this.SubnetIpAddress) && NetUtilities.IsIPv6(this.SubnetIpAddress))
				{
					pValue = ScopedUri(pValue, this.SubnetIpAddress);
				}

				ptzServiceAddress = pValue;
				OnPropertyChanged("PtzServiceAddress");
			}
		}		
		#endregion
		#region public string DevMgmtServiceAddress
		/// <summary>
		/// public string DevMgmtServiceAddress
		/// </summary>
		public string DevMgmtServiceAddress
		{
			get
			{
				// current IP address must match the best IPv4/v6 address selected
				// so then, the eventual connection will be on the current IP address
				// this is true for all ONVIF addresses
				string retVal = string.Empty;

				// Unlike the other getters, this loop does not stop at the first match, so when
				// several http entries match IpAddress the last one is returned. Entries that fail
				// to parse are logged and skipped.
				if (!string.IsNullOrEmpty(this.devMgmtServiceAddress))
				{
					string[] partStrIP = this.devMgmtServiceAddress.Split(' ');
					for (int i = 0; i < partStrIP.Length; i++)
					{
						if (!string.IsNullOrEmpty(partStrIP[i]))
						{
							try
							{
								Uri uri = new Uri(partStrIP[i]);

								if (0 == string.Compare(uri.Scheme, "http", StringComparison.OrdinalIgnoreCase)
									&& 0 == TORLEVO.Enterprise.NetUtilities.CompareIPAddress(this.IpAddress, uri.Host))
								{
									// Return only if match
									retVal = partStrIP[i];
								}
							}
							catch (Exception e)
							{
								Dbg.ErrorTrace("( {0} )", this.devMgmtServiceAddress);
								Dbg.ReportException(e, "parsing addr[{0}] = {1}", i, partStrIP[i]);

								if (Dbg.ContainsThreadAbortException(e))
								{
									throw;
								}
							}
						}
					}
				}

				// With no stored match, the address is derived from the listen URIs and scoped to
				// the NIC. If there is no metadata it stays empty.
				if (string.IsNullOrEmpty(retVal))
				{
					int indexIpAddress = this.IndexIpAddress;
					if (0 <= indexIpAddress)
					{
						retVal = ScopedUri(MetaData.ListenUris[indexIpAddress].AbsoluteUri, SubnetIpAddress);
					}
					else if ( null != MetaData && null != MetaData.ListenUris && 0 < MetaData.ListenUris.Count)
					{
						retVal = ScopedUri(MetaData.ListenUris[0].AbsoluteUri, SubnetIpAddress);
					}
				}

				return retVal;
			}

			set
			{
				string pValue = value;
				if (!string.IsNullOrEmpty(pValue) && !string.IsNullOrEmpty(this.SubnetIpAddress) && NetUtilities.IsIPv6(this.SubnetIpAddress))
				{
					pValue = ScopedUri(pValue, this.SubnetIpAddress);
				}

				// A change is logged only when a non-empty value is being replaced by a different
				// one. The first assignment is silent.
				if (!String.IsNullOrEmpty(this.devMgmtServiceAddress) && 0 != string.Compare(this.devMgmtServiceAddress, pValue))
				{
					DiagnosticHelper.DetailedWriteLine("{0}: debug: DevMgmtServiceAddress: was: {1} is: {2}", DiagnosticHelper.CallersLocation, this.devMgmtServiceAddress, pValue);
				}
				this.devMgmtServiceAddress = pValue;
				OnPropertyChanged("DevMgmtServiceAddress");
			}
		}
		#endregion
		#region public string MediaServiceAddress
		/// <summary>
		/// public string MediaServiceAddress
		/// </summary>
		public string MediaServiceAddress
		{
			get
			{
				// Same rule as PtzServiceAddress: the http entry matching the current IP first,
				// then the entry of the preferred family, and finally the whole stored string.
				string[] partStrIP = mediaServiceAddress.Split(' ');
				foreach (String item in partStrIP)
				{
					if (!string.IsNullOrEmpty(item))
					{
						Uri uri = new Uri(item);
						if (0 == string.Compare(uri.Scheme, "http", StringComparison.OrdinalIgnoreCase)
							&& 0 == TORLEVO.Enterprise.NetUtilities.CompareIPAddress(this.IpAddress, uri.Host))
						{
							// Return only if match
							return item;
						}
					}
				}

				return FirstIPvSelect(mediaServiceAddress, this.PreferIPv6);
			}

			set
			{
				string pValue = value;
				if (!string.IsNullOrEmpty(pValue) && !string.IsNullOrEmpty(this.SubnetIpAddress) && NetUtilities.IsIPv6(this.SubnetIpAddress))
				{
					pValue = ScopedUri(pValue, this.SubnetIpAddress);
				}

				mediaServiceAddress = pValue;
				OnPropertyChanged("MediaServiceAddress");
			}
		}
		#endregion
		#region public string Scope
		/// <summary>
		/// public string Scope
		/// </summary>
		public string Scope
		{
			// Scope holds the escaped discovery scopes joined by spaces, rebuilt on every MetaData
			// assignment.
			get { return this.scope; }

			set
			{
				this.scope = value;
				OnPropertyChanged("Scope");
			}
		}
		#endregion
		#region public string Types
		/// <summary>
		/// public string Types
		/// </summary>
		public string Types
		{
			get { return this.types; }

			set
			{
				this.types = value;
				OnPropertyChanged("Types");
			}
		}
		#endregion
		#region public string NetworkIfToken
		/// <summary>
		/// public string NetworkIfToken
		/// </summary>
		public string NetworkIfToken
		{
			get { return this.networkIfToken; }

			set
			{
				this.networkIfToken = value;
				OnPropertyChanged("NetworkIfToken");
			}
		}
		#endregion
		#region public string DefaultMediaProfile
		/// <summary>
		/// public string DefaultMediaProfile
		/// </summary>
		public string DefaultMediaProfile
		{
			get { return this.defaultMediaProfile; }

			set
			{
				this.defaultMediaProfile = value;
				OnPropertyChanged("DefaultMediaProfile");
			}
		}
		#endregion
	}
}
