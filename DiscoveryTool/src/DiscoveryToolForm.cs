/*
 * Handles device-discovery events for the main form and keeps the shared deviceData store and the
 * device list view in step with them. Events raised off the UI thread are re-dispatched by
 * starting a task that calls Invoke. Incoming devices are matched to known ones by MAC address and
 * added to deviceData, unless the user canceled the search, in which case they go to
 * RememberLostDevices. They are then populated, and given snapshots, on background threads. Search
 * options are kept as '+'-joined tokens in application settings and exposed as boolean properties.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Microsoft.VisualBasic.PowerPacks;

using TORLEVO.Enterprise;

using System.ServiceModel;
using System.ServiceModel.Description;

using System.ServiceModel.Discovery;
using Microsoft.Win32;
using System.Security.Permissions;

namespace DiscoveryTool {
	public partial class DiscoveryToolForm : Form {
		/// <summary>
		/// Mirrors one changed Device property into its list row. Rows are found by a Tag holding
		/// the UrnUuid, compared case-insensitively, and a device with no row is only traced. Only
		/// the column for the named property is rewritten, but the image index and tooltip are
		/// recomputed on every accepted call.
		/// </summary>
		void device_PropertyChanged( object sender, PropertyChangedEventArgs e ) {
			if( sender == null ) {
				Dbg.ErrorTrace( "sender is null" );
				return;
			}
			if( e == null ) {
				Dbg.ErrorTrace( "e is null" );
				return;
			}
			var dev = sender as Device;
			if( dev == null ) {
				Dbg.ErrorTrace( "sender is {0}", sender.GetType().Name );
				return;
			}
			// Off the UI thread the handler re-enters itself through Invoke from a pool task
			// rather than calling Invoke directly. The thread that raised the event therefore
			// returns at once instead of blocking until the UI thread runs the update.
			if( InvokeRequired ) {
				Dbg.ErrorTrace( "InvokeRequired! but Invoke is likely to cause deadlock: ( {0} ) {1}", e.PropertyName, dev );
				Task.Factory.StartNew( () => {
				Dbg.DebugTrace( "( {0} ) {1}", e.PropertyName, dev );
				Invoke( (PropertyChangedEventHandler)device_PropertyChanged, sender, e);
				  });
				return;
			}
			using( new SpinCursor( ) ) {
				var targetItem = (ListViewItem)null;
				foreach( ListViewItem item in devicesListView.Items ) {
					if( ((string)item.Tag).Equals( dev.UrnUuid, StringComparison.OrdinalIgnoreCase ) ) {
						targetItem = item;
						break;
					}
				}
				if( targetItem == null ) {
					Dbg.WarningTrace( "ignore: ( {0} ) {1}", e.PropertyName, dev );
					return;
				}
				Dbg.DebugTrace( "( {0} ) {1}", e.PropertyName, dev );

				// The row text is the status label built from both name and IP, so a change to
				// either rebuilds it. Sub-items 1 to 8 hold name, friendly name, short IP, model,
				// hardware id, manufacturer, firmware and MAC; the model column is refreshed when
				// the property name equals AUTOCONFIG_MODEL.
				if( e.PropertyName.Equals( "DeviceName" ) || e.PropertyName.Equals( "IpAddress" ) ) {
					targetItem.Text = GetStatusLabel( dev.DeviceName, dev.IpAddress );
				}
				if( e.PropertyName.Equals( "DeviceName" ) ) {
					targetItem.SubItems[1].Text = dev.DeviceName;
				}
				if( e.PropertyName.Equals( "FriendlyName" ) ) {
					targetItem.SubItems[2].Text = dev.FriendlyName;
				}
				if( e.PropertyName.Equals( "IpAddress" ) ) {
					targetItem.SubItems[3].Text = ShortIPAddress(dev.IpAddress);
				}
				if( e.PropertyName.Equals( AUTOCONFIG_MODEL ) ) {
					targetItem.SubItems[4].Text = dev.Model;
				}
				if( e.PropertyName.Equals( "HardwareID" ) ) {
					targetItem.SubItems[5].Text = dev.HardwareID;
				}
				if( e.PropertyName.Equals( "Manufacturer" ) ) {
					targetItem.SubItems[6].Text = dev.Manufacturer;
				}
				if( e.PropertyName.Equals( "FirmwareVersion" ) ) {
					targetItem.SubItems[7].Text = dev.FirmwareVersion;
				}
				if( e.PropertyName.Equals( "MacAddress" ) ) {
					targetItem.SubItems[8].Text = dev.MacAddress;
				}
				if( e.PropertyName.Equals( "FoundOnLatestSearch" ) || e.PropertyName.Equals( "IsVisibleFromNic" ) ) {
					SetListViewItemColor( targetItem, dev );
				}
				targetItem.ImageIndex = GetImageIndex( dev );
				targetItem.ToolTipText = GetTooltip( dev );
			}
		}

		/// <summary>
		/// Marshals a single detection to AddNewDevice on the UI thread. An exception from the
		/// Invoke is reported inside the pool task, so it does not stay unobserved there.
		/// </summary>
		void OnNewDeviceDetected( object sender, NewDeviceArgs e ) {
			if( InvokeRequired ) {
				Task.Factory.StartNew( () => {
				try {
					Invoke( new NewDeviceDelegate( AddNewDevice ), e.newDevice, e.populate );
				} catch( Exception exc ) {
					Dbg.ReportException( exc );
				}
				  } );
				return;
			}
			AddNewDevice( e.newDevice, e.populate );
		}

		/// <summary>
		/// A removal does not delete anything: RemovedDevice marks the device Offline in
		/// deviceData.
		/// </summary>
		void OnDeviceRemoved( object sender, RemovedDeviceArgs e ) {
			Dbg.DebugTrace( " ( ..., {0} )", e.uuid );
			if( InvokeRequired ) {
				Task.Factory.StartNew( () => {
				try {
					Invoke( new RemovedDeviceDelegate( RemovedDevice ), e.uuid );
				} catch( Exception exc ) {
					Dbg.ReportException( exc );
				}
				  } );
				return;
			}
			RemovedDevice( e.uuid );
		}

		/// <summary>
		/// An event without an IP takes it from xAddress and writes it back onto the event args, so
		/// the marshalled call sees it. If xAddress cannot be parsed, the event is dropped after an
		/// error trace.
		/// </summary>
		void OnNonNvtDetected( object sender, NonNvtDeviceArgs e ) {
			if( string.IsNullOrEmpty( e.ipAddress ) ) {
				var ip = (IPAddress)null;
				if( NetUtilities.TryParseIPAddress( e.xAddress, out ip ) ) {
					e.ipAddress = ip.ToString();
				} else {
					Dbg.ErrorTrace( "( ..., [nic={0}, ip={1}, adr={2}] )", e.nicAddress, e.ipAddress, e.xAddress );
					return;
				}
			}
			if( InvokeRequired ) {
				Task.Factory.StartNew( () => {
				try {
					Invoke( new NonNvtDeviceDelegate( NonNvtDevice ), e.nicAddress, e.ipAddress );
				} catch( Exception exc ) {
					Dbg.ReportException( exc );
				}
				  } );
				return;
			}
			NonNvtDevice( e.nicAddress, e.ipAddress );
		}

		/// <summary>
		/// Batch form that re-enters itself through Invoke. A stored device with the same MAC is
		/// flagged FoundOnLatestSearch, and if it is the very same object nothing more is done for
		/// it. A true result from AddDevice sets postponedDisplayUpdate, which is handed to
		/// DelayedUpdateList once after the loop.
		/// </summary>
		void OnNewDeviceCollectionDetected( object sender, NewDeviceCollectionArgs e ) {
			if( InvokeRequired ) {
				if( DiagnosticHelper.IsUberDiagnosticsMode( ) )
					Dbg.DebugTrace( "( ..., #[{0}] ) InvokeRequired", e.newDevices.Count );
				Task.Factory.StartNew( () => {
				try {
					if( DiagnosticHelper.IsUberDiagnosticsMode( ) )
						Dbg.DebugTrace( "( ..., #[{0}] ) Invoking", e.newDevices.Count );
					Invoke( new Action<object, NewDeviceCollectionArgs>( ( ss, ee ) => OnNewDeviceCollectionDetected( ss, ee ) ), sender, e );
				} catch( Exception exc ) {
					Dbg.ReportException( exc );
				}
				  } );
				return;
			}
			if( DiagnosticHelper.IsUberDiagnosticsMode( ) )
				Dbg.DebugTrace( "( ..., #[{0}] ) Invoked", e.newDevices.Count );
			bool postponedDisplayUpdate = false;
			foreach( var newDevEvent in e.newDevices ) {
				var incomingDevice = newDevEvent.newDevice;
				var oldDevice = deviceData.GetDeviceByMAC( incomingDevice.MacAddress );
				if( oldDevice != null ) {
					oldDevice.FoundOnLatestSearch = true;
					if( oldDevice == incomingDevice ) {
						continue;
					}
				}
				if( this.deviceData.AddDevice( incomingDevice ) ) {
					postponedDisplayUpdate = true;
				}
				// After AddDevice the store may still hold a different object for this MAC, so the
				// found flag goes on the stored instance. For example, with A stored and an
				// incoming B carrying A's MAC, A is the one marked.
				if( FilterShowDevice( incomingDevice, false ) ) {
					oldDevice = deviceData.GetDeviceByMAC( incomingDevice.MacAddress );
					if( oldDevice != null && oldDevice != incomingDevice ) {
						if( DiagnosticHelper.IsAdvancedMode( ) ) {
							Dbg.DebugTrace( "incomingDevice: {0}", incomingDevice );
							Dbg.DebugTrace( "existingDevice: {0}", oldDevice );
						}
						incomingDevice = null;
						incomingDevice = oldDevice;
						oldDevice = null;
					}
					incomingDevice.FoundOnLatestSearch = true;
				}
			}
			this.DelayedUpdateList( postponedDisplayUpdate );
		}

		/// <summary>
		/// Returns the object deviceData holds for the device's MAC afterwards: the incoming one if
		/// it was already stored or was accepted, or the earlier one if the store kept that. It
		/// returns null for null input or a canceled search, and in the canceled case the device is
		/// passed to RememberLostDevices. Any stored match is flagged FoundOnLatestSearch first.
		/// </summary>
		Device AddDeviceInDeviceData( Device incomingDevice ) {
			if( incomingDevice == null ) {
				return null;
			}
			if( DiagnosticHelper.IsUberDiagnosticsMode( ) )
				Dbg.DebugTrace( ".incomingDevice = {0}", incomingDevice );
			var existingDevice = deviceData.GetDeviceByMAC( incomingDevice.MacAddress );
			if( existingDevice != null ) {
				if( DiagnosticHelper.IsUberDiagnosticsMode( ) )
					Dbg.DebugTrace( ".existingDevice = {0}", existingDevice );
				existingDevice.FoundOnLatestSearch = true;
				if( existingDevice == incomingDevice ) {
					if( DiagnosticHelper.IsUberDiagnosticsMode( ) )
						Dbg.WarningTrace( "in memory already: {0}", incomingDevice );
					return incomingDevice;
				}
			}
			using( new TimeThis( "deviceData.AddDevice( {0} )", incomingDevice ) ) {
				if( userCanceledSearchQuery ) {
					Dbg.DebugTrace( "User Canceled during Search! lost device: {0}", incomingDevice );
					RememberLostDevices( incomingDevice );
					return null;
				} else {
					var newData = deviceData.AddDevice( incomingDevice );
					Dbg.DebugTrace( ".serious Add = {0}", newData );
				}
			}
			// Looks the MAC up again because AddDevice may keep an earlier instance. Callers then
			// continue with the stored object, so later changes reach it rather than a copy.
			existingDevice = deviceData.GetDeviceByMAC( incomingDevice.MacAddress );
			if( existingDevice != null && existingDevice != incomingDevice ) {
				Dbg.DebugTrace( "=existingDevice = {0}", existingDevice );
				incomingDevice = null;
				incomingDevice = existingDevice;
				existingDevice = null;
			}
			return incomingDevice;
		}

		/// <summary>
		/// UI-thread entry for one detected device. During a canceled search the device is only
		/// remembered as lost. A thread abort caught here sets the cancel flag, remembers the
		/// device and is rethrown; other exceptions are reported and swallowed.
		/// </summary>
		void AddNewDevice( Device dev, bool populateSnapshot ) {
			if( dev == null ) {
				Dbg.ReportException( new ArgumentNullException( "dev", "Can't AddNewDevice when it is null!" ) );
				return;
			}
			using( new TimeThis( "( {0}, {1} )", dev, populateSnapshot ) ) {
				try {
					if( userCanceledSearchQuery ) {
						Dbg.DebugTrace( "User Canceled during Search! lost device: {0}", dev );
						RememberLostDevices( dev );
					} else {
						var postponedDisplayUpdate = AddNewDevicePostponeDisplayUpdate( dev, populateSnapshot );
						DelayedUpdateList( postponedDisplayUpdate );
					}
				} catch( Exception exc ) {
					DiagnosticHelper.ReportException( exc, "while in AddNewDevice" );
					if( Dbg.ContainsThreadAbortException( exc ) ) {
						userCanceledSearchQuery = true;
						Dbg.DebugTrace( "User Canceled during Search! lost device: {0}", dev );
						RememberLostDevices( dev );
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Stores the device and calls CommunicationSuccessful on the resulting object. If it has
		/// an IP, a below-normal-priority thread populates it through deviceControl. If population
		/// succeeds and populateSnapshot is still set, the thread fetches a snapshot asynchronously
		/// when none exists, or else adds the existing one to the image list. Devices the filter
		/// hides get populateSnapshot cleared, so no snapshot work is done for them.
		/// </summary>
		bool AddNewDevicePostponeDisplayUpdate( Device incomingDevice, bool populateSnapshot ) {
			var postponedDisplayUpdate = false;
			var ignoreReadyForDisplay = false;
			// MelralinDevice results and ONVIF Hello messages are filtered without the
			// ready-for-display check, since they are expected to be displayable before population
			// finishes.
			if( incomingDevice is MelralinDevice ) {
				ignoreReadyForDisplay = true;
			}
			if( incomingDevice is OnvifDevice ) {
				if( ( incomingDevice as OnvifDevice ).MessageType == "Hello" ) {
					ignoreReadyForDisplay = true;
				}
			}
			if( FilterShowDevice( incomingDevice, ignoreReadyForDisplay ) == false ) {
				Dbg.DebugTrace( "device will not be displayed, so will not have shapshot 'populated': {0}", incomingDevice );
				populateSnapshot = false;
			}
			using( new TimeThis( "( {0}, {1} )", incomingDevice, populateSnapshot ) ) {
				try {
					// A null result, as after a cancel, leaves the original object in use, and it
					// is still marked as communicating.
					var newDevice = this.AddDeviceInDeviceData( incomingDevice );
					if( newDevice != null ) {
						incomingDevice = null;
						incomingDevice = newDevice;
						newDevice = null;
					}
					incomingDevice.CommunicationSuccessful( );
					if( !string.IsNullOrEmpty( incomingDevice.IpAddress ) ) {
						// The device and flag travel as an object[] through
						// ParameterizedThreadStart. Exceptions are caught inside the thread body
						// so that none escapes unhandled on that thread.
						new Thread( new ParameterizedThreadStart( o => {
						try {
							using( new ThreadLifetime( ) ) {
								var args = (object[])o;
								var dev = (Device)args[0];
								var popSnap = (bool)args[1];
								if( deviceControl.PopulateDevice( dev ) ) {
									if( popSnap ) {
										if( dev.Snapshot == null )
											UpdateImageAsync( dev );
										else
											AddSnapshotToImageList( dev, false );
									}
								}
							}
						} catch( Exception exc ) {
							Dbg.ReportException( exc, "ignored {0}", Dbg.ThreadName );
						}
					} ) ) { Priority = ThreadPriority.BelowNormal }.Start( new object[] { incomingDevice, populateSnapshot } );
					} else {
						Dbg.WarningTrace( "####################################################################################################" );
						Dbg.WarningTrace( "Device detection without IP Address?! {0}", incomingDevice );
						Dbg.WarningTrace( "####################################################################################################" );
					// Without an IP the device is looked up by UrnUuid instead. A found device is
					// set Online unless it is conflicted or upgrading firmware, so those states
					// are not overwritten. A device not found is traced, sent to syslog and
					// remembered as lost.
					var existingDevice = deviceData.GetDevice( incomingDevice.UrnUuid );
					if( existingDevice != null ) {
						if( existingDevice != incomingDevice ) {
							Dbg.ErrorTrace( "SameDevice but not SameObject, information may be lost!" );
							DiagnosticHelper.DetailedWriteLine( "[{0}] == {1}, {2,-6}, {3} {4}", "?", existingDevice.MacAddress, existingDevice.DeviceType, existingDevice.UrnUuid, existingDevice.IpAddress );
							DiagnosticHelper.DetailedWriteLine( "[{0}] != {1}, {2,-6}, {3} {4}", "?", incomingDevice.MacAddress, incomingDevice.DeviceType, incomingDevice.UrnUuid, incomingDevice.IpAddress );
						}
						if( !existingDevice.IsConflicted && ( DeviceStatus.UpgradingFirmware != existingDevice.CurrentStatus ) ) {
							existingDevice.CurrentStatus = DeviceStatus.Online;
						}
					} else {
						Dbg.ErrorTrace( "Say What? incoming device not in known list at this point?" );
						Dbg.ErrorTrace( "LOST: {0}", incomingDevice );
						SyslogClient.Instance.Send( SyslogFacility.LOG_USER, SyslogSeverity.Warning, "LOST: {0}", incomingDevice );
						Dbg.DebugTrace( "User Canceled during Search! lost device: {0}", incomingDevice );
						RememberLostDevices( incomingDevice );
					}
				}
				} catch( Exception exc ) {
					Dbg.ReportException( exc, "AddNewDevicePostponeDisplayUpdate( {0}, {1} )", incomingDevice, populateSnapshot );
					// A thread abort marks the search canceled and is rethrown; anything else is
					// only reported.
					if( Dbg.ContainsThreadAbortException( exc ) ) {
						userCanceledSearchQuery = true;
						throw;
					}
				}
			}
			return postponedDisplayUpdate;
		}

		/// <summary>
		/// Starts an asynchronous refresh for each selected device. dev tracks the current one so
		/// the error report can name its IP.
		/// </summary>
		void UpdateSnapshot( ) {
			var dev = (Device)null;
			try {
				foreach( var item in GetSelectedDevices( ) ) {
					dev = item;
					UpdateSnapshotAsync( dev );
				}
			} catch( Exception exc ) {
				DiagnosticHelper.ReportException( exc, "while in UpdateSnapshot for {0}", dev == null ? "null" : dev.IpAddress );
				if( Dbg.ContainsThreadAbortException( exc ) ) {
					userCanceledSearchQuery = true;
					throw;
				}
			}
		}

		/// <summary>
		/// Subscribes the one-shot handler before starting the task, so the Snapshot change raised
		/// by the assignment is seen. The result is assigned even when it is null, which still lets
		/// the handler unsubscribe.
		/// </summary>
		void UpdateSnapshotAsync( Device device ) {
			device.PropertyChanged += device_SnapshotPropertyChanged;
			Task.Factory.StartNew( ( ) => {
				using( new TimeThis( "GetUpdatedSnapshot( {0} )", device ) ) {
					device.Snapshot = DeviceControl.Instance.GetUpdatedSnapshot( device );
				}
				if( device.Snapshot == null )
					Dbg.WarningTrace( "No new snapshot for: {0}", device );
			} );
		}

		/// <summary>
		/// Unsubscribes on the first Snapshot change, so each subscription serves one fetch. A null
		/// snapshot ends there. Otherwise it runs on the UI thread through Invoke, which blocks the
		/// calling task until done. There it stores the snapshot with forceUpdate set, even when no
		/// row exists, and then points the row's image at it.
		/// </summary>
		void device_SnapshotPropertyChanged( object sender, PropertyChangedEventArgs e ) {
			var device = sender as Device;
			if( device != null && e.PropertyName.Equals( "Snapshot" ) ) {
				Dbg.DebugTrace( "(...)" );
				device.PropertyChanged -= device_SnapshotPropertyChanged;
				if( device.Snapshot == null ) {
					Dbg.WarningTrace( "No snapshot for: {0}", device );
					return;
				}
				device.FoundOnLatestSearch = true;
				this.Invoke( new Action<Device>( d => {
					using( new SpinCursor( "AddSnapshotToImageList( {0} )", device ) ) {
						var targetItem = (ListViewItem)null;
						foreach( ListViewItem item in devicesListView.Items ) {
							if( ( (string)item.Tag ).Equals( device.UrnUuid, StringComparison.OrdinalIgnoreCase ) ) {
								targetItem = item;
								break;
							}
						}
						using( new TimeThis( "device_SnapshotPropertyChanged: AddSnapshotToImageList: {0}", device ) ) {
							AddSnapshotToImageList( device, true );
						}
						if( targetItem == null ) {
							Dbg.WarningTrace( "No display line for: {0}", device );
							return;
						}
						targetItem.ImageIndex = GetImageIndex( device );
					}
				} ), device );
			}
		}

		/// <summary>
		/// A snapshot index of 0 means the device has no slot yet. Without forceUpdate an existing
		/// slot is left as it is; otherwise the snapshot is scaled to LargeImageWidth by
		/// LargeImageHeight and either appended or replaces the slot. Called off the UI thread, it
		/// invokes itself and returns 0 instead of the real index.
		/// </summary>
		int AddSnapshotToImageList( Device dev, bool forceUpdate ) {
			if( InvokeRequired ) {
				Invoke( new Action( ( ) => AddSnapshotToImageList( dev, forceUpdate ) ) );
				return 0;
			}
			var index = 0;
			try {
				var found = false;
				index = GetSnapshotImageIndex( dev.UrnUuid );
				if( !forceUpdate ) {
					found = ( 0 != index );
				}
				var s = GetStatusImageIndex( dev );
				if( dev.Snapshot != null && !found ) {
					var img = ScaleImageToFit( dev.Snapshot, LargeImageWidth, LargeImageHeight );
					// A new slot takes its index from devicesSnapshotList; for example, a count of
					// 7 after the add gives index 6. The status image s is appended to
					// devicesImageList at the same time.
					if( index == 0 ) {
						devicesSnapshotList.Images.Add( img );
						index = devicesSnapshotList.Images.Count - 1;
						Dbg.DebugTrace( "add devicesImageList.Images[{0}] as [{1}]", index, s );
						devicesImageList.Images.Add( devicesImageList.Images[s] );
					} else if( index != 0 ) {
						// The replaced image is disposed before the new one is stored in its slot.
						if( devicesSnapshotList.Images[index] != null ) {
							devicesSnapshotList.Images[index].Dispose( );
						}
						devicesSnapshotList.Images[index] = img;
						Dbg.DebugTrace( "set devicesImageList.Images[{0}] as [{1}]", index, s );
						devicesImageList.Images[index] = devicesImageList.Images[s];
					}
				}
				// loadedSnapshots holds uuid/index pairs matched case-insensitively. An existing
				// pair is overwritten in place, so this path keeps one entry per uuid. It records
				// the index even when no image changed, which may be 0.
				var e = new KeyValuePair<string, int>( dev.UrnUuid, index );
				var exists = false;
				for (var i = 0; i < loadedSnapshots.Count; i++) {
					if( loadedSnapshots[i].Key.Equals( dev.UrnUuid, StringComparison.OrdinalIgnoreCase ) ) {
						loadedSnapshots[i] = e;
						exists = true;
						break;
					}
				}
				if (!exists) {
					loadedSnapshots.Add(e);
				}
			} catch( Exception exc ) {
				DiagnosticHelper.ReportException( exc, "while in AddSnapshotToImageList" );
				if( Dbg.ContainsThreadAbortException( exc ) ) {
					userCanceledSearchQuery = true;
					throw;
				}
			}
			Dbg.DebugTrace( "return: {0} for {1}", index, dev );
			return index;
		}

		/// <summary>
		/// Marks the device Offline and schedules a list refresh without a postponed update.
		/// </summary>
		void RemovedDevice( string uuid ) {

			using( new SpinCursor( "RemovedDevice( {0} )", uuid ) ) {
				try {
					deviceData.SetStatus( uuid, DeviceStatus.Offline);
					DelayedUpdateList( false );
				} catch( Exception exc ) {
					DiagnosticHelper.ReportException( exc, "while in RemovedDevice" );
					if( Dbg.ContainsThreadAbortException( exc ) ) {
						userCanceledSearchQuery = true;
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Passes a non-NVT detection to UpdateNonNvtList, with the same cancel-on-abort handling
		/// as the other handlers.
		/// </summary>
		void NonNvtDevice( string nicAddress, string ipAddress ) {
			try {
				UpdateNonNvtList( nicAddress, ipAddress );
			} catch( Exception exc ) {
				DiagnosticHelper.ReportException( exc, "while in NonNvtDevice" );
				if( Dbg.ContainsThreadAbortException( exc ) ) {
					userCanceledSearchQuery = true;
					throw;
				}
			}
		}
		#region current service discovery settings

		/// <summary>
		/// The getter is a substring test on the upper-cased setting, so any token containing CGI
		/// counts. The setter splits on '+', adds the token if no case-insensitive match exists,
		/// removes it on false and rejoins. For example, "ONVIF" set true becomes "ONVIF+CGI", and
		/// "CGI+ONVIF" set false becomes "ONVIF".
		/// </summary>
		public bool SearchCgi {
			get { return Properties.Settings.Default.SearchProtocol.ToUpperInvariant( ).Contains( "CGI" ); }
			set {
				var rawProtocols = new List<string>( Properties.Settings.Default.SearchProtocol.Split( '+' ) );
				if( value ) {
					if( !rawProtocols.Any( X => ( 0 == string.Compare( X, "CGI", StringComparison.OrdinalIgnoreCase ) ) ) ) {
						rawProtocols.Add( "CGI" );
					}
				}
				if( !value ) {
					if( rawProtocols.Any( X => ( 0 == string.Compare( X, "CGI", StringComparison.OrdinalIgnoreCase ) ) ) ) {
						rawProtocols.Remove( "CGI" );
					}
				}
				Properties.Settings.Default.SearchProtocol = string.Join( "+", rawProtocols );
			}
		}

		/// <summary>
		/// Same token handling as SearchCgi, for ONVIF in SearchProtocol.
		/// </summary>
		public bool SearchOnvif {
			get { return Properties.Settings.Default.SearchProtocol.ToUpperInvariant( ).Contains( "ONVIF" ); }
			set {
				var rawProtocols = new List<string>( Properties.Settings.Default.SearchProtocol.Split( '+' ) );
				if( value ) {
					if( !rawProtocols.Any( X => ( 0 == string.Compare( X, "ONVIF", StringComparison.OrdinalIgnoreCase ) ) ) ) {
						rawProtocols.Add( "ONVIF" );
					}
				}
				if( !value ) {
					if( rawProtocols.Any( X => ( 0 == string.Compare( X, "ONVIF", StringComparison.OrdinalIgnoreCase ) ) ) ) {
						rawProtocols.Remove( "ONVIF" );
					}
				}
				Properties.Settings.Default.SearchProtocol = string.Join( "+", rawProtocols );
			}
		}

		/// <summary>
		/// Same pattern on NicGroup. For example, "IPv6" set true becomes "IPv6+IPv4", and the
		/// token is appended as "IPv4".
		/// </summary>
		public bool SearchIPv4 {
			get { return Properties.Settings.Default.NicGroup.ToUpperInvariant( ).Contains( "IPV4" ); }
			set {
				var rawFrameworks = new List<string>( Properties.Settings.Default.NicGroup.Split( '+' ) );
				if( value ) {
					if( !rawFrameworks.Any( X => ( 0 == string.Compare( X, "IPv4", StringComparison.OrdinalIgnoreCase ) ) ) ) {
						rawFrameworks.Add( "IPv4" );
					}
				}
				if( !value ) {
					if( rawFrameworks.Any( X => ( 0 == string.Compare( X, "IPv4", StringComparison.OrdinalIgnoreCase ) ) ) ) {
						rawFrameworks.Remove( "IPv4" );
					}
				}
				Properties.Settings.Default.NicGroup = string.Join( "+", rawFrameworks );
			}
		}

		/// <summary>
		/// Same as SearchIPv4, for the IPv6 token in NicGroup.
		/// </summary>
		public bool SearchIPv6 {
			get { return Properties.Settings.Default.NicGroup.ToUpperInvariant( ).Contains( "IPV6" ); }
			set {
				var rawFrameworks = new List<string>( Properties.Settings.Default.NicGroup.Split( '+' ) );
				if( value ) {
					if( !rawFrameworks.Any( X => ( 0 == string.Compare( X, "IPv6", StringComparison.OrdinalIgnoreCase ) ) ) ) {
						rawFrameworks.Add( "IPv6" );
					}
				}
				if( !value ) {
					if( rawFrameworks.Any( X => ( 0 == string.Compare( X, "IPv6", StringComparison.OrdinalIgnoreCase ) ) ) ) {
						rawFrameworks.Remove( "IPv6" );
					}
				}
				Properties.Settings.Default.NicGroup = string.Join( "+", rawFrameworks );
			}
		}
		#endregion

		/// <summary>
		/// Walks deviceData.detectedDevices in order and keeps those that pass FilterShowDevice. A
		/// later device whose UrnUuid matches one already kept, ignoring case, is dropped, so the
		/// first one wins. Each check scans the kept list, so the cost grows with the square of the
		/// device count.
		/// </summary>
		List<Device> get_filtered_list( bool ignoreReadyForDisplay = false ) {
			var filteredList = new List<Device>();
			foreach( var dev in deviceData.detectedDevices ) {
				if( FilterShowDevice( dev, ignoreReadyForDisplay ) ) {
					if( !filteredList.Any( X => X.UrnUuid.Equals( dev.UrnUuid, StringComparison.OrdinalIgnoreCase ) ) ) {
						filteredList.Add( dev );
					}
				}
			}
			return filteredList;
		}
	}
}
