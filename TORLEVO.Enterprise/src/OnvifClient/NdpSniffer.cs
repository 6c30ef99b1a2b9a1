/*
 * Sends ICMPv6 payloads through raw sockets kept one per local address, and turns received packets
 * into NDP events. Send checks its arguments first. Then, under _sync, it creates a RawSocket for
 * the local IP in _senders if none exists yet, hooks OnRawSocketEvent to it, starts its receive
 * and sends. OnRawSocketEvent parses each packet with NdpMessage.Create. For neighbor
 * advertisements it fills an NdpSnifferEventArgs and passes it through OnSimpleNdpSnifferEvent to
 * NdpSnifferEvent. The nested SimpleNdpSniffer is a separate receiver: it binds its own raw ICMPv6
 * socket to one IPv6 unicast address, and after Start each completed receive is parsed, raised
 * through SimpleNdpSnifferEvent and re-armed.
 */
using System;
namespace TORLEVO.Enterprise.OnvifClient
{
	public partial class Discovery
	{
		public partial class NdpSniffer : IDisposable
		{
			#region local sending methods

			/// <summary>
			/// Returns payload.Length when the sender socket accepts the datagram. Returns 0 when
			/// TrySend reports failure or no sender table exists. Argument errors throw before any
			/// socket is touched.
			/// </summary>
			private int Send(byte[] payload, System.Net.IPAddress localIP, System.Net.IPEndPoint targetIEP)
			{
				if (IsDisposed)	{ throw new ObjectDisposedException("This NdpSniffer instance is already Disposed.", ((Exception?)null)!); }
				if (payload == null)				{ throw new ArgumentNullException("payload"); }
				if (localIP == null)				{ throw new ArgumentNullException("localIP"); }
				if (targetIEP == null)				{ throw new ArgumentNullException("targetIEP"); }
				// An endpoint without an address is reported under the same parameter name as a
				// null endpoint.
				if (targetIEP.Address == null)		{ throw new ArgumentNullException("targetIEP"); }

				if (payload.Length == 0)			{ throw new ArgumentException("payload has a bad length: " + payload.Length.ToString(), "payload"); }
				// Sockets are keyed and bound by local address, so any address that
				// NetUtilities.IsUnicast rejects is refused here.
				if (!NetUtilities.IsUnicast(localIP))	{ throw new ArgumentException("localIP must be a unicast address ", "localIP"); }
				// Both parameter names go into one AggregateException because either side may have
				// the wrong family; for example, an IPv4 localIP with an IPv6 target fails here.
				if (localIP.AddressFamily != targetIEP.AddressFamily)
				{
					throw new AggregateException("localIP and targetIEP must be the same AddressFamily",
						new ArgumentException("localIP and targetIEP must be the same AddressFamily", "localIP"),
						new ArgumentException("localIP and targetIEP must be the same AddressFamily", "targetIEP"));
				}

				// _sync serializes creation and use of the per-address senders, so two callers for
				// the same address cannot both create a socket.
				lock (_sync)
				{
					// A null _senders table falls through to the warning and a result of 0.
					if (_senders != null)
					{
						if (!_senders.ContainsKey(localIP))
						{
							try
							{
								// The socket is stored in the table before the handler is attached
								// and the receive is started. If one of those later steps throws,
								// the entry stays in the table while the exception is reported and
								// rethrown.
								_senders[localIP] = new RawSocket(localIP, System.Net.Sockets.ProtocolType.IcmpV6);
								_senders[localIP].RawSocketEvent += new RawSocketEventHandler(OnRawSocketEvent);
								// Because the receive starts here, packets arriving on this socket
								// reach OnRawSocketEvent from the first send onward.
								_senders[localIP].BeginRawReceiveMessageFrom();
							}
							catch (Exception x)
							{
								Dbg.ReportException(x, "Send( #[{0}], {1}, {2} ).Create", payload.Length, localIP, targetIEP);
								throw;
							}

							try
							{
								// Port 0 means the bound endpoint has no port assigned yet. A
								// failure to fix it is reported but is not fatal unless it carries
								// a thread abort, so the send still goes ahead.
								if (_senders[localIP].LocalIPEndPoint.Port == 0)
								{
									_senders[localIP].FixLocalIPEndPointPort();
								}
							}
							catch (Exception x)
							{
								Dbg.ReportException(x, "Send( #[{0}], {1}, {2} ).FixLocalIPEndPointPort", payload.Length, localIP, targetIEP);
								if (Dbg.ContainsThreadAbortException(x)) { throw; }
							}
						}

						// Reached for both newly created and existing senders.
						if (_senders.ContainsKey(localIP))
						{
							try
							{
								// The bool from TrySend becomes a byte count: true gives
								// payload.Length (for example 72 for a 72-byte payload), and false
								// gives 0.
								return _senders[localIP].TrySend(payload, targetIEP) ? payload.Length : 0;
							}
							catch (Exception x)
							{
								Dbg.ReportException(x, "Send( #[{0}], {1}, {2} ).Send", payload.Length, localIP, targetIEP);
								throw;
							}
						}
					}
				}

				Dbg.WarningTrace("No NDP sender socket available for: {0}", localIP);
				return 0;
			}

