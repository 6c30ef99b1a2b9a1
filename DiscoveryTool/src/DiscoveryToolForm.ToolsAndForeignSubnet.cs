/*
 * Commands from the device grid's tools menu. Two of them open the manage-users and maintenance
 * dialogs, and afterwards sync their results back into the shared device list and the stored
 * master credentials. Two copy stream or snapshot addresses to the clipboard. Others find and open
 * a PDF user's manual, and scale images with high-quality GDI+ drawing. The foreign-subnet command
 * chooses a free address in a camera's subnet, adds it to the local NIC as an alias, converting
 * that NIC from DHCP to static first if needed. It then updates the saved search subnets and
 * probes the new subnet on one thread.
 */
#region Using Directives.

using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;

using TORLEVO.Enterprise;                  //Dbg Logging, NetUtilities, NicManagement, etc.
#endregion

namespace DiscoveryTool {
	public partial class DiscoveryToolForm : System.Windows.Forms.Form {
		#region Diagnostics support, display.
		//-------------------------------------------------------------------------
		//	DisplayManageUsersForm:
		//-------------------------------------------------------------------------
		private void DisplayManageUsersForm() {
			// An explicit selection wins; with nothing selected, every displayed device that is
			// neither conflicted nor foreign is used instead.
			var devices = this.GetSelectedNotConflictedNotForeignDevices();
			if ( 0 == devices.Count ) {
				devices = this.GetDisplayedNotConflictedNotForeignDevices();
			}

			ManageUsersForm dlg = null;
			if ( 0 == devices.Count ) {
				MessageBox.Show( Properties.Resources.ERROR_MUST_SELECT_DEVICE,
					Properties.Resources.ERROR_MESSAGE_TITLE,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error );
				return;
			}

			// The dialog starts from the current master credentials, so it can show or change
			// them.
			dlg = new ManageUsersForm( devices );
			dlg.MasterUsername = DeviceControl.MasterUsername;
			dlg.MasterPassword = DeviceControl.MasterPassword;
			dlg.ShowDialog();

			//  -------------------------
			//  Resync with DeviceControl
			//  -------------------------
			if ( dlg.UserClearedMasterAccount ) {
				// Clearing the master account demotes each device marked MasterCredentials: it
				// becomes DefaultCredentials if its username and password match either built-in
				// default pair, else OverriddenCredentials.
				DeviceControl.MasterUsername = String.Empty;
				DeviceControl.MasterPassword = String.Empty;
				lock ( deviceData.detectedDevices ) {
					foreach ( var dev in deviceData.detectedDevices ) {
						if ( SecurityType.MasterCredentials == dev.SecurityType ) {
							if ( dev.Username.Equals( DeviceControl.InstanceMelralin.DefaultUsername ) && dev.Password.Equals( DeviceControl.InstanceMelralin.DefaultPassword ) ) {
								dev.SecurityType = SecurityType.DefaultCredentials;
							} else if ( dev.Username.Equals( DeviceControl.InstanceOnvif.DefaultUsername ) && dev.Password.Equals( DeviceControl.InstanceOnvif.DefaultPassword ) ) {
								dev.SecurityType = SecurityType.DefaultCredentials;
							} else {
								dev.SecurityType = SecurityType.OverriddenCredentials;
							}
						}
					}
				}
			}
			// This runs after the clearing step, so when both flags are set, devices just demoted
			// can be promoted again if they match the newly set master pair.
			if ( dlg.UserSetMasterAccount ) {
				DeviceControl.MasterUsername = dlg.MasterUsername;
				DeviceControl.MasterPassword = dlg.MasterPassword;
				lock ( deviceData.detectedDevices ) {
					foreach ( var dev in deviceData.detectedDevices ) {
						// Only devices using default or overridden credentials are compared;
						// conflicted or other security types are left alone.
						if ( SecurityType.DefaultCredentials == dev.SecurityType || SecurityType.OverriddenCredentials == dev.SecurityType ) {
							if ( dev.Username.Equals( DeviceControl.MasterUsername ) && dev.Password.Equals( DeviceControl.MasterPassword ) ) {
								dev.SecurityType = SecurityType.MasterCredentials;
							}
						}
					}
				}
			}
		}

