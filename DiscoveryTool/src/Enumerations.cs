using System;
using DiscoveryTool.Properties;

namespace DiscoveryTool
{
    /// <summary>
    /// Device types
    /// </summary>
    public enum DeviceType
    {
        Unknown, Onvif, IAPI, MelralinM, MelralinH
    }

    /// <summary>
    /// Device status
    /// </summary>
    public enum DeviceStatus
    {
        /// <summary>
        /// Offline is value 0, so a new DeviceStatus field starts as Offline until set.
        /// </summary>
        Offline, Online, DeviceConflict, WsDiscoveryConflict, UpgradingFirmware,
        /// <summary>
        /// Found but not yet spoken to; a new Device starts here.
        /// </summary>
        Detected
    }

    /// <summary>
    /// Device resolve status
    /// </summary>
    public enum ResolveStatus
    {
        /// <summary>
        /// Unknown is first and therefore the default value of an unset ResolveStatus.
        /// </summary>
        Unknown, NotMoving, Success, Failure, NoFreeAddresses, Skipped, Cancelled, UnableToMove, UnknownCredentials
    }

    /// <summary>
    /// Pan tilt zoom directions
    /// </summary>
    public enum PanDirection
    {
        Up, Down, Left, Right, ZoomIn, ZoomOut
    }

    /// <summary>
    /// Snapshot transform types
    /// </summary>
    public enum SnapshotTransform
    {
        None, FlipVertical, FlipHorizontal, Rotate180
    }

    /// <summary>
    /// Icon types
    /// </summary>
    public enum IconsType
    {
        UnknownIcon, DefaultIcon, WeakIcon, StrongIcon
    }

    /// <summary>
    /// Authentication supported by device
    /// </summary>
    public enum Authentication
    {
        /// <summary>
        /// Unknown is last here, so an unassigned Authentication field defaults to Basic rather
        /// than Unknown.
        /// </summary>
        Basic, Digest, Unknown
    }

    /// <summary>
    /// Class of credentials used
    /// </summary>
    public enum CredentialsType
    {
        UnknownCredentials, DefaultCredentials, MasterCredentials,
        /// <summary>
        /// The camera requires a password to be set before use.
        /// </summary>
        Configure
    }

    /// <summary>
    /// Type of IAPI classification
    /// </summary>
    public enum IAPIType
    {
        Unknown, UnSupported, iAPI1, iAPI2, iAPI3
    }

    /// <summary>
    /// Specific versions of iAPI
    /// </summary>
    public enum SpecificIAPIVersion
    {
        /// <summary>
        /// Members have implicit values from zero in declaration order, so inserting a version
        /// anywhere but the end renumbers every later member and changes any stored or compared
        /// value.
        /// </summary>
        Unknown, Version2, Version3, Version3_3, Version3_3_1, Version3_3_2, Version3_4, Version3_4_1, Version3_4_2, Version3_4_3, Version3_4_4
    }

    /// <summary>
    /// Type of security on the device
    /// </summary>
    public enum SecurityType
    {
        Unknown, None, DefaultCredentials, MasterCredentials, OverriddenCredentials
    }

    /// <summary>
    /// Result of attempting to configure date/time on device
    /// </summary>
    public enum TimeConfigurationResult
    {
        Pending, Success, DateTimeFailure, NtpFailure, GenericFailure, NotSupported, TimeZoneNotSupported, InvalidUsernamePassword,
        /// <summary>
        /// Not tried yet.
        /// </summary>
        Unknown
    }

    /// <summary>
    /// General boolean flag
    /// </summary>
    public enum BooleanFlag
    {
        /// <summary>
        /// False is 0 and True is 1, matching a converted bool; Unknown is 2 and sits outside that
        /// range.
        /// </summary>
        False, True, Unknown
    }

    /// <summary>
    /// Security of a device as compared by number with SecurityType; the values are those of
    /// SecurityType.
    /// </summary>
    public enum DeviceSecurityType
    {
        Unknown = (int)SecurityType.Unknown,
        None = (int)SecurityType.None,
        DefaultCredentials = (int)SecurityType.DefaultCredentials,
        MasterCredentials = (int)SecurityType.MasterCredentials,
        OverriddenCredentials = (int)SecurityType.OverriddenCredentials
    }

    /// <summary>
    /// Result images of a list row, in the order they are added to the image list.
    /// </summary>
    public enum StatusImageType
    {
        Clear, Fail, Success
    }

    /// <summary>
    /// Status icons of the device list: a block of four, repeated +4 without PTZ and +8 with
    /// security (16 icons). A device not queried yet shows the first icon, which is also the
    /// "no snapshot" image of the snapshot list.
    /// </summary>
    public enum ListViewImageIndex
    {
        NotQueriedYet = 0, Online = 0, Conflicted = 1, Offline = 2, UpgradingFirmware = 3
    }
}
