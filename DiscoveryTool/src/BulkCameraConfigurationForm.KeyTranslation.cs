/*
 * Translates camera settings between localized display keys (the DISPLAYKEY_* resource strings)
 * and fixed English "Tag=Value" strings for the bulk camera configuration form. TranslateKeyToTag
 * turns a localized key and value into an English tag. Free-form settings keep the value as given,
 * and enumerated settings map a localized value to a fixed English word. GetEnglishKeyTranslation
 * reads such a string back from a ListViewItem's Tag and rebuilds it from the text on either side
 * of the first "=". GetEngKeyTranslation maps an English tag name back to its localized key, so
 * its case labels must match TranslateKeyToTag's tag texts exactly. Each method catches every
 * exception, writes it to Trace and returns "" instead of throwing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace DiscoveryTool
{
    public partial class BulkCameraConfigurationForm : Form
    {
        /// <summary>
        /// Compares key against the DISPLAYKEY_* resources one after another with string.Equals,
        /// which is ordinal and case-sensitive, and the first match wins. For example, the
        /// DISPLAYKEY_PICTURE_BRIGHTNESS key with value "5" gives "Picture Brightness=5". A null
        /// key throws on the first Equals, and the catch turns that into "". A null value in an
        /// append-style branch gives just "Tag=", because concatenation treats null as empty.
        /// </summary>
        private string TranslateKeyToTag(string key, string value)
        {
            // Stays "" when no branch matches or an exception is thrown, so the caller cannot tell
            // those two cases apart by the result.
            string translatedKey = "";

		    // One try covers the whole chain, so a failure in any branch ends the translation with
		    // "" rather than a partial tag.
		    try
		    {
			    if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_ADMIN_PASSWORD))
			    {
				    // The value is appended as is, with no escaping. A value that contains "="
				    // still round-trips, because GetEnglishKeyTranslation splits only at the first
				    // "=".
				    translatedKey = "Admin Password=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_ADMIN_USERNAME))
			    {
				    translatedKey = "Admin Username=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_DATE))
			    {
				    // Date and time values are passed through untouched, so whatever format the
				    // caller supplies is the format in the tag.
				    translatedKey = "Date=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_TIME
				    ))
			    {
				    translatedKey = "Time=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_TIME_ZONE))
			    {
				    translatedKey = "Time Zone=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_NTP_ENABLED))
			    {
				    // In the enabled/disabled branches the value is compared with the localized
				    // ENABLED and DISABLED resources and replaced by the English word. Any other
				    // value, such as "" or a differently cased word, gives the bare tag "NTP
				    // Enabled" with no "=", which GetEnglishKeyTranslation then turns into "".
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE))
				    {
					    translatedKey = "NTP Enabled=Enabled";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_DISABLED_VALUE))
				    {
					    translatedKey = "NTP Enabled=Disabled";
				    }
				    else
				    {
					    // A bare tag still carries the setting's name, so GetEngKeyTranslation can
					    // map it back to DISPLAYKEY_NTP_ENABLED even though it has no value.
					    translatedKey = "NTP Enabled";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_RTSP_ENABLED))
			    {
				    // Same three-way pattern as NTP: localized enabled or disabled becomes the
				    // English word, and anything else leaves the bare name.
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE))
				    {
					    translatedKey = "RTSP Enabled=Enabled";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_DISABLED_VALUE))
				    {
					    translatedKey = "RTSP Enabled=Disabled";
				    }
				    else
				    {
					    translatedKey = "RTSP Enabled";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_IPV4_DHCP))
			    {
				    // The DHCP setting uses the shared enabled/disabled resources too, so it
				    // depends on those two resource strings being different from each other.
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE))
				    {
					    translatedKey = "IPv4 DHCP=Enabled";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_DISABLED_VALUE))
				    {
					    translatedKey = "IPv4 DHCP=Disabled";
				    }
				    else
				    {
					    translatedKey = "IPv4 DHCP";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_IPV6_ENABLED))
			    {
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE))
				    {
					    translatedKey = "IPv6 Enabled=Enabled";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_DISABLED_VALUE))
				    {
					    translatedKey = "IPv6 Enabled=Disabled";
				    }
				    else
				    {
					    translatedKey = "IPv6 Enabled";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_AUTO_FOCUS))
			    {
				    // The value is not read here: a matching key always gives
				    // "Auto-Focus=Enabled", even when the value is the localized disabled text,
				    // null or empty.
				    translatedKey = "Auto-Focus=Enabled";
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_ENHANCED_SECURITY_MODE))
			    {
				    // Because this branch calls value.Equals, a null value throws and the catch
				    // returns "". The Auto-Focus and Auto White Balance branches never read the
				    // value, so null does not throw there.
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE))
				    {
					    translatedKey = "Enhanced Security Mode=Enabled";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_DISABLED_VALUE))
				    {
					    translatedKey = "Enhanced Security Mode=Disabled";
				    }
				    else
				    {
					    translatedKey = "Enhanced Security Mode";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_AUTO_WHITE_BALANCE))
			    {
				    // Like Auto-Focus, the value is ignored and the tag is always Enabled.
				    translatedKey = "Auto White Balance=Enabled";
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_GAMING_MODE))
			    {
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE))
				    {
					    translatedKey = "Gaming Mode=Enabled";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_DISABLED_VALUE))
				    {
					    translatedKey = "Gaming Mode=Disabled";
				    }
				    else
				    {
					    translatedKey = "Gaming Mode";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_WDR_ENABLED))
			    {
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE))
				    {
					    translatedKey = "WDR Enabled=Enabled";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_DISABLED_VALUE))
				    {
					    translatedKey = "WDR Enabled=Disabled";
				    }
				    else
				    {
					    translatedKey = "WDR Enabled";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS))
			    {
				    // A three-way choice. Only the three localized Bright Objects resources are
				    // recognized, and any other value gives the bare "Bright Objects".
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS_AUTO))
				    {
					    translatedKey = "Bright Objects=Auto";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS_EMPHASIZE))
				    {
					    translatedKey = "Bright Objects=Emphasize";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS_IGNORE))
				    {
					    translatedKey = "Bright Objects=Ignore";
				    }
				    else
				    {
					    translatedKey = "Bright Objects";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_IR_ILLUMINATOR))
			    {
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE))
				    {
					    translatedKey = "IR Illuminator=Enabled";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_DISABLED_VALUE))
				    {
					    translatedKey = "IR Illuminator=Disabled";
				    }
				    else
				    {
					    translatedKey = "IR Illuminator";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_IR_COMPENSATE))
			    {
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE))
				    {
					    translatedKey = "IR Compensate=Enabled";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_DISABLED_VALUE))
				    {
					    translatedKey = "IR Compensate=Disabled";
				    }
				    else
				    {
					    translatedKey = "IR Compensate";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_TDN_MODES))
			    {
				    // Five day/night options map to fixed English words. Note the English "Forced
				    // B/W" text contains a slash but no "=", so splitting at the first "=" leaves
				    // it intact.
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_TDN_AUTO_LOW))
				    {
					    translatedKey = "TDN Modes=Auto Low";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_TDN_AUTO_MID))
				    {
					    translatedKey = "TDN Modes=Auto Mid";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_TDN_AUTO_HIGH))
				    {
					    translatedKey = "TDN Modes=Auto High";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_TDN_FORCED_BW))
				    {
					    translatedKey = "TDN Modes=Forced B/W";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_TDN_FORCED_COLOR))
				    {
					    translatedKey = "TDN Modes=Forced Color";
				    }
				    else
				    {
					    translatedKey = "TDN Modes";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_CODEC))
			    {
				    // The stream settings from here through MJPEG quality pass numeric or
				    // free-form values through without any range check.
				    translatedKey = "Stream Codec=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_RESOLUTION))
			    {
				    translatedKey = "Stream Resolution=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_FRAME_RATE))
			    {
				    translatedKey = "Stream Frame Rate=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_GOP_LENGTH))
			    {
				    translatedKey = "Stream GOP Length=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_RATE_CONTROL))
			    {
				    translatedKey = "Stream Rate Control=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_VBR_QUALITY))
			    {
				    // Five localized quality levels map to English words, and an unrecognized
				    // level leaves the bare "Stream VBR Quality".
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_HIGHEST))
				    {
					    translatedKey = "Stream VBR Quality=Highest";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_HIGH))
				    {
					    translatedKey = "Stream VBR Quality=High";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_MEDIUM))
				    {
					    translatedKey = "Stream VBR Quality=Medium";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_LOW))
				    {
					    translatedKey = "Stream VBR Quality=Low";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_LOWEST))
				    {
					    translatedKey = "Stream VBR Quality=Lowest";
				    }
				    else
				    {
					    translatedKey = "Stream VBR Quality";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_CBR_BIT_RATE))
			    {
				    translatedKey = "Stream CBR Bit Rate=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_CVBR_MAX_BIT_RATE))
			    {
				    translatedKey = "Stream CVBR Max Bit Rate=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_MJPEG_QUALITY))
			    {
				    translatedKey = "Stream MJPEG Quality=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_PICTURE_SATURATION))
			    {
				    // The picture adjustment values are copied into the tag as text, so "0" and ""
				    // both give a tag with "=" followed by that text.
				    translatedKey = "Picture Saturation=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_PICTURE_CONTRAST))
			    {
				    translatedKey = "Picture Contrast=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_PICTURE_BRIGHTNESS))
			    {
				    translatedKey = "Picture Brightness=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_PICTURE_SHARPNESS))
			    {
				    translatedKey = "Picture Sharpness=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_BLUE))
			    {
				    // The colon inside the tag name comes before the "=", so the first "=" still
				    // separates the name from the value, and GetEngKeyTranslation matches the full
				    // "Manual White Balance: Blue" text.
				    translatedKey = "Manual White Balance: Blue=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_RED))
			    {
				    translatedKey = "Manual White Balance: Red=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_NTP_SERVER))
			    {
				    translatedKey = "NTP Server=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_RTSP_PORT))
			    {
				    // The port is copied as given, without checking it is numeric or in the
				    // 0–65535 port range.
				    translatedKey = "RTSP Port=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_WDR_LEVEL))
			    {
				    translatedKey = "WDR Level=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_CONFIGURATION))
			    {
				    // Only STREAM1 and STREAM2 are accepted here. A STREAM3 value falls to the
				    // bare tag, unlike the TrickleStor branches below, which also accept STREAM3.
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM1))
				    {
					    translatedKey = "Stream Configuration=Stream 1";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM2))
				    {
					    translatedKey = "Stream Configuration=Stream 2";
				    }
				    else
				    {
					    translatedKey = "Stream Configuration";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_MOUNT_TYPE))
			    {
				    // Two mount types are recognized, ceiling and wall, and any other value gives
				    // the bare "Mount Type".
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_MOUNT_TYPE_CEILING))
				    {
					    translatedKey = "Mount Type=Ceiling";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_MOUNT_TYPE_WALL))
				    {
					    translatedKey = "Mount Type=Wall";
				    }
				    else
				    {
					    translatedKey = "Mount Type";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_TRICKLESTOR))
			    {
				    // Reuses the STREAM1–STREAM3 resources shared with Stream Configuration and
				    // Record Source, so those resources decide which of the three streams is
				    // reported.
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM1))
				    {
					    translatedKey = "TrickleStor=Stream 1";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM2))
				    {
					    translatedKey = "TrickleStor=Stream 2";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM3))
				    {
					    translatedKey = "TrickleStor=Stream 3";
				    }
				    else
				    {
					    translatedKey = "TrickleStor";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_RECORD_SOURCE))
			    {
				    // The English tag carries a "TrickleStor: " prefix, and the reverse switch has
				    // a case with that same full text.
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM1))
				    {
					    translatedKey = "TrickleStor: Record Source=Stream 1";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM2))
				    {
					    translatedKey = "TrickleStor: Record Source=Stream 2";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM3))
				    {
					    translatedKey = "TrickleStor: Record Source=Stream 3";
				    }
				    else
				    {
					    translatedKey = "TrickleStor: Record Source";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_EVENT_RECORDING))
			    {
				    // Event recording uses the shared enabled/disabled resources under the
				    // prefixed tag name.
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE))
				    {
					    translatedKey = "TrickleStor: Event Recording=Enabled";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_DISABLED_VALUE))
				    {
					    translatedKey = "TrickleStor: Event Recording=Disabled";
				    }
				    else
				    {
					    translatedKey = "TrickleStor: Event Recording";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_VE_IP_ADDRESS_BACKFILL))
			    {
				    // The resource name ends in BACKFILL but the English tag reads "TrickleStor:
				    // Video Edge IP Address". The reverse switch maps that tag text back to
				    // DISPLAYKEY_VE_IP_ADDRESS_BACKFILL.
				    translatedKey = "TrickleStor: Video Edge IP Address=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_IPV4_DNS_SERVER))
			    {
				    // The English tags for DNS server and gateway do not start with "IPv4" even
				    // though their resources do. The reverse switch uses these exact texts.
				    translatedKey = "DNS Server=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_IPV4_ADDRESS))
			    {
				    // The address is copied verbatim, and no IP format check is made here.
				    translatedKey = "IPv4 Address=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_IPV4_GATEWAY))
			    {
				    translatedKey = "Default Gateway=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_IPV4_SUBNET_MASK))
			    {
				    translatedKey = "Subnet Mask=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_PARTNER_ID))
			    {
				    // Partner ID and configuration file values are also copied verbatim.
				    translatedKey = "Partner ID=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_CONFIG_FILE))
			    {
				    translatedKey = "Configuration File=" + value;
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_EXPOSURE_MODE))
			    {
				    // Ten localized exposure modes map to English words. An unlisted mode keeps
				    // only the name "Exposure Mode".
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_DEMO))
				    {
					    translatedKey = "Exposure Mode=Demo";
				    }
                    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_AUTO))
				    {
					    translatedKey = "Exposure Mode=Auto";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_OUTDOOR))
				    {
					    translatedKey = "Exposure Mode=Outdoor";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_INDOOR))
				    {
					    translatedKey = "Exposure Mode=Indoor";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_GAMING))
				    {
					    translatedKey = "Exposure Mode=Gaming";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_LPR_LOW))
				    {
					    translatedKey = "Exposure Mode=LPR Low";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_LPR_MID))
				    {
					    translatedKey = "Exposure Mode=LPR Mid";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_LPR_HIGH))
				    {
					    translatedKey = "Exposure Mode=LPR High";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_SHUTTER_PRIORITY))
				    {
					    translatedKey = "Exposure Mode=Shutter Priority";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_EXPOSURE_MODE_IRIS_PRIORITY))
				    {
					    translatedKey = "Exposure Mode=Iris Priority";
				    }
				    else
				    {
					    translatedKey = "Exposure Mode";
				    }
			    }
			    else if (key.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_AUTHENTICATION))
			    {
				    // The two authentication values become "Authentication_Basic" and
				    // "Authentication_Digest" rather than plain words, so any reader of these tags
				    // must expect those exact texts.
				    if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_AUTHENTICATION_BASIC))
				    {
					    translatedKey = "Authentication=Authentication_Basic";
				    }
				    else if (value.Equals(DiscoveryTool.Properties.Resources.DISPLAYKEY_AUTHENTICATION_DIGEST))
				    {
					    translatedKey = "Authentication=Authentication_Digest";
				    }
				    else
				    {
					    translatedKey = "Authentication";
				    }
			    }
			    else
			    {
				    // An unknown key is logged with its value and the method returns "". Only keys
				    // that match no branch reach this log line.
				    Trace.WriteLine("Missing key: " + key + "=" + value);
			    }
            }
            catch (Exception ex)
            {
                // This is reached mainly for a null key, or a null value in a branch that calls
                // value.Equals. The result stays "".
                Trace.WriteLine("Translation exception error " + ex.ToString());
            }

            return translatedKey;
        }

        /// <summary>
        /// Splits item.Tag's text at its first "=" and joins the two parts again with "=". For
        /// example, Tag "TDN Modes=Auto Low" has "=" at index 9, giving "TDN Modes" and "Auto Low",
        /// and the result is "TDN Modes=Auto Low". A tag with no "=", or one starting with "=",
        /// gives "". So do a null item and a null Tag, where the NullReferenceException is caught.
        /// </summary>
        private string GetEnglishKeyTranslation(ListViewItem item)
        {
            string engKey = "";
            string translatedTag = "";
            string translatedValue = "";
            // Starts at 0, so a null item leaves it at 0 and the check after the null block
            // produces no output.
            int tagEqualsIndex = 0;

            try
            {
                if (item != null)
                {
                    // Tag is converted with ToString on each use. Any Tag object works as long as
                    // its text holds a "=" after at least one character.
                    tagEqualsIndex = item.Tag.ToString().IndexOf("=");
                    // Greater than zero excludes both -1 (no "=") and 0 (an empty name before
                    // "=").
                    if (tagEqualsIndex > 0)
                    {
                        translatedTag = item.Tag.ToString().Substring(0, tagEqualsIndex);
                        // Everything after the first "=" is the value, so "Partner ID=a=b" gives
                        // the value "a=b".
                        translatedValue = item.Tag.ToString().Substring(tagEqualsIndex + 1);
                    }
                }

                // This check sits outside the null test, so it also covers the null-item path,
                // where the index is still 0.
                if (tagEqualsIndex > 0)
                {
                    engKey = translatedTag + "=" + translatedValue;
                }
            }
            catch (Exception ex)
            {
                // Reached, for example, when item is non-null but its Tag is null. engKey stays
                // "".
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }

            return engKey;
        }

        /// <summary>
        /// Maps an English tag back to its localized DISPLAYKEY_* resource. It takes the text
        /// before the first "=", or the whole key when there is no "=" or the "=" is first. For
        /// example, "Exposure Mode=Auto" gives "Exposure Mode" and so DISPLAYKEY_EXPOSURE_MODE.
        /// Only the name is used, so the value never affects the result.
        /// </summary>
        private string GetEngKeyTranslation(string key)
        {
            string engKey = "";
            string translatedTag = "";
            int tagEqualsIndex = 0;

            try
            {
                if (key != null)
                {
                    // Only the first "=" counts, so names that contain a colon, such as "Manual
                    // White Balance: Red", stay whole.
                    tagEqualsIndex = key.IndexOf("=");
                    if (tagEqualsIndex > 0)
                    {
                        translatedTag = key.Substring(0, tagEqualsIndex);
                    }
                    else
                    {
                        // Bare tags from TranslateKeyToTag's fallback branches, like "NTP
                        // Enabled", take this path and still match a case.
                        translatedTag = key;
                    }
                }

                // The match is exact and case-sensitive. A null key leaves translatedTag as "",
                // which reaches the default branch and returns "".
                switch (translatedTag)
                {
                    // The admin tags map back to their resources in the same order
                    // TranslateKeyToTag checks them, though order does not matter in a switch.
                    case "Admin Password":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_ADMIN_PASSWORD;
                        break;
                    case "Admin Username":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_ADMIN_USERNAME;
                        break;
                    case "Date":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_DATE;
                        break;
                    case "Time":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_TIME;
                        break;
                    case "Time Zone":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_TIME_ZONE;
                        break;
                    // All the enabled/disabled settings map to their key resource alone. The
                    // English Enabled or Disabled value has to be translated separately by the
                    // caller.
                    case "NTP Enabled":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_NTP_ENABLED;
                        break;
                    case "RTSP Enabled":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_RTSP_ENABLED;
                        break;
                    case "IPv4 DHCP":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_IPV4_DHCP;
                        break;
                    case "IPv6 Enabled":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_IPV6_ENABLED;
                        break;
                    // Auto-Focus maps back here even though TranslateKeyToTag never reads its
                    // value.
                    case "Auto-Focus":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_AUTO_FOCUS;
                        break;
                    case "Enhanced Security Mode":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_ENHANCED_SECURITY_MODE;
                        break;
                    case "Auto White Balance":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_AUTO_WHITE_BALANCE;
                        break;
                    case "Gaming Mode":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_GAMING_MODE;
                        break;
                    case "WDR Enabled":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_WDR_ENABLED;
                        break;
                    case "Bright Objects":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_BRIGHT_OBJECTS;
                        break;
                    case "IR Illuminator":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_IR_ILLUMINATOR;
                        break;
                    case "IR Compensate":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_IR_COMPENSATE;
                        break;
                    case "TDN Modes":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_TDN_MODES;
                        break;
                    // Stream Configuration and the TrickleStor tags share stream values, but each
                    // maps to its own key resource.
                    case "Stream Configuration":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_CONFIGURATION;
                        break;
                    case "Stream Codec":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_CODEC;
                        break;
                    case "Stream Resolution":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_RESOLUTION;
                        break;
                    case "Stream Frame Rate":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_FRAME_RATE;
                        break;
                    case "Stream GOP Length":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_GOP_LENGTH;
                        break;
                    case "Stream Rate Control":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_RATE_CONTROL;
                        break;
                    case "Stream VBR Quality":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_VBR_QUALITY;
                        break;
                    case "Stream CBR Bit Rate":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_CBR_BIT_RATE;
                        break;
                    case "Stream CVBR Max Bit Rate":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_CVBR_MAX_BIT_RATE;
                        break;
                    case "Stream MJPEG Quality":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM_MJPEG_QUALITY;
                        break;
                    case "Picture Saturation":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_PICTURE_SATURATION;
                        break;
                    case "Picture Contrast":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_PICTURE_CONTRAST;
                        break;
                    case "Picture Brightness":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_PICTURE_BRIGHTNESS;
                        break;
                    case "Picture Sharpness":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_PICTURE_SHARPNESS;
                        break;
                    // The case labels include the colon and space exactly as TranslateKeyToTag
                    // writes them.
                    case "Manual White Balance: Blue":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_BLUE;
                        break;
                    case "Manual White Balance: Red":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_RED;
                        break;
                    case "NTP Server":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_NTP_SERVER;
                        break;
                    case "RTSP Port":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_RTSP_PORT;
                        break;
                    case "WDR Level":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_WDR_LEVEL;
                        break;
                    // TranslateKeyToTag has no branch that produces "Motion Detection", so only
                    // this direction handles DISPLAYKEY_MOTION_DETECTION.
                    case "Motion Detection":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_MOTION_DETECTION;
                        break;
                    case "Mount Type":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_MOUNT_TYPE;
                        break;
                    case "TrickleStor":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_TRICKLESTOR;
                        break;
                    // The prefixed TrickleStor names each need their own case, because the text
                    // before "=" includes the "TrickleStor: " prefix.
                    case "TrickleStor: Event Recording":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_EVENT_RECORDING;
                        break;
                    case "TrickleStor: Video Edge IP Address":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_VE_IP_ADDRESS_BACKFILL;
                        break;
                    case "TrickleStor: Record Source":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_RECORD_SOURCE;
                        break;
                    // These labels use the English texts "DNS Server", "Default Gateway" and
                    // "Subnet Mask", not the resource names.
                    case "DNS Server":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_IPV4_DNS_SERVER;
                        break;
                    case "IPv4 Address":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_IPV4_ADDRESS;
                        break;
                    case "Default Gateway":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_IPV4_GATEWAY;
                        break;
                    case "Subnet Mask":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_IPV4_SUBNET_MASK;
                        break;
                    case "Partner ID":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_PARTNER_ID;
                        break;
                    case "Configuration File":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_CONFIG_FILE;
                        break;
                    case "Exposure Mode":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_EXPOSURE_MODE;
                        break;
                    // The value text "Authentication_Basic" or "Authentication_Digest" is dropped
                    // here, and only the key resource is returned.
                    case "Authentication":
                        engKey = DiscoveryTool.Properties.Resources.DISPLAYKEY_AUTHENTICATION;
                        break;
                    default:
                        // An unmatched name is logged and engKey stays "", so callers must handle
                        // an empty result.
                        Trace.WriteLine("Missing case handler for: (" + translatedTag + ") value");
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }

            // Returns the localized key text, or "" on no match or on an exception.
            return engKey;
        }
    }
}