		//-------------------------------------------------------------------------
		//	DisplayMaintenanceForm:
		//-------------------------------------------------------------------------
		private void DisplayMaintenanceForm() {
			Dbg.DebugTrace( "()" );
			// Same fallback as the users dialog: selected devices first, then all displayed
			// eligible devices.
			var devices = this.GetSelectedNotConflictedNotForeignDevices();
			if ( 0 == devices.Count ) {
				devices = this.GetDisplayedNotConflictedNotForeignDevices();
			}

			if ( 0 == devices.Count ) {
				MessageBox.Show( Properties.Resources.ERROR_MUST_SELECT_DEVICE,
					Properties.Resources.ERROR_MESSAGE_TITLE,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error );
				return;
			}

			// The flags live outside the try so the finally block can still refresh the list when
			// the dialog reported changes and a later step threw.
			var modified = false;
			var modifiedNetwork = false;
			try {
				var dlg = new MaintenanceForm( devices );
				dlg.StartPosition = FormStartPosition.CenterParent;
				dlg.ShowDialog();

				if ( dlg.Modified ) {
					modified = true;
					if ( dlg.ModifiedNetwork ) {
						modifiedNetwork = true;
						// Clearing FoundOnLatestSearch makes these devices count as not yet seen,
						// since their network settings may have changed.
						foreach ( var dev in devices ) {
							dev.FoundOnLatestSearch = false;
						}
					}
				}
			} catch ( Exception E ) {
				Dbg.ReportException( E );
			} finally {
				// Any modification forces modifiedNetwork to true here, so the refresh always runs
				// as a network change.
				if ( modified ) {
					modifiedNetwork = true;
					this.DelayedUpdateList( modifiedNetwork );
				}
			}
		}

		//-------------------------------------------------------------------------
		//	copySnapshotUrl_Click:
		//-------------------------------------------------------------------------
		private void copySnapshotUrl_Click( object sender, EventArgs e ) {
			// Copies just the highlighted part if it has visible characters, otherwise the whole
			// text; an empty box copies nothing.
			string u = this.snapshotUriTextBox.SelectedText;
			if ( string.IsNullOrWhiteSpace( u ) ) {
				u = this.snapshotUriTextBox.Text;
			}
			if ( string.IsNullOrEmpty( u ) ) {
				return;
			}
			Clipboard.SetText( u );
			// Moving the caret to the end with a zero-length selection makes the assignment to
			// SelectedText append the copied address to the diagnostic log.
			this.diagnosticTextBox.Select( this.diagnosticTextBox.TextLength, 0 );
			this.diagnosticTextBox.SelectedText = u + Environment.NewLine;
		}

		//-------------------------------------------------------------------------
		//	copyStreamUrl_Click:
		//-------------------------------------------------------------------------
		private void copyStreamUrl_Click( object sender, EventArgs e ) {
			string u = this.streamUriTextBox.SelectedText;
			if ( string.IsNullOrWhiteSpace( u ) ) {
				u = this.streamUriTextBox.Text;
			}
			if ( string.IsNullOrEmpty( u ) ) {
				return;
			}
			Clipboard.SetText( u );
			this.diagnosticTextBox.Select( this.diagnosticTextBox.TextLength, 0 );
			this.diagnosticTextBox.SelectedText = u + Environment.NewLine;
		}
		#endregion

		#region Rescale and Crop an Image (Cribbed from: http://stackoverflow.com/questions/1922040/resize-an-image-c-sharp )