		#endregion

		#region local sending resources - return NDPs?

						/// <summary>
						/// Runs for every packet received on any sender socket. An
						/// ObjectDisposedException raised while handling is only reported. Any
						/// other exception is reported, the socket args are dumped, and the
						/// exception is rethrown.
						/// </summary>
						private void OnRawSocketEvent(object sender, RawSocketEventArgs args)
						{
							// Packets arriving after disposal are dropped silently.
							if (IsDisposed) { return; }

							NdpSnifferEventArgs anEvent = new NdpSnifferEventArgs();

							try
							{
								// When Create returns null, the packet raises no event.
								anEvent.NdpMessage = NdpMessage.Create(args.RawSocketPacket.Data);
								if	(null != anEvent.NdpMessage)
								{
									// Only neighbor advertisements are forwarded; every other
									// parsed message type is discarded.
									if (anEvent.NdpMessage is NdpNeighborAdvertisement)
									{	
										anEvent.LocalNicInterfaceIndex	= args.LocalNicInterface;
										anEvent.LocalNicIPAddress		= args.LocalIPEndPoint.Address;
										// The addresses and MAC are rebuilt from their bytes, so
										// the event data does not share instances with the
										// socket's args.
										anEvent.RemoteIPAddress			= new System.Net.IPAddress(args.RemoteIPEndPoint.Address.GetAddressBytes());
										// For an advertisement, the target link-layer address
										// becomes RemoteMAC. It stays unset when the message
										// carries none.
										System.Net.NetworkInformation.PhysicalAddress localMAC = anEvent.NdpMessage.TargetMAC;
										if (null != localMAC) { anEvent.RemoteMAC = new System.Net.NetworkInformation.PhysicalAddress(localMAC.GetAddressBytes()); }

										try
										{
											// Subscriber exceptions are reported and contained
											// here so they do not reach the socket's receive path;
											// thread aborts are the exception and still propagate.
											OnSimpleNdpSnifferEvent(this, anEvent);
										}
										catch (Exception x)
										{
											Dbg.ReportException(x, "calling OnSimpleNdpSnifferEvent");
											if (Dbg.ContainsThreadAbortException(x)) { throw; }
										}
									}
								}
							}
							catch (ObjectDisposedException x)
							{
								Dbg.ReportException(x, "NdpSniffer( {0} ).OnRawSocketEvent(...)", args.LocalIPEndPoint.Address);
							}
							catch (Exception x)
							{
								Dbg.ReportException(x, "NdpSniffer( {0} ).OnRawSocketEvent(...)", args.LocalIPEndPoint.Address);
								args.dump("ndp?");
								throw;
							}
						}
						/// <summary>
						/// Virtual hook for derived classes. The delegate is copied to a local
						/// before the null check, so an unsubscribe on another thread between the
						/// check and the call cannot null it out.
						/// </summary>
						protected virtual void OnSimpleNdpSnifferEvent(object sender, NdpSnifferEventArgs anEvent)
						{
							if (IsDisposed) { return; }

							NdpSnifferEventHandler simpleEvent = NdpSnifferEvent;
							if (null != simpleEvent)
							{
								try
								{ 
									simpleEvent(this, anEvent); 
								}
								catch (Exception x)
								{
									Dbg.ReportException(x, "calling NdpSnifferEvent");
									if (Dbg.ContainsThreadAbortException(x)) { throw; }
								}
							}
						}

		#endregion

		#region class SimpleNdpSniffer : IDisposable - implementation

			/// <summary>
			/// Receiver for one IPv6 unicast address. The constructor opens and binds the socket,
			/// and Start arms one asynchronous receive. OnReceiveMessageFrom handles that receive
			/// and calls Start again, so one receive stays outstanding until the loop ends.
			/// </summary>
			private class SimpleNdpSniffer : IDisposable
			{
				public	System.Net.IPAddress	LocalAddress
				{
					get
					{
						if (IsDisposed) { throw new ObjectDisposedException("This SimpleNdpSniffer instance is already Disposed.", ((Exception?)null)!); }
						// Returns a new instance built from the stored address bytes, not the
						// stored object.
						return new System.Net.IPAddress(_localNIC.GetAddressBytes());
					}
				}

