/*
 * Raw socket subclass that binds directly to a local NIC endpoint through BindPromiscious and
 * exposes RawSocketEvent. The string and address constructors all lead to the IPEndPoint
 * constructors, using port 0 when none is given. Without an explicit protocol the socket is opened
 * for UDP. The IsDisposed flag makes cleanup run once, whether it starts from the finalizer or
 * from an explicit Dispose.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace TORLEVO.Enterprise.OnvifClient
{
	public partial class Discovery
	{
		public partial class RawSocket : Socket
		{
			public	event RawSocketEventHandler RawSocketEvent;

			#region local ctors

				protected RawSocket(SocketInformation socketInformation)
					: base(socketInformation)
				{
				}
			
				protected RawSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
					: base(addressFamily, socketType, protocolType)
				{
				}

		#endregion

		#region Mindblowing blank address ctors

			public RawSocket(string nicAddress)					: this(NetUtilities.ParseIPAddress(nicAddress))			{ }
			public RawSocket(string nicAddress, int port)		: this(NetUtilities.ParseIPAddress(nicAddress), port)	{ }
			public RawSocket(IPAddress nicAddress)				: this(new IPEndPoint(nicAddress, 0))					{ }
			public RawSocket(IPAddress nicAddress, int port)	: this(new IPEndPoint(nicAddress, port))				{ }
			
			/// <summary>
			/// A SocketException from the bind is reported and rethrown, so construction fails.
			/// </summary>
			public RawSocket(IPEndPoint nicEndPoint)
				: base(nicEndPoint.AddressFamily, SocketType.Raw, ProtocolType.Udp)
			{
				try
				{
					Dbg.DebugTrace("calling: BindPromiscious( {0} )", nicEndPoint);
					BindPromiscious(nicEndPoint);
					Dbg.DebugTrace("called : BindPromiscious( {0} ) == {1}", nicEndPoint, LocalIPEndPoint);
				}
				catch(SocketException x)
				{
					Dbg.ReportException(x, "nicEndPoint = {0}", nicEndPoint);
					throw;
				}
			}
			public RawSocket(IPAddress nicAddress, ProtocolType protocol)				                : this(new IPEndPoint(nicAddress, 0), protocol)						{ }
			/// <summary>
			/// Here only SocketException propagates. Other bind exceptions are reported and
			/// swallowed unless they carry a thread abort, so the instance can be returned without
			/// a successful bind.
			/// </summary>
			public RawSocket(IPEndPoint nicEndPoint, ProtocolType protocol)				                : base (nicEndPoint.AddressFamily, SocketType.Raw, protocol)
			{
				try
				{
					BindPromiscious(nicEndPoint);
				}
				catch (SocketException x)
				{
					Dbg.ReportException(x, "nicEndPoint = {0}", nicEndPoint);
					throw;
				}
				catch (Exception x)
				{
					Dbg.ReportException(x, "nicEndPoint = {0}", nicEndPoint);
					if (Dbg.ContainsThreadAbortException(x)) { throw; }
				}
			}

		#endregion

		#region local Dtor or Dispose pattern

			/// <summary>
			/// Passes false so only unmanaged cleanup runs. The base.Dispose() in finally re-enters
			/// the override, which returns at once because IsDisposed is already set.
			/// </summary>
			~RawSocket()
			{
				try
				{
					Dispose(false);
				}
				catch(Exception x)
				{
					Dbg.ReportException(x, "Ignored in {0} finalizer", this.GetType().FullName);
					if (Dbg.ContainsThreadAbortException(x)) { throw; }
				}
				finally
				{	
					base.Dispose();
				}
			}

			protected override void Dispose(bool safeToDisposeManaged)
			{
				// The flag is set before any cleanup, so every second call returns immediately.
				if (IsDisposed) { return; }
				IsDisposed = true;

				if (safeToDisposeManaged)
				{
					try
					{
						// Close errors are ignored so the fields are still cleared and base
						// disposal still runs.
						Close();
					}
					catch
					{
					}
					_ar = null;
					_buffer                       = null;
					_localIEP                     = null;
					_localPhysicalAddress         = null;
					_remoteEP                     = null;
					_remoteIEP                    = null;
				}

				try
				{
					base.Dispose(safeToDisposeManaged);
				}
				catch
				{ 
				}
			}

			public  bool IsDisposed { get; private set; }

		#endregion



		#region local fields

			private PhysicalAddress			_localPhysicalAddress;

			protected byte[]				_buffer;
			protected IPEndPoint            _localIEP;
			protected EndPoint              _remoteEP;
			protected IPEndPoint            _remoteIEP;
		    protected IAsyncResult          _ar;

		#endregion
		}
	}
}