		//-------------------------------------------------------------------------
		//	ScaleImageToFit:
		//-------------------------------------------------------------------------
		private Image ScaleImageToFit( Image original, int width, int height ) {
			// Divides by width, height and the original's dimensions, so all must be nonzero.
			double inA = (double)original.Width / (double)width;
			double exA = (double)original.Height / (double)height;

			int newWidth = width, newHeight = height;
			// The side with the larger ratio fills the box and the other shrinks to keep the
			// aspect ratio: an 800x600 image in 200x200 gives ratios 4 and 3, so newHeight =
			// 600*200/800 = 150.
			if ( inA > exA ) {
				newHeight = original.Height * width / original.Width;
			} else {
				newWidth = original.Width * height / original.Height;
			}
			// Centres the scaled image; in the 200x150 example x is 0 and y is (200-150)/2 = 25.
			var x = (width - newWidth) / 2;
			var y = (height - newHeight) / 2;
			var target = new Rectangle( x, y, newWidth, newHeight );

			// The bitmap always has the full requested size; the uncovered bands stay transparent
			// because of the Clear below.
			var img = new Bitmap( width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb );
			img.SetResolution( original.HorizontalResolution, original.VerticalResolution );

			using ( var G = Graphics.FromImage( img ) ) {
				//  http://msdn.microsoft.com/en-us/library/system.drawing.graphics.interpolationmode.aspx
				G.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				G.InterpolationMode  = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				G.SmoothingMode      = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				G.PixelOffsetMode    = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
				G.CompositingMode    = System.Drawing.Drawing2D.CompositingMode.SourceOver;

				var wrapMode = new System.Drawing.Imaging.ImageAttributes();
				// TileFlipXY samples mirrored copies beyond the edges, which keeps the bicubic
				// filter from fading the image's border.
				wrapMode.SetWrapMode( System.Drawing.Drawing2D.WrapMode.TileFlipXY );

				G.Clear( Color.Transparent );

				G.DrawImage( original, target, 0, 0, original.Width, original.Height, GraphicsUnit.Pixel, wrapMode );
			}

			return img;
		}

		//-------------------------------------------------------------------------
		//	ScaleByPercent:
		//-------------------------------------------------------------------------
		private static Image ScaleByPercent( Image imgPhoto, int Percent ) {
			// The output size is truncated to whole pixels: 640x480 at 50 gives 0.5, so 320x240; a
			// Percent of 0 would ask for a zero-sized bitmap.
			float nPercent = Percent / 100f;

			int sourceWidth = imgPhoto.Width;
			int sourceHeight = imgPhoto.Height;
			int sourceX = 0;
			int sourceY = 0;

			int destX = 0;
			int destY = 0;

			var destWidth = (int)( sourceWidth * nPercent );
			var destHeight = (int)( sourceHeight * nPercent );

			var img = new Bitmap( destWidth, destHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb );
			img.SetResolution( imgPhoto.HorizontalResolution, imgPhoto.VerticalResolution );

			//  http://msdn.microsoft.com/en-us/library/2x4caeyh.aspx
			using ( var G = Graphics.FromImage( img ) ) {
				//  http://msdn.microsoft.com/en-us/library/system.drawing.graphics.interpolationmode.aspx
				G.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				G.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				G.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				G.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
				G.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

				var wrapMode = new System.Drawing.Imaging.ImageAttributes();
				wrapMode.SetWrapMode( System.Drawing.Drawing2D.WrapMode.TileFlipXY );

				G.DrawImage( imgPhoto, new Rectangle( destX, destY, destWidth, destHeight ),
					sourceX, sourceY, sourceWidth, sourceHeight, GraphicsUnit.Pixel, wrapMode );
			}

			return img;
		}
		#endregion

