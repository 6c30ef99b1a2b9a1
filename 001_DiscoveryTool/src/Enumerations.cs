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
        Offline, Online, DeviceConflict, WsDiscoveryConflict, UpgradingFirmware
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
        UnknownCredentials, DefaultCredentials, MasterCredentials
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
        Pending, Success, DateTimeFailure, NtpFailure, GenericFailure, NotSupported, TimeZoneNotSupported, InvalidUsernamePassword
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
}
