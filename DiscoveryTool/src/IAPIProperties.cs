/*
 * Collects the string constants used to drive a device's HTTP CGI interface in two dialects, IAPI3
 * and IAPI2, together with the human-readable template keys that name each setting and its
 * choices. Requests are built from these pieces by concatenation and formatting: a CGI path ending
 * in "?", an action fragment, then dotted parameter names or assignments, some with {0}-style
 * placeholders for string.Format. The template keys are display-style words such as "Exposure
 * Mode" or "Auto Low", while the CMD constants are parameter paths and raw device values such as
 * "auto", and the class itself holds no table linking the two. Every member is a compile-time
 * const except one instance list of parameter names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DiscoveryTool
{
    /// <summary>
    /// Has default internal access and is not static, so the const members are reached through the
    /// type name, as in IAPIProperties.IAPI3_CGI_CONFIG, while AUTOMATIC_REBOOT_TRIGGER is an
    /// instance field that needs a new IAPIProperties() and is built afresh for each instance.
    /// </summary>
    class IAPIProperties
    {

        /*************************************************
         * Template Keys
         * ***********************************************
         * note most template keys will have a value here.
         * some template keys are only used to search dictionaries, and don't have values
         */
        public const string TEMPLATEKEY_ENABLED_VALUE                           = "Enabled"                             ;
        /// <summary>
        /// One generic pair of on/off values is defined instead of a pair per setting, so every
        /// boolean template key (NTP Enabled, WDR Enabled, IPv6 Enabled and so on) shares these two
        /// strings, and string equality is case-sensitive, so "enabled" would not match.
        /// </summary>
        public const string TEMPLATEKEY_DISABLED_VALUE                          = "Disabled"                            ;
        /// <summary>
        /// These five choices line up by name with the IAPI2_CMD_TDN_MODE_* constants further down,
        /// which are complete parameter assignments rather than bare values; the IAPI3 side instead
        /// uses the three-placeholder IAPI3_CMD_TDN_MODES.
        /// </summary>
        public const string TEMPLATEKEY_TDN_AUTO_LOW                            = "Auto Low"                            ;
        public const string TEMPLATEKEY_TDN_AUTO_MID                            = "Auto Mid"                            ;
        public const string TEMPLATEKEY_TDN_AUTO_HIGH                           = "Auto High"                           ;
        public const string TEMPLATEKEY_TDN_FORCED_BW                           = "Forced B/W"                          ;
        public const string TEMPLATEKEY_TDN_FORCED_COLOR                        = "Forced Color"                        ;
        /// <summary>
        /// "Auto" is also the value of TEMPLATEKEY_EXPOSURE_MODE_AUTO, so the value alone does not
        /// tell which setting it belongs to; it is only unambiguous once the key,
        /// TEMPLATEKEY_BRIGHT_OBJECTS or TEMPLATEKEY_EXPOSURE_MODE, is known.
        /// </summary>
        public const string TEMPLATEKEY_BRIGHT_OBJECTS_AUTO                     = "Auto"                                ;
        public const string TEMPLATEKEY_BRIGHT_OBJECTS_IGNORE                   = "Ignore"                              ;
        public const string TEMPLATEKEY_BRIGHT_OBJECTS_EMPHASIZE                = "Emphasize"                           ;
        /// <summary>
        /// Unlike the other choice values these carry an Authentication_ prefix instead of the
        /// display word; the device-side values in IAPI3_CMD_AUTHENTICATION_BASIC and
        /// IAPI3_CMD_AUTHENTICATION_DIGEST are the bare words Basic and Digest.
        /// </summary>
        public const string TEMPLATEKEY_AUTHENTICATION_BASIC                    = "Authentication_Basic"                ;
        public const string TEMPLATEKEY_AUTHENTICATION_DIGEST                   = "Authentication_Digest"               ;
        /// <summary>
        /// The eleven exposure choices match by name the eleven IAPI3_CMD_EXPOSURE_MODE_* device
        /// values, which are lowercase and sometimes reshaped: "LPR Low" becomes lpr_low, "Shutter
        /// Priority" becomes shutter and "Iris Priority" becomes iris.
        /// </summary>
        public const string TEMPLATEKEY_EXPOSURE_MODE_DEMO                      = "Demo"                                ;
        public const string TEMPLATEKEY_EXPOSURE_MODE_AUTO                      = "Auto"                                ;
        public const string TEMPLATEKEY_EXPOSURE_MODE_OUTDOOR                   = "Outdoor"                             ;
        public const string TEMPLATEKEY_EXPOSURE_MODE_INDOOR                    = "Indoor"                              ;
        public const string TEMPLATEKEY_EXPOSURE_MODE_GAMING                    = "Gaming"                              ;
        public const string TEMPLATEKEY_EXPOSURE_MODE_LPR_LOW                   = "LPR Low"                             ;
        public const string TEMPLATEKEY_EXPOSURE_MODE_LPR_MID                   = "LPR Mid"                             ;
        public const string TEMPLATEKEY_EXPOSURE_MODE_LPR_HIGH                  = "LPR High"                            ;
        public const string TEMPLATEKEY_EXPOSURE_MODE_SHUTTER_PRIORITY          = "Shutter Priority"                    ;
        public const string TEMPLATEKEY_EXPOSURE_MODE_IRIS_PRIORITY             = "Iris Priority"                       ;
        public const string TEMPLATEKEY_EXPOSURE_MODE_MANUAL                    = "Manual"                              ;
        /// <summary>
        /// The class holds no device-side values for these five levels; the parameters they relate
        /// to by name are IAPI3_CMD_STREAM_VBR_QUALITY (H264.Quality) and
        /// IAPI2_CMD_STREAM_VBR_QUALITY (H264{0}QP).
        /// </summary>
        public const string TEMPLATEKEY_VBR_QUALITY_HIGHEST                     = "Highest"                             ;
        public const string TEMPLATEKEY_VBR_QUALITY_HIGH                        = "High"                                ;
        public const string TEMPLATEKEY_VBR_QUALITY_MEDIUM                      = "Medium"                              ;
        public const string TEMPLATEKEY_VBR_QUALITY_LOW                         = "Low"                                 ;
        public const string TEMPLATEKEY_VBR_QUALITY_LOWEST                      = "Lowest"                              ;
        /// <summary>
        /// Three stream labels; on the IAPI3 side the stream number goes into the {0} of the
        /// Stream.{0}.* formats, while IAPI2 splits codec into fixed Primary and Secondary
        /// parameters.
        /// </summary>
        public const string TEMPLATEKEY_STREAM1                                 = "Stream 1"                            ;
        public const string TEMPLATEKEY_STREAM2                                 = "Stream 2"                            ;
        public const string TEMPLATEKEY_STREAM3                                 = "Stream 3"                            ;
        public const string TEMPLATEKEY_CODEC_H264                              = "H264"                                ;
        public const string TEMPLATEKEY_CODEC_MJPEG                             = "MJPEG"                               ;
        /// <summary>
        /// IAPI3 has a parameter for each of the three modes (H264.Quality, H264.CBRBitrate,
        /// H264.CVBRMaxBitrate), while the IAPI2 group further down has VBR and CBR parameters but
        /// none for CVBR.
        /// </summary>
        public const string TEMPLATEKEY_STREAM_RATE_CONTROL_VBR                 = "VBR"                                 ;
        public const string TEMPLATEKEY_STREAM_RATE_CONTROL_CBR                 = "CBR"                                 ;
        public const string TEMPLATEKEY_STREAM_RATE_CONTROL_CVBR                = "CVBR"                                ;
        /// <summary>
        /// Choice values for TEMPLATEKEY_MOUNT_TYPE; the parameter is IAPI3_CMD_MOUNT_TYPE and no
        /// IAPI2 counterpart is defined.
        /// </summary>
        public const string TEMPLATEKEY_MOUNT_TYPE_CEILING                      = "Ceiling"                             ;
        public const string TEMPLATEKEY_MOUNT_TYPE_WALL                         = "Wall"                                ;
        public const string TEMPLATEKEY_RECORD_AE_SD_CARD_IS_NOT_PRESENT        = "SD Card not present"                 ;
        /// <summary>
        /// Credential keys; the account-management formats IAPI3_CMD_CREATE_USER,
        /// IAPI3_CMD_DELETE_USER and IAPI2_CMD_CHANGE_PASSWORD are the strings in this class with
        /// slots for a user name and password.
        /// </summary>
        public const string TEMPLATEKEY_ADMIN_PASSWORD                          = "Admin Password"                      ;
        public const string TEMPLATEKEY_ADMIN_USERNAME                          = "Admin Username"                      ;
        /// <summary>
        /// Several of these settings have different paths per dialect: Time Zone is
        /// Time.ServerTime.TimeZone on IAPI3 but Time.TimeZone on IAPI2, and DHCP is
        /// Network.IPv4.Dhcp against Network.Dhcp, while NTP Server is Time.NTP.Server in both.
        /// </summary>
        public const string TEMPLATEKEY_TIME_ZONE                               = "Time Zone"                           ;
        public const string TEMPLATEKEY_NTP_SERVER                              = "NTP Server"                          ;
        public const string TEMPLATEKEY_NTP_ENABLED                             = "NTP Enabled"                         ;
        public const string TEMPLATEKEY_RTSP_ENABLED                            = "RTSP Enabled"                        ;
        public const string TEMPLATEKEY_RTSP_PORT                               = "RTSP Port"                           ;
        /// <summary>
        /// The IPv4 DHCP, DNS, address, gateway and subnet mask settings, plus Partner ID, are
        /// exactly the six settings whose IAPI3 parameters make up AUTOMATIC_REBOOT_TRIGGER.
        /// </summary>
        public const string TEMPLATEKEY_IPV4_DHCP                               = "IPv4 DHCP"                           ;
        public const string TEMPLATEKEY_IPV4_DNS_SERVER                         = "DNS Server"                          ;
        public const string TEMPLATEKEY_IPV4_ADDRESS                            = "IPv4 Address"                        ;
        public const string TEMPLATEKEY_IPV4_GATEWAY                            = "Default Gateway"                     ;
        public const string TEMPLATEKEY_IPV4_SUBNET_MASK                        = "Subnet Mask"                         ;
        public const string TEMPLATEKEY_IPV6_ENABLED                            = "IPv6 Enabled"                        ;
        public const string TEMPLATEKEY_AUTO_FOCUS                              = "Auto-Focus"                          ;
        /// <summary>
        /// Time and Date are single keys here, but IAPI3 writes them as three parameters each
        /// through IAPI3_CMD_SET_TIME_PARAMS and IAPI3_CMD_SET_DATE_PARAMS, while IAPI2 has both a
        /// single parameter (Time.ServerTime, Time.ServerDate) and the short year/month/day form.
        /// </summary>
        public const string TEMPLATEKEY_TIME                                    = "Time"                                ;
        public const string TEMPLATEKEY_DATE                                    = "Date"                                ;
        /// <summary>
        /// Per the IAPI3 parameter comments, saturation, contrast, brightness, sharpness and the
        /// two manual white-balance gains take 0-255, and the four picture parameters share their
        /// paths between IAPI3 and IAPI2.
        /// </summary>
        public const string TEMPLATEKEY_AUTO_WHITE_BALANCE                      = "Auto White Balance"                  ;
        public const string TEMPLATEKEY_PICTURE_SATURATION                      = "Picture Saturation"                  ;
        public const string TEMPLATEKEY_PICTURE_CONTRAST                        = "Picture Contrast"                    ;
        public const string TEMPLATEKEY_PICTURE_BRIGHTNESS                      = "Picture Brightness"                  ;
        public const string TEMPLATEKEY_PICTURE_SHARPNESS                       = "Picture Sharpness"                   ;
        public const string TEMPLATEKEY_GAMING_MODE                             = "Gaming Mode"                         ;
        public const string TEMPLATEKEY_MANUAL_WHITE_BALANCE_RED                = "Manual White Balance: Red"           ;
        public const string TEMPLATEKEY_MANUAL_WHITE_BALANCE_BLUE               = "Manual White Balance: Blue"          ;
        /// <summary>
        /// IAPI3 splits WDR into a mode parameter and a level parameter, while IAPI2 has only
        /// IAPI2_CMD_WDR, so WDR Level has no IAPI2 parameter in this class.
        /// </summary>
        public const string TEMPLATEKEY_WDR_ENABLED                             = "WDR Enabled"                         ;
        public const string TEMPLATEKEY_WDR_LEVEL                               = "WDR Level"                           ;
        public const string TEMPLATEKEY_BRIGHT_OBJECTS                          = "Bright Objects"                      ;
        public const string TEMPLATEKEY_IR_ILLUMINATOR                          = "IR Illuminator"                      ;
        public const string TEMPLATEKEY_IR_COMPENSATE                           = "IR Compensate"                       ;
        /// <summary>
        /// Corresponds to IAPI3_CMD_TDN_MODES, which sets the day/night mode and both thresholds in
        /// one string of three placeholders, and to the five TDN choice values above.
        /// </summary>
        public const string TEMPLATEKEY_TDN_MODES                               = "TDN Modes"                           ;
        /// <summary>
        /// Apart from the Security.Mode parameter, the two HTTPS-only strings further down each
        /// turn HTTPS on and HTTP off in one request, one through the Network tree and one through
        /// the Security tree.
        /// </summary>
        public const string TEMPLATEKEY_ENHANCED_SECURITY_MODE                  = "Enhanced Security Mode"              ;
        public const string TEMPLATEKEY_MOTION_DETECTION                        = "Motion Detection"                    ;
        public const string TEMPLATEKEY_MOUNT_TYPE                              = "Mount Type"                          ;
        public const string TEMPLATEKEY_PARTNER_ID                              = "Partner ID"                          ;
        /// <summary>
        /// On the device side the related pieces are the System.Config parameter and the upload
        /// action; IAPI3_CGI_CONFIG + IAPI3_ACTION_UPLOAD gives "/iAPI/config.cgi?action=upload".
        /// </summary>
        public const string TEMPLATEKEY_CONFIG_FILE                             = "Configuration File"                  ;
        public const string TEMPLATEKEY_EXPOSURE_MODE                           = "Exposure Mode"                       ;
        public const string TEMPLATEKEY_AUTHENTICATION                          = "Authentication"                      ;
        /// <summary>
        /// TrickleStor keys share a "TrickleStor: " prefix; "TrickleStor: Record Source" is a
        /// different string from the motion group's "Record: Record Source", so the two never
        /// collide in a lookup.
        /// </summary>
        public const string TEMPLATEKEY_TRICKLESTOR                             = "TrickleStor"                         ;
        public const string TEMPLATEKEY_TRICKLESTOR_EVENT_RECORDING             = "TrickleStor: Event Recording"        ;
        public const string TEMPLATEKEY_TRICKLESTOR_VE_IP_ADDRESS               = "TrickleStor: Video Edge IP Address"  ;
        public const string TEMPLATEKEY_TRICKLESTOR_RECORD_SOURCE               = "TrickleStor: Record Source"          ;
        /// <summary>
        /// Each stream key applies to one stream at a time; the matching IAPI3 parameters carry the
        /// stream number in {0}, and GOP length, rate control and the bit-rate keys sit under the
        /// H264 subtree there.
        /// </summary>
        public const string TEMPLATEKEY_STREAM_CONFIGURATION                    = "Stream Configuration"                ;
        public const string TEMPLATEKEY_STREAM_CODEC                            = "Stream Codec"                        ;
        public const string TEMPLATEKEY_STREAM_RESOLUTION                       = "Stream Resolution"                   ;
        public const string TEMPLATEKEY_STREAM_FRAME_RATE                       = "Stream Frame Rate"                   ;
        public const string TEMPLATEKEY_STREAM_RATE_CONTROL                     = "Stream Rate Control"                 ;
        public const string TEMPLATEKEY_STREAM_VBR_QUALITY                      = "Stream VBR Quality"                  ;
        public const string TEMPLATEKEY_STREAM_CBR_BIT_RATE                     = "Stream CBR Bit Rate"                 ;
        public const string TEMPLATEKEY_STREAM_CVBR_MAX_BIT_RATE                = "Stream CVBR Max Bit Rate"            ;
        public const string TEMPLATEKEY_STREAM_MJPEG_QUALITY                    = "Stream MJPEG Quality"                ;
        public const string TEMPLATEKEY_STREAM_GOP_LENGTH                       = "Stream GOP Length"                   ;
        /// <summary>
        /// Bracketed values mark group headers rather than settings; "[Motion Detection]" differs
        /// from TEMPLATEKEY_MOTION_DETECTION only by the brackets, so the two cannot be confused
        /// when matched exactly.
        /// </summary>
        public const string TEMPLATEKEY_MOTION_DETECTION_GROUPTAG               = "[Motion Detection]"                  ;
        public const string TEMPLATEKEY_MOTION_DETECTION_GROUP_GENERALSETTINGS  = "[Motion Detection General Settings]";
        public const string TEMPLATEKEY_MOTION_DETECTION_GROUP_RECORD           = "[Motion Detection Action Event: Record]";
        public const string TEMPLATEKEY_MOTION_DETECTION_GROUP_SMTP             = "[Motion Detection Action Event: SMTP]";
        public const string TEMPLATEKEY_MOTION_DETECTION_GROUP_FTP              = "[Motion Detection Action Event: FTP]";
        public const string TEMPLATEKEY_MOTION_DETECTION_GROUP_CIFS             = "[Motion Detection Action Event: CIFS]";
        /// <summary>
        /// General motion settings; the IAPI3 parameters for sensitivity, action and mask all use
        /// the fixed zone index in Motion.1.*, and IAPI2 has Motion.Level and Motion.Block instead.
        /// </summary>
        public const string TEMPLATEKEY_MOTION_GENERALSETTINGS_STREAMNUMBER     = "Motion Stream Number";
        public const string TEMPLATEKEY_MOTION_GENERALSETTINGS_MONTION_SENSITIVITY = "Motion Sensitivity";
        public const string TEMPLATEKEY_MOTION_GENERALSETTINGS_MONTION_ACTION   = "Motion Action";
        public const string TEMPLATEKEY_MOTION_GENERALSETTINGS_MONTION_MASK     = "Motion Mask";
        /// <summary>
        /// The text before the colon names the action-event group (Record, SMTP, FTP, CIFS), so
        /// keys with the same field name such as "SMTP: Username" and "FTP: Username" stay
        /// distinct.
        /// </summary>
        public const string TEMPLATEKEY_MOTION_RECORD_AE_RECORD_SOURCE          = "Record: Record Source"               ;
        public const string TEMPLATEKEY_MOTION_RECORD_AE_POST_EVENT             = "Record: Post Event"                  ;
        public const string TEMPLATEKEY_MOTION_RECORD_AE_PRE_EVENT              = "Record: Pre Event"                   ;
        /// <summary>
        /// Seven SMTP keys; IAPI3 adds a separate Smtp.Enabled parameter with no key here, and
        /// IAPI2 has no server-port parameter, so "SMTP: Server Port" has only an IAPI3 path.
        /// </summary>
        public const string TEMPLATEKEY_MOTION_SMTP_AE_MAIL_SERVER              = "SMTP: Mail Server"                   ;
        public const string TEMPLATEKEY_MOTION_SMTP_AE_SERVER_PORT              = "SMTP: Server Port"                   ;
        public const string TEMPLATEKEY_MOTION_SMTP_AE_FROM_ADDRESS             = "SMTP: From Address"                  ;
        public const string TEMPLATEKEY_MOTION_SMTP_AE_TO_ADDRESS               = "SMTP: To Address"                    ;
        public const string TEMPLATEKEY_MOTION_SMTP_AE_USE_AUTHENTICATION       = "SMTP: Use Authentication"            ;
        public const string TEMPLATEKEY_MOTION_SMTP_AE_USERNAME                 = "SMTP: Username"                      ;
        public const string TEMPLATEKEY_MOTION_SMTP_AE_PASSWORD                 = "SMTP: Password"                      ;
        /// <summary>
        /// The IAPI3 FTP parameters below include Network.Trickle.Enabled and Network.Trickle.Cap
        /// in the same group; no Ftp.* parameter carries a transfer rate, and IAPI2 has neither a
        /// secure-FTP nor a rate parameter.
        /// </summary>
        public const string TEMPLATEKEY_MOTION_FTP_AE_FTP_SERVER                = "FTP: FTP Server"                     ;
        public const string TEMPLATEKEY_MOTION_FTP_AE_SECURE_FTP                = "FTP: Secure FTP"                     ;
        public const string TEMPLATEKEY_MOTION_FTP_AE_FTP_PORT                  = "FTP: FTP Port"                       ;
        public const string TEMPLATEKEY_MOTION_FTP_AE_USERNAME                  = "FTP: Username"                       ;
        public const string TEMPLATEKEY_MOTION_FTP_AE_PASSWORD                  = "FTP: Password"                       ;
        public const string TEMPLATEKEY_MOTION_FTP_AE_UPLOAD_PATH               = "FTP: Upload Path"                    ;
        public const string TEMPLATEKEY_MOTION_FTP_AE_LIMIT_TRANSFER_RATE       = "FTP: Limit Transfer Rate"            ;
        public const string TEMPLATEKEY_MOTION_FTP_AE_MAX_TRANSFER_RATE         = "FTP: Max Transfer Rate"              ;
        /// <summary>
        /// CIFS keys have IAPI3 parameters only; the IAPI2 section defines no CIFS commands and no
        /// CIFS action flag.
        /// </summary>
        public const string TEMPLATEKEY_MOTION_CIFS_AE_NETWORK_PATH             = "CIFS: Network Path"                  ;
        public const string TEMPLATEKEY_MOTION_CIFS_AE_DOMAIN_NAME              = "CIFS: Domain Name"                   ;
        public const string TEMPLATEKEY_MOTION_CIFS_AE_USERNAME                 = "CIFS: Username"                      ;
        public const string TEMPLATEKEY_MOTION_CIFS_AE_PASSWORD                 = "CIFS: Password"                      ;
        /// <summary>
        /// The text before the "=" is exactly TEMPLATEKEY_MOTION_DETECTION, and the text after it
        /// is the matching group tag with its brackets and "Motion Detection " prefix removed, e.g.
        /// "[Motion Detection Action Event: Record]" gives "Action Event: Record".
        /// </summary>
        public const string TEMPLATEKEY_MOTION_DETECTION_RECORD                 = "Motion Detection=Action Event: Record"; //connects the AE record to a motion parameter
        public const string TEMPLATEKEY_MOTION_DETECTION_SMTP                   = "Motion Detection=Action Event: SMTP" ;   //connects the AE SMTP to a motion parameter
        public const string TEMPLATEKEY_MOTION_DETECTION_FTP                    = "Motion Detection=Action Event: FTP"  ;   //connects the AE FTP to a motion parameter
        public const string TEMPLATEKEY_MOTION_DETECTION_CIFS                   = "Motion Detection=Action Event: CIFS" ;   //connects the AE CIFS to a motion parameter

        /*************************************************
         * CGI API Commands
         * ***********************************************
         */
        //iAPI v3
        public const string IAPI3_CGI_ACCTMGMT   = "/iAPI/acctmgmt.cgi?";
        /// <summary>
        /// Every CGI path ends in "?", so an action fragment is appended directly: IAPI3_CGI_CONFIG
        /// + IAPI3_ACTION_READ + "Network" gives "/iAPI/config.cgi?action=read&amp;group=Network".
        /// </summary>
        public const string IAPI3_CGI_PTZFI      = "/iAPI/ptzfi.cgi?";
        public const string IAPI3_CGI_ELEMENT    = "/iAPI/element.cgi?";
        public const string IAPI3_CGI_STORAGE    = "/iAPI/storage.cgi?";
        public const string IAPI3_CGI_LICENSE    = "/iAPI/license.cgi?";
        public const string IAPI3_CGI_ANALYTICS  = "/iAPI/analytics.cgi?";
        public const string IAPI3_CGI_FW_UPGRADE = "/iAPI/firmwareupgrade.cgi?";
        public const string IAPI3_CGI_CONFIG     = "/iAPI/config.cgi?";
        /// <summary>
        /// Each endpoint here is a separate script under /iAPI/; the IAPI2 dialect uses the single
        /// path /cgi-bin/admin/param.cgi? defined below for its parameters.
        /// </summary>
        public const string IAPI3_CGI_REBOOT     = "/iAPI/reboot.cgi?";
        //iAPI v2
        public const string IAPI2_CGI_PARAM      = "/cgi-bin/admin/param.cgi?";
        //iAPI all version actions
        public const string IAPI3_ACTION_EXPLAIN = "action=Explain";
        /// <summary>
        /// Action fragments end in one of three ways: update, delete and create end in "&amp;" so
        /// parameters follow directly; read ends in "group=" so only a group name follows; Explain,
        /// Status and upload end bare, so IAPI3_ACTION_GROUP's leading "&amp;" is what joins a
        /// group, as in "action=Explain&amp;group=Stream".
        /// </summary>
        public const string IAPI3_ACTION_STATUS  = "action=Status";
        public const string IAPI3_ACTION_UPDATE  = "action=update&";
        public const string IAPI3_ACTION_DELETE  = "action=delete&";
        /// <summary>
        /// Worked example for the "&amp;"-terminated forms: IAPI3_CGI_CONFIG + IAPI3_ACTION_UPDATE
        /// + "Network.Rtsp.Port=554" gives
        /// "/iAPI/config.cgi?action=update&amp;Network.Rtsp.Port=554".
        /// </summary>
        public const string IAPI3_ACTION_CREATE  = "action=create&";
        public const string IAPI3_ACTION_UPLOAD  = "action=upload";
        public const string IAPI3_ACTION_READ    = "action=read&group=";
        public const string IAPI3_ACTION_GROUP   = "&group=";        //iAPI v3
        /// <summary>
        /// IAPI2 reads with action=list rather than action=read: IAPI2_CGI_PARAM +
        /// IAPI2_ACTION_READ + "Time" gives "/cgi-bin/admin/param.cgi?action=list&amp;group=Time".
        /// </summary>
        public const string IAPI2_ACTION_READ    = "action=list&group=";        //iAPI v2

        /*************************************************
         * Commands
         * ***********************************************
         */
        
        //identify commands
        public const string IAPI3_CMD_FRIENDLY_NAME                  = "System.FriendlyName";
        /// <summary>
        /// Dotted parameter paths; the same path can also appear in the IAPI2 section
        /// (Time.NTP.Server is identical in both), while others differ, such as System.FriendlyName
        /// here against System.CameraTitle.
        /// </summary>
        public const string IAPI3_CMD_PARTNER_ID                     = "System.PartnerId";
        public const string IAPI3_CMD_HOSTNAME                       = "System.Hostname";
        public const string IAPI3_CMD_MODEL_NAME                     = "System.ModelName";
        public const string IAPI3_CMD_PRODUCT_CODE                   = "System.ProductCode";
        public const string IAPI3_CMD_SERIAL_NUMBER                  = "System.SerialNumber";
        public const string IAPI3_CMD_FIRMWARE_VERSION               = "System.Version.Firmware";
        public const string IAPI3_CMD_IAPI_VERSION                   = "System.Version.iAPI";
        public const string IAPI3_CMD_CONFIG_UPLOAD_GET              = "System.Config";
        public const string IAPI3_CMD_MAC_ADDRESS                    = "Network.MacAddress";
        public const string IAPI3_CMD_DNS_SERVER                     = "Network.IPv4.DNS";
        public const string IAPI3_CMD_GATEWAY                        = "Network.IPv4.Gateway";
        public const string IAPI3_CMD_SUBNET_MASK                    = "Network.IPv4.SubnetMask";
        public const string IAPI3_CMD_IPV4_ADDRESS                   = "Network.IPv4.IPAddress";

        /// <summary>
        /// The Network.IPv4.Dhcp path in this block, together with DNS, address, gateway, subnet
        /// mask and System.PartnerId, is what AUTOMATIC_REBOOT_TRIGGER lists.
        /// </summary>
        public const string IAPI3_CMD_TIME_ZONE                      = "Time.ServerTime.TimeZone";
        public const string IAPI3_CMD_NTP_SERVER                     = "Time.NTP.Server";
        public const string IAPI3_CMD_NTP_ENABLED                    = "Time.NTP.Enabled";
        public const string IAPI3_CMD_RTSP_ENABLED                   = "Network.Rtsp.Enabled";
        public const string IAPI3_CMD_RTSP_PORT                      = "Network.Rtsp.Port";
        public const string IAPI3_CMD_IPV4_DHCP                      = "Network.IPv4.Dhcp";
        public const string IAPI3_CMD_IPV6_ENABLED                   = "Network.IPv6.Enabled";

        //imageSource
        public const string IAPI_CMD_AUTOFOCUS                   = "AutoFocus";
        /// <summary>
        /// Unlike its neighbours this has no dotted path and no IAPI3 prefix, being just
        /// "AutoFocus".
        /// </summary>
        public const string IAPI3_CMD_AUTO_WHITE_BALANCE             = "ImageSource.WB.Mode";               //on or off, Enable or Disabled
        public const string IAPI3_CMD_PICTURE_SATURATION             = "ImageSource.Sensor.Saturation";     //0-255
        public const string IAPI3_CMD_PICTURE_CONTRAST               = "ImageSource.Sensor.Contrast";       //0-255
        public const string IAPI3_CMD_PICTURE_BRIGHTNESS             = "ImageSource.Sensor.Brightness";     //0-255
        public const string IAPI3_CMD_PICTURE_SHARPNESS              = "ImageSource.Sensor.Sharpness";      //0-255
        public const string IAPI3_CMD_GAMING_MODE                    = "ImageSource.ImagePriority";         //normal or Motion/Low is Bitrate
        public const string IAPI3_CMD_MANUAL_WHITE_BALANCE_RED       = "ImageSource.WB.Manual.RGain";       //0-255
        public const string IAPI3_CMD_MANUAL_WHITE_BALANCE_BLUE      = "ImageSource.WB.Manual.BGain";       //0-255
        /// <summary>
        /// This path sits under Exposure.Auto alongside WdrLevel, whereas IAPI2 uses the single
        /// parameter ImageSource.Sensor.AE.AEWdrMode.
        /// </summary>
        public const string IAPI3_CMD_WDR_ENABLED       = "ImageSource.Exposure.Auto.WdrMode";         //ON or OFF for compatibility with element8.
        public const string IAPI3_CMD_WDR_LEVEL                      = "ImageSource.Exposure.Auto.WdrLevel";//0-8 or as presented in API Explain.
        public const string IAPI3_CMD_BRIGHT_OBJECTS                 = "ImageSource.Exposure.BrightObj.Mode";   //auto, ignore or emphasize
        /// <summary>
        /// The path is character-for-character the same as IAPI2_CMD_IR_ILLUMINATOR, though the
        /// value comments of the two differ (words here, 0/1 there).
        /// </summary>
        public const string IAPI3_CMD_IR_ILLUMINATOR                 = "ImageSource.Device.IR.IlluminationControl"; //onDemand or alwaysOn
        /// <summary>
        /// IR compensation is reachable both through this parameter and through the
        /// AJAX_CMD_IR_COMPENSATE strings further down.
        /// </summary>
        public const string IAPI3_CMD_IR_COMPENSATE                  = "ImageSource.Device.DayNight.IR.Focus.Enabled";
        public const string IAPI3_CMD_EXPOSURE_MODE                  = "ImageSource.Exposure.Mode";
        /// <summary>
        /// Takes the values in IAPI3_CMD_AUTHENTICATION_BASIC or IAPI3_CMD_AUTHENTICATION_DIGEST,
        /// which are capitalised, unlike the lowercase exposure-mode values.
        /// </summary>
        public const string IAPI3_CMD_AUTHENTICATION                 = "Security.SessionAuthentication";

        //exposure modes
        public const string IAPI3_CMD_EXPOSURE_MODE_DEMO             = "demo";
        /// <summary>
        /// Device values are lowercase and case matters in string comparison, so "Auto" (the
        /// template key) and "auto" (this value) are different strings.
        /// </summary>
        public const string IAPI3_CMD_EXPOSURE_MODE_AUTO             = "auto";
        public const string IAPI3_CMD_EXPOSURE_MODE_OUTDOOR          = "outdoor";
        public const string IAPI3_CMD_EXPOSURE_MODE_INDOOR           = "indoor";
        public const string IAPI3_CMD_EXPOSURE_MODE_GAMING           = "gaming";
        public const string IAPI3_CMD_EXPOSURE_MODE_LPR_LOW          = "lpr_low";
        public const string IAPI3_CMD_EXPOSURE_MODE_LPR_MID          = "lpr_mid";
        public const string IAPI3_CMD_EXPOSURE_MODE_LPR_HIGH         = "lpr_high";
        public const string IAPI3_CMD_EXPOSURE_MODE_SHUTTER_PRIORITY = "shutter";
        public const string IAPI3_CMD_EXPOSURE_MODE_IRIS_PRIORITY    = "iris";
        public const string IAPI3_CMD_EXPOSURE_MODE_MANUAL           = "manual";

        //authentication modes
        public const string IAPI3_CMD_AUTHENTICATION_BASIC           = "Basic";
        public const string IAPI3_CMD_AUTHENTICATION_DIGEST          = "Digest";

        //press IR Compensate using AJAX
        public const string AJAX_CMD_IR_COMPENSATE                  = "php/doAjax.php?script";
        /// <summary>
        /// The data part is percent-encoded JSON with op and val fields, and the C# escape "\\"
        /// leaves a literal backslash before each brace; the three strings differ only in op (set
        /// or get) and val (1 or 0).
        /// </summary>
        public const string AJAX_CMD_IR_COMPENSATE_ENABLE           = "irComp&data=\\{%22op%22:%22set%22,%22val%22:%221%22\\}";
        public const string AJAX_CMD_IR_COMPENSATE_DISABLE          = "irComp&data=\\{%22op%22:%22set%22,%22val%22:%220%22\\}";
        public const string AJAX_CMD_IR_COMPENSATE_GET_CALL         = "irComp&data=\\{%22op%22:%22get%22,%22val%22:%220%22\\}";

        /// <summary>
        /// Holds the six IAPI3 parameter names for DHCP, DNS, IPv4 address, gateway, subnet mask
        /// and partner ID; readonly stops reassigning the field but not Add or Remove on the list,
        /// and List.Contains on it compares ordinally and case-sensitively.
        /// </summary>
        public readonly List<string> AUTOMATIC_REBOOT_TRIGGER = new List<string>
        { 
            IAPI3_CMD_IPV4_DHCP,
            IAPI3_CMD_DNS_SERVER,
            IAPI3_CMD_IPV4_ADDRESS,
            IAPI3_CMD_GATEWAY,
            IAPI3_CMD_SUBNET_MASK,
            IAPI3_CMD_PARTNER_ID
        };
        
        /// <summary>
        /// A full assignment of three parameters rather than a name; string.Format fills Mode,
        /// D2NThreshold and N2DThreshold in that order, and the trailing 0-7 note applies to Mode.
        /// </summary>
        public const string IAPI3_CMD_TDN_MODES                      = "ImageSource.Device.DayNight.Mode={0}&ImageSource.Device.DayNight.D2NThreshold={1}&ImageSource.Device.DayNight.N2DThreshold={2}"; //0-7
        /// <summary>
        /// Names only the first of the three parameters in IAPI3_CMD_TDN_MODES, with no thresholds
        /// and no value.
        /// </summary>
        public const string IAPI3_CMD_TDN_MODES_COLOR_BW             = "ImageSource.Device.DayNight.Mode"; //0-7

        public const string IAPI3_CMD_MOUNT_TYPE                     = "ImageSource.Sensor.Mounting";
        /// <summary>
        /// Each stream path takes the stream number in {0}: string.Format(IAPI3_CMD_STREAM_CODEC,
        /// 2) gives "Stream.2.Codec", and string.Format(IAPI3_CMD_STREAM_GOP_LENGTH, 1) gives
        /// "Stream.1.H264.GOP".
        /// </summary>
        public const string IAPI3_CMD_STREAM_NUMBER                  = "Stream.{0}.Enabled";		            
        public const string IAPI3_CMD_STREAM_CODEC                   = "Stream.{0}.Codec";
        public const string IAPI3_CMD_STREAM_RESOLUTION              = "Stream.{0}.Resolution";
        public const string IAPI3_CMD_STREAM_GOP_LENGTH              = "Stream.{0}.H264.GOP";
        public const string IAPI3_CMD_STREAM_FRAME_RATE              = "Stream.{0}.FrameRate";
        public const string IAPI3_CMD_STREAM_RATE_CONTROL            = "Stream.{0}.H264.RateControl";
        public const string IAPI3_CMD_STREAM_VBR_QUALITY             = "Stream.{0}.H264.Quality";
        public const string IAPI3_CMD_STREAM_CBR_BIT_RATE            = "Stream.{0}.H264.CBRBitrate";
        public const string IAPI3_CMD_STREAM_CVBR_MAX_BIT_RATE       = "Stream.{0}.H264.CVBRMaxBitrate";
        public const string IAPI3_CMD_STREAM_MJPEG_QUALITY           = "Stream.{0}.MJPEG.Quality";
        public const string IAPI3_CMD_ENHANCED_SECURITY_MODE         = "Security.Mode";

        //account management
        public const string IAPI3_CMD_CREATE_USER                    = "user={0},password={1},level={2}";
        /// <summary>
        /// Pairs by name with IAPI3_CGI_ACCTMGMT; CREATE_USER separates its user, password and
        /// level fields with commas rather than "&amp;", while DELETE_USER carries only the user.
        /// </summary>
        public const string IAPI3_CMD_DELETE_USER                    = "user={0}";

        //Date & Time
        public const string IAPI3_CMD_SET_DATE_PARAMS                = "Time.ServerDate.Year={0}&Time.ServerDate.Month={1}&Time.ServerDate.Day={2}";
        /// <summary>
        /// string.Format with plain integers adds no zero padding:
        /// string.Format(IAPI3_CMD_SET_TIME_PARAMS, 14, 5, 0) gives
        /// "Time.ServerTime.Hour=14&amp;Time.ServerTime.Minute=5&amp;Time.ServerTime.Second=0".
        /// </summary>
        public const string IAPI3_CMD_SET_TIME_PARAMS                = "Time.ServerTime.Hour={0}&Time.ServerTime.Minute={1}&Time.ServerTime.Second={2}";

        //enhanced security mode
        public const string IAPI3_CMD_ENABLE_HTTPS_ONLY_NETWORK_METHOD  = "Network.Https.Enabled=1&Network.Http.Enabled=0";
        /// <summary>
        /// Both strings are complete assignments with fixed values that switch HTTPS on and HTTP
        /// off; they differ in parameter tree (Network versus Security.HTTPMethod) and take no
        /// placeholders.
        /// </summary>
        public const string IAPI3_CMD_ENABLE_HTTPS_ONLY_SECURITY_METHOD = "Security.HTTPMethod.Https=1&Security.HTTPMethod.Http.Enabled=0";

        //motion detection commands
        public const string IAPI3_CMD_MOTION_MASK                    = "Motion.1.Mask";
        /// <summary>
        /// Mask, sensitivity, action and zone enable are fixed to index 1, while Motion.Enabled
        /// below has no index and is a separate switch from Motion.1.Enabled.
        /// </summary>
        public const string IAPI3_CMD_MOTION_SENSITIVITY             = "Motion.1.Sensitivity";
        public const string IAPI3_CMD_MOTION_ACTION                  = "Motion.1.Action";
        public const string IAPI3_CMD_MOTION_ENABLE_ZONE             = "Motion.1.Enabled";
        public const string IAPI3_CMD_MOTION_ENABLE                  = "Motion.Enabled";

        //motion detection action event record
        public const string IAPI3_CMD_RECORD_EVENT_RECORDING_ENABLED = "Record.Enabled";
        /// <summary>
        /// Record parameters have no stream or motion index; linking recording to motion goes
        /// through IAPI3_CMD_ACTION_RECORD_ENABLED instead.
        /// </summary>
        public const string IAPI3_CMD_RECORD_SOURCE                  = "Record.StreamId";    //1,2,3 etc.  not supported by fisheye modules
        public const string IAPI3_CMD_RECORD_DURATION_PRE            = "Record.Duration.Pre";
        public const string IAPI3_CMD_RECORD_DURATION_POST           = "Record.Duration.Post";

        //TrickleStor commands
        public const string IAPI3_CMD_TRICKLESTOR_VE_IP_ADDRESS      = "Record.Backfill.Monitored.IPAddress";

        //motion detection action event smtp
        public const string IAPI3_CMD_SMTP_ENABLED                   = "Smtp.Enabled";
        /// <summary>
        /// Server, port, sender, recipient and auth parameters; Smtp.Sender and Smtp.UserName and
        /// Smtp.Password have the same paths in IAPI2, but server and recipient differ (ServerIP,
        /// Receiver).
        /// </summary>
        public const string IAPI3_CMD_SMTP_SERVER                    = "Smtp.Server";
        public const string IAPI3_CMD_SMTP_SERVER_PORT               = "Smtp.ServerPort";
        public const string IAPI3_CMD_SMTP_SENDER                    = "Smtp.Sender";
        public const string IAPI3_CMD_SMTP_RECIPIENT                 = "Smtp.Recipient";
        public const string IAPI3_CMD_SMTP_AUTH_ENABLED              = "Smtp.AuthEnabled";
        public const string IAPI3_CMD_SMTP_USERNAME                  = "Smtp.UserName";
        public const string IAPI3_CMD_SMTP_PASSWORD                  = "Smtp.Password";

        //motion detection action event ftp
        public const string IAPI3_CMD_FTP_ENABLED                    = "Ftp.Enabled";
        /// <summary>
        /// The last two constants in this block are Network.Trickle.* paths rather than Ftp.*
        /// paths, though they are grouped with the FTP action event.
        /// </summary>
        public const string IAPI3_CMD_FTP_SECURE_ENABLED             = "Ftp.SecureEnabled";
        public const string IAPI3_CMD_FTP_SERVER                     = "Ftp.Server";
        public const string IAPI3_CMD_FTP_SERVER_PORT                = "Ftp.ServerPort";
        public const string IAPI3_CMD_FTP_USERNAME                   = "Ftp.UserName";
        public const string IAPI3_CMD_FTP_PASSWORD                   = "Ftp.Password";
        public const string IAPI3_CMD_FTP_UPLOAD_PATH                = "Ftp.UploadPath";
        public const string IAPI3_CMD_NETWORK_TRICKLE_ENABLED        = "Network.Trickle.Enabled";
        public const string IAPI3_CMD_NETWORK_TRICKLE_CAP            = "Network.Trickle.Cap";

        //motion detection action event cifs
        public const string IAPI3_CMD_CIFS_ENABLED                   = "Cifs.Enabled";
        /// <summary>
        /// CIFS parameters have an Enabled switch of their own and a separate per-action enable in
        /// IAPI3_CMD_ACTION_CIFS_ENABLED.
        /// </summary>
        public const string IAPI3_CMD_CIFS_NETWORK_PATH              = "Cifs.NetworkPath";
        public const string IAPI3_CMD_CIFS_DOMAIN                    = "Cifs.Domain";
        public const string IAPI3_CMD_CIFS_USERNAME                  = "Cifs.UserName";
        public const string IAPI3_CMD_CIFS_PASSWORD                  = "Cifs.Password";

        //connect action events to motion detection commands
        public const string IAPI3_CMD_ACTION_RECORD_ENABLED          = "Action.{0}.Record.Enabled={1}";
        /// <summary>
        /// These four are complete assignments with two slots, action index then value:
        /// string.Format(IAPI3_CMD_ACTION_SMTP_ENABLED, 1, 1) gives "Action.1.Smtp.Enabled=1".
        /// </summary>
        public const string IAPI3_CMD_ACTION_SMTP_ENABLED            = "Action.{0}.Smtp.Enabled={1}";
        public const string IAPI3_CMD_ACTION_FTP_ENABLED             = "Action.{0}.Ftp.Enabled={1}";
        public const string IAPI3_CMD_ACTION_CIFS_ENABLED            = "Action.{0}.Cifs.Enabled={1}";

        /*************************************************
         * IAPI v2 Commands
         * ***********************************************
         */
        public const string IAPI2_CMD_FRIENDLY_NAME                      = "System.CameraTitle";
        /// <summary>
        /// IAPI2 paths often differ from their IAPI3 counterparts for the same setting
        /// (Time.TimeZone against Time.ServerTime.TimeZone, Network.Dhcp against
        /// Network.IPv4.Dhcp), but several are identical, such as Time.NTP.Server and the four
        /// picture parameters.
        /// </summary>
        public const string IAPI2_CMD_TIME_ZONE                          = "Time.TimeZone";
        public const string IAPI2_CMD_NTP_SERVER                         = "Time.NTP.Server";
        public const string IAPI2_CMD_IPV4_DHCP                          = "Network.Dhcp";
        /// <summary>
        /// Single IAPI2 parameters for date and time, in addition to the short year/month/day and
        /// hour/minute/second forms defined below.
        /// </summary>
        public const string IAPI2_CMD_DATE                               = "Time.ServerDate";
        public const string IAPI2_CMD_TIME                               = "Time.ServerTime";
        public const string IAPI2_CMD_AUTO_WHITE_BALANCE                 = "ImageSource.Sensor.WhiteBalanceMode";
        public const string IAPI2_CMD_PICTURE_SATURATION                 = "ImageSource.Sensor.Saturation";
        public const string IAPI2_CMD_PICTURE_CONTRAST                   = "ImageSource.Sensor.Contrast";
        public const string IAPI2_CMD_PICTURE_BRIGHTNESS                 = "ImageSource.Sensor.Brightness";
        public const string IAPI2_CMD_PICTURE_SHARPNESS                  = "ImageSource.Sensor.Sharpness";
        /// <summary>
        /// Lives under Image.Appearance, whereas the IAPI3 counterpart is
        /// ImageSource.ImagePriority.
        /// </summary>
        public const string IAPI2_CMD_GAMING_MODE                        = "Image.Appearance.GamingMode";      //gaming or motion
        public const string IAPI2_CMD_MANUAL_WHITE_BALANCE_RED           = "ImageSource.Sensor.MWB.RGain";     //0-255
        public const string IAPI2_CMD_MANUAL_WHITE_BALANCE_BLUE          = "ImageSource.Sensor.MWB.BGain";     //0-255
        public const string IAPI2_CMD_WDR                                = "ImageSource.Sensor.AE.AEWdrMode";  //ON or OFF for compatibility with element8.
        public const string IAPI2_CMD_IR_ILLUMINATOR                     = "ImageSource.Device.IR.IlluminationControl";   //0=onDemand or 1=alwaysOn, for compatibility with element8.
        //account management
        public const string IAPI2_CMD_CHANGE_PASSWORD                    = "user={0}&pwd={1}";
        //Date & Time
        public const string IAPI2_CMD_SET_DATE_PARAMS                    = "year={0}&month={1}&day={2}";
        /// <summary>
        /// The IAPI2 date and time forms use short unprefixed names (year=, hour=) where IAPI3 uses
        /// full paths, e.g. string.Format(IAPI2_CMD_SET_TIME_PARAMS, 14, 5, 0) gives
        /// "hour=14&amp;minute=5&amp;second=0".
        /// </summary>
        public const string IAPI2_CMD_SET_TIME_PARAMS                    = "hour={0}&minute={1}&second={2}";
        //TDN modes
        public const string IAPI2_CMD_TDN                                = "ImageSource.Device.ICR.Mode";
        /// <summary>
        /// The three auto modes share Mode=0 and differ only in ThresholdLevel, which runs opposite
        /// to the label: Auto Low sends 2, Auto Mid 1 and Auto High 0; forced B/W is Mode=1 and
        /// forced colour Mode=2, with no threshold.
        /// </summary>
        public const string IAPI2_CMD_TDN_MODE_AUTOLOW                   = "ImageSource.Device.ICR.Mode=0&ImageSource.Device.ICR.ThresholdLevel=2";
        public const string IAPI2_CMD_TDN_MODE_AUTOMID                   = "ImageSource.Device.ICR.Mode=0&ImageSource.Device.ICR.ThresholdLevel=1";
        public const string IAPI2_CMD_TDN_MODE_AUTOHIGH                   = "ImageSource.Device.ICR.Mode=0&ImageSource.Device.ICR.ThresholdLevel=0";
        public const string IAPI2_CMD_TDN_MODE_FORCED_BW                 = "ImageSource.Device.ICR.Mode=1";
        public const string IAPI2_CMD_TDN_MODE_FORCED_COLOR              = "ImageSource.Device.ICR.Mode=2";
        
        /// <summary>
        /// Holds the literal word IGNORE instead of a parameter path, unlike its IAPI3 counterpart
        /// Stream.{0}.Enabled.
        /// </summary>
        public const string IAPI2_CMD_STREAM_NUMBER                      = "IGNORE";                       //no stream number just "Yes"
        /// <summary>
        /// Codec uses two fixed names, Primary and Secondary, rather than a stream number in a
        /// placeholder.
        /// </summary>
        public const string IAPI2_CMD_STREAM_CODEC_PRIMARY               = "Image.Appearance.PrimaryStream"    ;
        public const string IAPI2_CMD_STREAM_CODEC_SECONDARY             = "Image.Appearance.SecondaryStream"  ;
        public const string IAPI2_CMD_STREAM_RESOLUTION                  = "Image.Appearance.Stream{0}Resolution";
        /// <summary>
        /// The placeholder sits directly after the codec name, so
        /// string.Format(IAPI2_CMD_STREAM_FRAME_RATE_H264, 1) gives
        /// "Image.Appearance.H2641FrameRate"; H264 and Jpeg frame rates are separate parameters
        /// here.
        /// </summary>
        public const string IAPI2_CMD_STREAM_FRAME_RATE_H264             = "Image.Appearance.H264{0}FrameRate"    ;
        public const string IAPI2_CMD_STREAM_FRAME_RATE_MJPEG            = "Image.Appearance.Jpeg{0}FrameRate"    ;
        public const string IAPI2_CMD_STREAM_GOP_LENGTH                  = "Image.Appearance.H264{0}GOP"       ;
        public const string IAPI2_CMD_STREAM_RATE_CONTROL                = "Image.Appearance.H264{0}RateControl";
        public const string IAPI2_CMD_STREAM_VBR_QUALITY                 = "Image.Appearance.H264{0}QP";
        public const string IAPI2_CMD_STREAM_CBR_BIT_RATE                = "Image.Appearance.H264{0}BitRate";
        public const string IAPI2_CMD_STREAM_MJPEG_QUALITY               = "Image.Appearance.Jpeg{0}Quality"   ;

        //motion detection commands
        public const string IAPI2_CMD_MOTION_ENABLE                      = "Motion.Enable";                     //0=disabled, 1=enabled
        /// <summary>
        /// Motion.Enable here is spelled differently from IAPI3's Motion.Enabled, and sensitivity
        /// is Motion.Level rather than Motion.1.Sensitivity.
        /// </summary>
        public const string IAPI2_CMD_MOTION_LEVEL                       = "Motion.Level";                      //sensitivity from 0 to 4
        public const string IAPI2_CMD_MOTION_BLOCK                       = "Motion.Block";                      //masking string

        //motion detection action event smtp
        public const string IAPI2_CMD_SMTP_SERVER                        = "Smtp.ServerIP";
        /// <summary>
        /// The IAPI2 SMTP group has no enabled switch and no server port, and its auth switch is
        /// Smtp.AuthEnable rather than Smtp.AuthEnabled.
        /// </summary>
        public const string IAPI2_CMD_SMTP_SENDER                        = "Smtp.Sender";
        public const string IAPI2_CMD_SMTP_RECEIVER                      = "Smtp.Receiver";
        public const string IAPI2_CMD_SMTP_AUTH_ENABLED                  = "Smtp.AuthEnable";
        public const string IAPI2_CMD_SMTP_USERNAME                      = "Smtp.UserName";
        public const string IAPI2_CMD_SMTP_PASSWORD                      = "Smtp.Password";

        //motion detection action event ftp
        public const string IAPI2_CMD_FTP_SERVER                         = "Ftp.ServerIP";
        /// <summary>
        /// No secure-FTP or enabled parameter exists for IAPI2, and the server is Ftp.ServerIP
        /// rather than Ftp.Server.
        /// </summary>
        public const string IAPI2_CMD_FTP_SERVER_PORT                    = "Ftp.ServerPort";
        public const string IAPI2_CMD_FTP_USERNAME                       = "Ftp.UserName";
        public const string IAPI2_CMD_FTP_PASSWORD                       = "Ftp.Password";
        public const string IAPI2_CMD_FTP_UPLOAD_PATH                    = "Ftp.UploadPath";

        //connect action events to motion detection commands
        public const string IAPI2_CMD_ACTION_RECORD_ENABLED              = "Motion.SdRec";   //0/1, disabled/eanbled
        /// <summary>
        /// IAPI2 links action events to motion with flat Motion.* flags and no action index, unlike
        /// IAPI3's Action.{0}.*; record, SMTP and FTP have flags but CIFS has none.
        /// </summary>
        public const string IAPI2_CMD_ACTION_SMTP_ENABLED                = "Motion.SmtpRec"; //0/1, disabled/eanbled
        public const string IAPI2_CMD_ACTION_FTP_ENABLED                 = "Motion.FtpRec";  //0/1, disabled/eanbled
    }
}