		#region User's manual support.
		//-------------------------------------------------------------------------
		//	usersManualToolStripMenuItem_Click:
		//-------------------------------------------------------------------------
		private void usersManualToolStripMenuItem_Click( object sender, EventArgs e ) {
			// The UI culture drives the search for a localized manual folder.
			var CI = System.Threading.Thread.CurrentThread.CurrentUICulture;
			var UserManual = Properties.Resources.USER_MANUAL_DEFAULT;
			// The search starts in the working directory, unless it differs from the program's own
			// folder.
			var CWD = System.Environment.CurrentDirectory;
			var ASM = System.Reflection.Assembly.GetEntryAssembly();
			if ( null == ASM ) {
				ASM = System.Reflection.Assembly.GetExecutingAssembly();
			}
			if ( null == ASM ) {
				Dbg.ErrorTrace( "No GetEntryAssembly() and no GetExecutingAssembly() What gives?" );
			} else {
				var HOME = Path.GetDirectoryName( ASM.Location );
				// A case-insensitive mismatch means the program was started from elsewhere, so the
				// program's folder is searched instead.
				if ( 0 != string.Compare( CWD, HOME, StringComparison.OrdinalIgnoreCase ) ) {
					Dbg.WarningTrace( "CWD == {0}", CWD );
					Dbg.WarningTrace( "HOME = {0}", HOME );
					Dbg.WarningTrace( "Using HOME for search for {0}", UserManual );
					CWD = HOME;
				}
			}

			// Search order: culture folders with the default name, culture folders with any PDF,
			// then the base folder with the default name, then any PDF there; the first file
			// launched ends the search.
			if ( null != CI && !string.IsNullOrEmpty( CI.Name ) ) {
				if ( this.launchUserManual( CWD, CI, UserManual ) ) {
					return;
				}
				if ( this.launchUserManual( CWD, CI, "*.pdf" ) ) {
					return;
				}
			}
			if ( this.launchUserManual( CWD, UserManual ) ) {
				return;
			}
			if ( this.launchUserManual( CWD, "*.pdf" ) ) {
				return;
			}

			//  ----------------------------------------
			//  Search all mounted CD-ROM drives for the
			//  PDF in various sub-folders...
			//  ----------------------------------------
			var D = System.IO.DriveInfo.GetDrives();
			// Only CD-ROM drives that are ready are searched: the drive root and two fixed
			// sub-folders, with the same name-then-wildcard and culture-then-plain order as above.
			foreach ( var drive in D ) {
				if ( DriveType.CDRom == drive.DriveType && drive.IsReady ) {
					if ( null != CI && !string.IsNullOrEmpty( CI.Name ) ) {
						if ( this.launchUserManual( drive.Name, CI, UserManual ) ) {
							return;
						}
						if ( this.launchUserManual( Path.Combine( drive.Name, "IllustraConnect" ), CI, UserManual ) ) {
							return;
						}
						if ( this.launchUserManual( Path.Combine( drive.Name, "Illustra Connect" ), CI, UserManual ) ) {
							return;
						}
					}
					if ( this.launchUserManual( drive.Name, UserManual ) ) {
						return;
					}
					if ( this.launchUserManual( Path.Combine( drive.Name, "IllustraConnect" ), UserManual ) ) {
						return;
					}
					if ( this.launchUserManual( Path.Combine( drive.Name, "Illustra Connect" ), UserManual ) ) {
						return;
					}

					if ( null != CI && !string.IsNullOrEmpty( CI.Name ) ) {
						if ( this.launchUserManual( drive.Name, CI, "*.pdf" ) ) {
							return;
						}
						if ( this.launchUserManual( Path.Combine( drive.Name, "IllustraConnect" ), CI, "*.pdf" ) ) {
							return;
						}
						if ( this.launchUserManual( Path.Combine( drive.Name, "Illustra Connect" ), CI, "*.pdf" ) ) {
							return;
						}
					}
					if ( this.launchUserManual( drive.Name, "*.pdf" ) ) {
						return;
					}
					if ( this.launchUserManual( Path.Combine( drive.Name, "IllustraConnect" ), "*.pdf" ) ) {
						return;
					}
					if ( this.launchUserManual( Path.Combine( drive.Name, "Illustra Connect" ), "*.pdf" ) ) {
						return;
					}
				}
			}

			// As a last resort the user picks the file; an empty dir tells launchUserManual that
			// FileName is already a full path.
			var ofd = new OpenFileDialog();
			ofd.Filter = Properties.Resources.USER_MANUAL_FILTER;
			ofd.FilterIndex = 0;
			ofd.Title = Properties.Resources.USER_MANUAL_TITLE;
			ofd.CheckFileExists = true;
			ofd.Multiselect = false;
			if ( DialogResult.OK == ofd.ShowDialog() ) {
				this.launchUserManual( string.Empty, ofd.FileName );
				return;
			}
		}

		//-------------------------------------------------------------------------
		//	launchUserManual:
		//-------------------------------------------------------------------------
		private bool launchUserManual( string dir, System.Globalization.CultureInfo ci, string file ) {
			// Walks from specific to neutral culture, e.g. fr-CA tries dir\fr-CA, then dir\fr; the
			// invariant culture's empty name ends the loop.
			while ( null != ci && !string.IsNullOrEmpty( ci.Name ) ) {
				if ( this.launchUserManual( Path.Combine( dir, ci.Name ), file ) ) {
					return true;
				}
				ci = ci.Parent;
			}
			return false;
		}