				public SimpleNdpSniffer(System.Net.IPAddress localNIC)
				{
					if	(null == localNIC) { throw new ArgumentNullException("localNIC"); }
					// Only IPv6 is accepted because the socket is opened for ICMPv6 in the
					// address's family.
					if	(System.Net.Sockets.AddressFamily.InterNetworkV6 != localNIC.AddressFamily) { throw new ArgumentException("localNIC must be IPv6", "localNIC"); }
					if	(!NetUtilities.IsUnicast(localNIC)) { throw new ArgumentException("localNIC must be unicast IPv6", "localNIC"); }

					try
					{
						_localNIC		= localNIC;
						_socket			= new System.Net.Sockets.Socket(_localNIC.AddressFamily, System.Net.Sockets.SocketType.Raw, System.Net.Sockets.ProtocolType.IcmpV6);
						// ReuseAddress on and ExclusiveAddressUse off allow this socket to bind
						// alongside other sockets on the same address.
						_socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, true);
						_socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ExclusiveAddressUse, false);
						// IPv6Only is set except when NetUtilities.IsWindowsXP is true.
						if (!NetUtilities.IsWindowsXP) { _socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.IPv6, System.Net.Sockets.SocketOptionName.IPv6Only, true); }
						// PacketInformation makes EndReceiveMessageFrom return
						// IPPacketInformation, which is where the receiving interface index is
						// read from.
						_socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.IPv6, System.Net.Sockets.SocketOptionName.PacketInformation, true);
						// Port 0 is used because raw ICMPv6 sockets carry no port.
						_socket.Bind(new System.Net.IPEndPoint(_localNIC, 0));
						// BeginReceiveMessageFrom needs an endpoint of the socket's family. The
						// IPv6 wildcard serves as that starting value and is overwritten with the
						// sender on each receive.
						_senderEP		= new System.Net.IPEndPoint(System.Net.IPAddress.IPv6Any, 0);
						_senderIEP		= _senderEP as System.Net.IPEndPoint;
						// Every receive reuses this single 8192-byte buffer, and the socket's
						// receive buffer is sized to match it.
						_buffer			= new byte[8192];
						_socket.ReceiveBufferSize	= _buffer.Length;
						_ar             = null;
					}
					catch (Exception x)
					{
						Dbg.ReportException(x, "SimpleNdpSniffer( {0} )", localNIC);
						throw;
					}
				}
				
				public void Dispose()
				{
					Dispose(true);
					GC.SuppressFinalize(this);
				}
				/// <summary>
				/// The disposed flag is set first so later callbacks see it and return. Close
				/// errors are swallowed, and the references and subscribers are dropped.
				/// </summary>
				protected internal virtual void Dispose(bool alsoDisposeManaged)
				{
					if (!IsDisposed)
					{
						IsDisposed = true;
						if (alsoDisposeManaged)
						{
							try
							{
								_socket.Close();
							}
							catch
							{
							}

							_ar = null;
							_socket = null;
							_localNIC = null;
							_senderEP = null;
							_senderIEP = null;
							_buffer = null;
							SimpleNdpSnifferEvent = null;
						}
					}
				}

				public	bool IsDisposed { get; private set; }				

				/// <summary>
				/// An ObjectDisposedException from the socket is only reported, which ends the
				/// receive loop without error; other exceptions are rethrown.
				/// </summary>
				public void Start()
				{
					if (IsDisposed) { throw new ObjectDisposedException("This SimpleNdpSniffer instance is already Disposed.", ((Exception?)null)!); }

					try
					{
						_ar = _socket.BeginReceiveMessageFrom(_buffer, 0, _buffer.Length, System.Net.Sockets.SocketFlags.None, ref _senderEP, new AsyncCallback(OnReceiveMessageFrom), null);
					}
					catch (ObjectDisposedException x)
					{
						Dbg.ReportException(x, "SimpleNdpSniffer( {0} ).Start()", _localNIC);
					}
					catch (Exception x)
					{
						Dbg.ReportException(x, "SimpleNdpSniffer( {0} ).Start()", _localNIC);
						throw;
					}
				}
				/// <summary>
				/// Completes one receive, parses it, raises the event and re-arms through Start. No
				/// re-arm happens when an ObjectDisposedException or NullReferenceException ends
				/// the loop.
				/// </summary>
				private void OnReceiveMessageFrom(IAsyncResult ar)
				{
					if (IsDisposed) { return; }

					int n = 0;
					NdpSnifferEventArgs argument = new NdpSnifferEventArgs();
					try
					{						
						System.Net.Sockets.SocketFlags flags = System.Net.Sockets.SocketFlags.None;
						System.Net.Sockets.IPPacketInformation	packetInfo;
						// n is the byte count of this datagram, and only _buffer[0..n) is parsed.
						// For example, a 32-byte message leaves the rest of the 8192 bytes
						// ignored.
						n = _socket.EndReceiveMessageFrom(ar, ref flags, ref _senderEP, out packetInfo);
						_senderIEP						= _senderEP as System.Net.IPEndPoint;
						argument.LocalNicInterfaceIndex = packetInfo.Interface;
						// The local address comes from the bound NIC, while the interface index
						// comes from packetInfo.
						argument.LocalNicIPAddress   	= new System.Net.IPAddress(_localNIC.GetAddressBytes());
						argument.RemoteIPAddress		= new System.Net.IPAddress(_senderIEP.Address.GetAddressBytes());

						argument.NdpMessage = NdpMessage.Create(_buffer, 0, n);
						// Data that cannot be parsed re-arms the receive without raising an event.
						if (null == argument.NdpMessage) { Start(); return; }
                            // RemoteMAC comes from the source link-layer address for types 133 to
                            // 135 and from the target link-layer address for 136. Types 1 to 4,
                            // 127 and 137 leave it unset. Any other type is traced with its
                            // options but is still raised.
                            switch(argument.NdpMessage.icmpv6Header.icmpv6Type)
                            {
                                case 133: // router solicitation
                                    argument.RemoteMAC	= argument.NdpMessage.SourceMAC;
                                    break;
                                case 134: // router advertisement
                                    argument.RemoteMAC	= argument.NdpMessage.SourceMAC;
                                    break;
                                case 135: // neighbor solicitation
                                    argument.RemoteMAC	= argument.NdpMessage.SourceMAC;
                                    break;
                                case 136: // neighbor advertisement
                                    argument.RemoteMAC	= argument.NdpMessage.TargetMAC;
                                    break;
                                case 1:
                                case 2:
                                case 3:
                                case 4:
                                case 127:
                                case 137:
                                    break;
                                default:
                                    Dbg.WarningTrace("NDP message that is not an NDP message!");
                                    Dbg.WarningTrace("..{0}", argument.NdpMessage);
                                    for(int i=0; i<argument.NdpMessage.options.Count; i++){ Dbg.WarningTrace("...opts[{0}] = {1}", i, argument.NdpMessage.options[i].ToString()); }
                                    break;                            
                            }


						// The delegate is copied to a local so an unsubscribe between the null
						// check and the call cannot cause a null call.
						NdpSnifferEventHandler e = SimpleNdpSnifferEvent;
						if (null != e)
						{
							try
							{
								e(this, argument);
							}
							catch (Exception x)
							{
								Dbg.ReportException(x, "calling SimpleNdpSnifferEvent");
								if (Dbg.ContainsThreadAbortException(x)) { throw; }
							}
						}

						// The receive is re-armed only after the subscribers return, so handler
						// calls for this sniffer never overlap.
						Start();
					}
					catch (ObjectDisposedException x)
					{
						Dbg.ReportException(x, "SimpleNdpSniffer( {0} ).OnReceiveMessageFrom(ar)", _localNIC);
					}
					catch (NullReferenceException x)
					{
						Dbg.ReportException(x, "SimpleNdpSniffer( {0} ).OnReceiveMessageFrom(ar)", _localNIC);
					}
					catch (System.Net.Sockets.SocketException x)
					{
						// A failed receive (e.g. an oversized datagram) re-arms the receive as well.
						Dbg.ReportException(x, "SimpleNdpSniffer( {0} ).OnReceiveMessageFrom(ar)", _localNIC);
						// If the re-arm itself fails, the failure is reported and swallowed unless
						// it carries a thread abort.
						try { Start(); }
						catch (Exception x2) { Dbg.ReportException(x2, "SimpleNdpSniffer( {0} ).Start()", _localNIC); if (Dbg.ContainsThreadAbortException(x2)) { throw; } }
					}
					catch (Exception x)
					{
						// Any other exception is logged with the partly filled args and the parsed
						// message's options, then rethrown.
						Dbg.ReportException(x, "SimpleNdpSniffer( {0} ).OnReceiveMessageFrom(ar)", _localNIC);
						Dbg.ErrorTrace("packet : {2} == {3} via [{0}] {1}",
							argument.LocalNicInterfaceIndex, argument.LocalNicIPAddress, argument.RemoteMAC, argument.RemoteIPAddress);
						argument.NdpMessage.dump("packet.");
						for(int i=0; i<argument.NdpMessage.options.Count; i++) { argument.NdpMessage.options[i].dump("packet.."); }
						throw;
					}
				}
			
				/// <summary>
				/// This is a public delegate field, not an event. Dispose sets it to null, which
				/// drops all subscribers.
				/// </summary>
				public	NdpSnifferEventHandler SimpleNdpSnifferEvent;

				private	System.Net.IPAddress			_localNIC;
				private	System.Net.Sockets.Socket		_socket;
				private	System.Net.EndPoint				_senderEP;
				private	System.Net.IPEndPoint			_senderIEP;
				private	byte[]							_buffer;
				private	IAsyncResult					_ar;
			}

		#endregion
		}
	}
}