		//-------------------------------------------------------------------------
		//	launchUserManual:
		//-------------------------------------------------------------------------
		private bool launchUserManual( string dir, string file ) {
			string exe = Path.Combine( dir, file );

			//  if dir is empty, then the path is in file, so split it.
			if ( string.IsNullOrEmpty( dir ) ) {
				// With no directory, file holds a full path, so it is split to give the wildcard
				// branch a folder and pattern.
				exe = file;
				dir = Path.GetDirectoryName( exe );
				file = Path.GetFileName( exe );
			}
			try {
				// A '*' means a pattern: matching files in the folder are tried in order, and the
				// first that launches wins.
				if ( file.Contains( '*' ) ) {
					if ( Directory.Exists( dir ) ) {
						var PDFList = Directory.GetFiles( dir, file, SearchOption.TopDirectoryOnly );
						if ( null != PDFList && 1 <= PDFList.Length ) {
							if ( 1 < PDFList.Length ) {
								Dbg.DebugTrace( "There are {0} potential files", PDFList.Length );
								for ( var i = 0 ; i < PDFList.Length ; ++i ) {
									Dbg.DebugTrace( "[{0}] = {1}", i, PDFList[i] );
								}
								Dbg.DebugTrace( "ASSUMING: [0] = {0}", PDFList[0] );
							}
							// Each match is passed back with an empty dir, so it is split as a
							// full path and checked with File.Exists below.
							for ( var i = 0 ; i < PDFList.Length ; ++i ) {
								if ( this.launchUserManual( string.Empty, PDFList[i] ) ) {
									return true;
								}
							}
						}
					}
					return false;
				}
				Dbg.DebugTrace( "User's manual? {0}", exe );
				SyslogClient.Instance.Send( SyslogFacility.User, SyslogSeverity.Debug, "User Manual? {0}", exe );
				// Returns true once the file exists and RunCommand returned without throwing.
				if ( File.Exists( exe ) ) {
					Dbg.DebugTrace( "User's manual! {0}", exe );
					SyslogClient.Instance.Send( SyslogFacility.User, SyslogSeverity.Informational, "User Manual: {0}", exe );
					NetUtilities.RunCommand( exe );
					return true;
				}
			} catch ( Exception E ) {
				// Any failure here, such as an unreadable folder, is logged and reported as false
				// so the caller moves on to the next location.
				Dbg.ReportException( E, "launching: {0}", exe );
			}
			return false;
		}
		#endregion

		#region Selective Addresses In Foreign Subnets (incl. USB-NIC docks)

		//-------------------------------------------------------------------------
		//	addForeignSubnetToolStripMenuItem_Click:
		//
		//  Called when the user clicks the ToolStrip button to CONFIRM that
		//  creating an alias on the properly configured local NIC interface is
		//  "desireable".
		//
		//  AutoAlias performs the following functions (primitives):
		//
		//  1. Select a free address in the camera's subnet.
		//  2. If the local NIC uses DHCP, convert it to STATIC.
		//  3. Add the alias as a secondary address on the local NIC (with the
		//     subnet mask of the foreign address).
		//  4. Search for cameras in that new subnet.
		//  5. Mark the discovered devices so that they can be configured
		//     "as usual" using the foreign address instead of the local
		//     addresses.
		//-------------------------------------------------------------------------
		private void addForeignSubnetToolStripMenuItem_Click( object sender, EventArgs e ) {
			// With && binding tighter than ||, this refuses when the process is not elevated, or
			// when the user is neither in the admin group nor running as administrator.
			if ( !DiscoveryHelper.IsUserInAdminGroup() && !Utilities.IsRunningAsAdministrator || !Utilities.UacHelper.IsProcessElevated ) {
				Dbg.ErrorTrace( "Must be elevated to create aliases!" );
				MessageBox.Show( Properties.Resources.STATUS_TOOLSTRIP_ADMIN_WARNING, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE,
					MessageBoxButtons.OK, MessageBoxIcon.Error );
				return;
			}

			//  ------------------------------
			//  Find a camera needing addition
			//  subnet(s).
			//  ------------------------------
			var D = this.GetSelectedDevice();
			if ( null == D ) {
				return;
			}

			// Col is the camera's address and nicAddress the local NIC through which it was found;
			// both are needed to find the NIC and the subnet for the alias.
			var Col = D.IpAddress;
			var ColSubnet = NetUtilities.SubnetFromAddress( Col );
			var nicAddress = D.SubnetIpAddress;
			var NicAddress = NetUtilities.ParseIPAddress( nicAddress );

			Dbg.DebugTrace( "local   camera = {0} nic = {1}", Col, nicAddress );

			//  ---------------------
			//  Candidate IP Address
			//  ---------------------
			NicManagement.dump_NIC_AddressConflictInfo();
			var foreignNIC = string.Empty;
			using ( new SpinCursor() ) {
				// The spin cursor shows while the candidate is chosen; an empty result means no
				// free address was found in the camera's subnet.
				foreignNIC = this.SelectForeignSubnetNode( D.IpAddress, ColSubnet, nicAddress );
			}
			if ( string.IsNullOrEmpty( foreignNIC ) ) {
				Dbg.ErrorTrace( "There are no IP Addresses available in {0}", ColSubnet );
				MessageBox.Show( string.Format( Properties.Resources.AUTOALIAS_NO_NODES_FORMAT, ColSubnet ),
					Properties.Resources.ERROR_MESSAGE_TITLE,
					MessageBoxButtons.OK, MessageBoxIcon.Error );
				return;
			}

			// The mask comes from the chosen address, so the alias is added with the foreign
			// subnet's mask, not the local NIC's.
			var maskAddress = NetUtilities.SubnetMaskFromAddress( foreignNIC );
			Dbg.DebugTrace( "foreign subnet = {0} nic = {1} mask = {2}", ColSubnet, foreignNIC, maskAddress );

			//  -------------------------------------------------
			//  We can now do what we came here to accomplish...
			//  -------------------------------------------------
			Dbg.DebugTrace( "add {0} as alias of {1} and refresh {2}", foreignNIC, nicAddress, Col );
			// The interface index, not the address, is what the NIC calls below take.
			var nicIndex = NicManagement.GetNicInterfaceIndex( NicAddress );
			if ( string.IsNullOrEmpty( nicIndex ) ) {
				Dbg.ErrorTrace( "Can't GetNicInterfaceIndex( {0} )", nicAddress );
				MessageBox.Show( string.Format( Properties.Resources.AUTOALIAS_FAILED_TO_IDENTIFY_FORMAT, nicAddress ),
					Properties.Resources.GENERIC_MESSAGE_BOX_TITLE,
					MessageBoxButtons.OK, MessageBoxIcon.Error );
				return;
			}

			//  --------------------
			//  If DHCP, go STATIC:
			//  --------------------
			if ( NicManagement.UsesDHCP( nicIndex ) ) {
				// A secondary address needs a static configuration; if converting fails, nothing
				// has been changed yet, so the command stops.
				if ( NicManagement.ConvertToStatic( nicIndex ) ) {
					Dbg.WarningTrace( "this local NIC may need to be put back to DHCP at app exit: {0} == {1}", nicAddress, nicIndex );
					// The DHCP reminder is shown only for the first NIC converted in this session;
					// every converted index is kept.
					if ( 0 == this.autoAliasedLocalNicNames.Count ) {
						MessageBox.Show( Properties.Resources.AUTOALIAS_ATEXIT_DHCP_REMINDER,
							Properties.Resources.GENERIC_MESSAGE_BOX_TITLE,
							MessageBoxButtons.OK, MessageBoxIcon.Information );
					}
					this.autoAliasedLocalNicNames.Add( nicIndex );
				} else {
					MessageBox.Show( string.Format( Properties.Resources.AUTOALIAS_DHCP_ERROR_FORMAT, nicAddress ),
						Properties.Resources.GENERIC_MESSAGE_BOX_TITLE,
						MessageBoxButtons.OK, MessageBoxIcon.Error );
					return;
				}
			}

			//  ------------
			//  Alias added
			//  ------------
			string nodeList = string.Empty;
			// On success the alias joins the search subnets, becomes the NIC restriction list, and
			// is saved to settings; a failed save is only logged.
			if ( NicManagement.AddSTATIC( nicIndex, foreignNIC, maskAddress ) ) {
				Dbg.WarningTrace( "Added alias {0} / {1} to nicIndex [{2}] == {3}", foreignNIC, maskAddress, nicIndex, nicAddress );

				this.deviceData.selectedSubNets.Add( foreignNIC );
				NetUtilities.NicRestrictions = this.deviceData.selectedSubNets.ToArray();
				nodeList = string.Join( ", ", NetUtilities.IPAddressListAsIndexedList( this.deviceData.selectedSubNets ) );
				Properties.Settings.Default.SearchSubnets = nodeList;
				try {
					Properties.Settings.Default.Save();
				} catch ( Exception E ) {
					Dbg.ReportException( E, "Properties.Settings.Default.Save" );
				}
			} else {
				MessageBox.Show( string.Format( Properties.Resources.AUTOALIAS_STATIC_ERROR_FORMAT, foreignNIC, nicAddress ),
					Properties.Resources.GENERIC_MESSAGE_BOX_TITLE,
					MessageBoxButtons.OK, MessageBoxIcon.Error );
				return;
			}

			//  ----------------------------------
			//  Tell He User to ConvertToStatic()!
			//  -----------------------------------
			if ( 0 == autoAliasedLocalNicNames.Count && 0 == autoAliasedLocalNicAddresses.Count ) {
				MessageBox.Show( Properties.Resources.AUTOALIAS_ATEXIT_STATIC_REMINDER,
					Properties.Resources.GENERIC_MESSAGE_BOX_TITLE,
					MessageBoxButtons.OK, MessageBoxIcon.Information );
			}
			// Each alias is kept as a (NIC index, alias address) pair.
			autoAliasedLocalNicAddresses.Add( new KeyValuePair<string, string>( nicIndex, foreignNIC ) );

			//  ----------------------------------------------------------
			//  Care and feeding of the grid
			//  Clear any Foreign Subnet indications off of other devices:
			//  ----------------------------------------------------------
			NetUtilities.AllNicInfo = null;
			NetUtilities.NicInfoList = null;
			ArpUtilities.AllNicInfo = null;
			ArpUtilities.AllUsefulNicInfo = null;
			var changedList = new List<Device>();
			foreach ( var dev in this.deviceData.detectedDevices ) {
				var devColSubnet = NetUtilities.SubnetFromAddress( dev.IpAddress );
				// Devices in the camera's subnet that were reached through the same local NIC are
				// re-targeted to the alias and marked unseen so they are refreshed.
				if ( 0 == string.Compare( devColSubnet, ColSubnet, StringComparison.OrdinalIgnoreCase ) &&
					0 == string.Compare( dev.SubnetIpAddress, nicAddress, StringComparison.OrdinalIgnoreCase ) ) {
					dev.ForceSubnetIpAddress = foreignNIC;
					dev.FoundOnLatestSearch = false;
					Dbg.DebugTrace( "refresh properties of: {0}", dev );
					changedList.Add( dev );
				}
			}
			this.DelayedUpdateList( true );

			//  ----------------------------------------
			//  Make sure the new subnet is searched
			//  ----------------------------------------
			if ( !this.deviceData.selectedSubNets.Any( X => NetUtilities.CompareIPAddress( X, foreignNIC ) == 0 ) ) {
				// Guards against adding the alias twice; the comparison is by IP value, not string
				// text.
				this.deviceData.selectedSubNets.Add( foreignNIC );
				NetUtilities.NicRestrictions = this.deviceData.selectedSubNets.ToArray();
			}

			//  ------------------
			//  Probe the barrens.
			//  ------------------
			Dbg.DebugTrace( "ProbeForDevices() on {0}", foreignNIC );

			// The probe covers only the new alias address; a failure is logged and not rethrown,
			// so the alias stays in place.
			using ( new TimeThis( "Probe And Populate( {0} )", foreignNIC ) ) {
				try {
					this.OneThreadProbeAndPopulate( new string[] { foreignNIC } );
				} catch ( Exception E ) {
					Dbg.ReportException( E, "addForeignSubnet: Probe And Populate( {0} )", foreignNIC );
				}
			}
		}

		//-------------------------------------------------------------------------
		//	SelectForeignLinkLocalNode:
		//-------------------------------------------------------------------------
		private string SelectForeignLinkLocalNode( string deviceIP, string remoteNet, string localNIC ) {
			//  ---------------------------------------
			//  Probe for a free "link local" address
			//  that no device answers ARP for.
			//  ---------------------------------------
			Dbg.DebugTrace( "( {0}, {1}, {2} )", deviceIP, remoteNet, localNIC );
			// Captured by the worker lambda; stays empty if no free address is found or the worker
			// throws.
			var selectedIPAddress = string.Empty;

			var B = new System.Threading.ThreadStart(
				() => {
					try {
						using ( new ThreadLifetime() ) {
							Dbg.ThreadName = "apipaThread: " + remoteNet;
							// The first two octets are fixed at 169.254; the last two come from
							// the generator below.
							var UnTestedLinkLocal = new byte[ 4 ];
							UnTestedLinkLocal[ 0 ] = 169;
							UnTestedLinkLocal[ 1 ] = 254;
							var nicAddress = NetUtilities.ParseIPAddress( localNIC );
							string macHInt;
							{
								// At most 65536 candidates are tried before the worker gives up.
								var rangeMax = 1 << 16;
								for ( var i = 1 ; i < rangeMax + 1 ; ++i )
								{
									// The shared seed is set from the clock only when it is zero,
									// and forced to 1 if the clock value is also zero, so later
									// calls carry on the same sequence.
									if (pmmlcg_seed == 0){
										pmmlcg_seed = (System.DateTime.Now.Ticks % pmmlcg_prime);
									}
									if (pmmlcg_seed == 0)
									{
										pmmlcg_seed = 1;
									}

									// Each step multiplies the seed by the root modulo the prime
									// to give the next candidate.
									pmmlcg_seed = (pmmlcg_seed * pmmlcg_root) % pmmlcg_prime;
								UnTestedLinkLocal[ 2 ] = (byte)( pmmlcg_seed / 256 );
								UnTestedLinkLocal[ 3 ] = (byte)( pmmlcg_seed % 256 );
									//  ----------------
									//  skip 0.0 and 255.255
									//  ----------------
									if ( 0 == UnTestedLinkLocal[ 2 ] && 0 == UnTestedLinkLocal[ 3 ] ) {
										continue;
									}
									if ( 255 == UnTestedLinkLocal[ 2 ] && 255 == UnTestedLinkLocal[ 3 ] ) {
										continue;
									}

									// The .0.0 and .255.255 ends are skipped above; here an
									// address for which no ARP reply comes back through the local
									// NIC counts as free and is taken.
									var addr = new IPAddress( UnTestedLinkLocal );
									if ( !NetUtilities.IPHLPAPI.TrySendARP( addr, nicAddress, out macHInt ) ) {
										selectedIPAddress = addr.ToString();
										break;
									}
								}
							}
						}
					} catch ( Exception E ) {
						Dbg.ReportException( E, "ignored in {0}", Dbg.ThreadName );
					}
				} );

			//  ------------------------
			//  Same as probe for items
			//  ------------------------
			var autoaliasThread = new Thread( B );
			// The worker is handed to a modal progress dialog, which keeps the UI responsive
			// during the ARP probes.
			deviceControl.WaitOnThreadProgressForm = new WaitOnThreadProgressForm( Properties.Resources.AUTOALIAS_TITLE,
				string.Format( Properties.Resources.AUTOALIAS_SELECTING_FORMAT, remoteNet, localNIC ), autoaliasThread, 10 * 1000, true );
			autoaliasThread.IsBackground = true;
			// Background, so a worker still probing cannot keep the process alive at exit.
			autoaliasThread.Start();
			using ( new TimeThis( "waiting for dialog monitoring apipaThread" ) ) {
				deviceControl.WaitOnThreadProgressForm.ShowDialog();
			}

			// Read after the dialog returns; empty tells the caller that no address was chosen.
			return selectedIPAddress;
		}
		#endregion
	}
}
