/*
 * Works out which camera settings could cause trouble when device firmware goes back to an older
 * release, and warns the user about the ones actually in use.
 * GetAListOfPropertiesWithPossibleIssues maps each device's product code to a set of display keys.
 * It then adds the enhanced security mode key depending on the two flags set at construction.
 * CheckForCustomWarningMessage keeps only the keys that appear among the supplied device tags and
 * shows them in one warning dialog. GetKeyPartFromTag supplies the key half of a "key=value" tag
 * for that matching.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Linq;
using DiscoveryTool.Properties;

namespace DiscoveryTool
{
    /// <summary>
    /// Holds only the two flags below, so results depend on them and on each call's arguments, and
    /// one instance can serve many calls.
    /// </summary>
    internal class IAPIFirmwareHelper
    {
        /// <summary>
        /// Together with the next flag, decides whether the enhanced security mode key is reported
        /// at the end of GetAListOfPropertiesWithPossibleIssues.
        /// </summary>
        private bool m_DoesIAPI3_3DeviceExistInTheList;
        private bool m_DoesIAPI3OrIAPI2DeviceExistInTheList;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="doesIAPI3_3DeviceExistInTheList"></param>
        /// <param name="doesIAPI3OrIAPI2DeviceExistInTheList"></param>
        public IAPIFirmwareHelper(bool doesIAPI3_3DeviceExistInTheList, bool doesIAPI3OrIAPI2DeviceExistInTheList)
        {
            m_DoesIAPI3_3DeviceExistInTheList = doesIAPI3_3DeviceExistInTheList;
            m_DoesIAPI3OrIAPI2DeviceExistInTheList = doesIAPI3OrIAPI2DeviceExistInTheList;
        }

        /// <summary>
        /// Leaves both flags false, so every list built by an instance made this way includes the
        /// enhanced security mode key.
        /// </summary>
        public IAPIFirmwareHelper()
        {
            
        }
        /// <summary>
        /// Checks to see if there should be any custom warning messages to be shown
        /// </summary>
        /// <param name="deviceList"></param>
        /// <param name="listOfiAPICommands"></param>
        public void CheckForCustomWarningMessage(List<iAPIDevice> deviceList, List<string> listOfiAPICommands, List<string> deviceTags)
        {
            // Collects the issues that match a tag. Each issue is added at most once, because both
            // inner loops stop at the first match.
            List<string> warningMessage = new List<string>();
            List<string> listOfPotentialIssueProperties = new List<string>();

            // loop through the deviceList returns all of the possible warning messages
            listOfPotentialIssueProperties =
                GetAListOfPropertiesWithPossibleIssues(deviceList).Distinct().ToList();

            // If there none just leave
            if (listOfPotentialIssueProperties.Count > 0)
            {
                // Reached only when at least one candidate exists; deviceTags is enumerated here,
                // so it must not be null in that case.
                foreach (string potentialIssue in listOfPotentialIssueProperties)
                {
                    // if it MOtion detection is Enabled handle it differently
                    if (potentialIssue.Equals("Motion Detection=Enabled"))
                    {
                        // Loop through the device tags
                        foreach (string tag in deviceTags)
                        {
                            // This one issue is compared with the whole tag, value included, so a
                            // tag such as "Motion Detection=Disabled" does not raise it.
                            if (tag.Equals(potentialIssue))
                            {
                                warningMessage.Add(potentialIssue);
                                break;
                            }
                        }

                    }
                    else
                    {
                        // Loop through the device tags
                        foreach (string tag in deviceTags)
                        {
                            // Get the key from the tags i.e. in picture_Sharpness=10  we just need picture_Sharpness
                            if (potentialIssue.Equals(GetKeyPartFromTag(tag)))
                            {
                                // Every other issue matches on the key alone. For example, the tag
                                // "picture_Sharpness=10" gives "picture_Sharpness" and matches an
                                // issue equal to that key, whatever the value is.
                                warningMessage.Add(potentialIssue);
                                break;
                            }
                        }
                    }
                }

            }
            else
            {
                // With no candidate properties there is nothing to compare, so no dialog is shown.
                return;
            }

            // if the warningMessage list is > 0 then format it and show the message
            if (warningMessage.Count > 0)
            {
                
                // Builds the text inserted into the resource message: a blank line before the
                // first entry and a newline after each entry. For entries "A" and "B" the result
                // is "\n\nA\nB\n".
                string potentialIssue = "";
                // Records whether the leading blank line has been written, so it appears only
                // before the first entry.
                bool isdistinct = false;

                foreach (string device in warningMessage)
                {
                    if (!isdistinct)
                    {
                        potentialIssue = potentialIssue + ("\n\n" + device + "\n");
                        isdistinct = true;
                    }
                    else
                    {
                        potentialIssue = potentialIssue + (device + "\n");
                    }
                }

                // The resource string is a format string whose placeholder receives the list built
                // above.
                string messageText = String.Format(Resources.GENERAL_CUSTOM_WARNING_MESSAGE, potentialIssue); 
                // Shown modally, so the method returns only after the user closes it. If no tag
                // matched, no dialog appears at all.
                MessageBox.Show(messageText, Resources.MESSAGE_WARNING_TITLE,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);

            }

        }

        /// <summary>
        /// Gets a list of properties that may have issues when the firmware is downgraded
        /// </summary>
        /// <param name="deviceList"></param>
        /// <returns></returns>
        public List<string> GetAListOfPropertiesWithPossibleIssues(List<iAPIDevice> deviceList, iAPIDevice dev = null)
        {
            // Keys are appended once per device, so several devices of related models add the same
            // keys again; duplicates are removed at the return.
            List<string> propertiesWithPotentialIssue = new List<string>();

            // if this is called from MainForm deviceList will be null so fill it with the device 
            if (dev != null)
            {
                // When a single device is passed, it replaces whatever deviceList held and only
                // that device is checked. Otherwise deviceList itself is enumerated below and must
                // not be null.
                deviceList = new List<iAPIDevice>();
                deviceList.Add(dev);
            }

            // Loop through all of the selected devices to see what things set on the camera may
            //  be an issue when going back to an older firmware release
            foreach (iAPIDevice device in deviceList)
            {
                // loop through to see what may be an issue for a device with an older firmware
                switch (device.ProductCode)
                {
                    #region TDN Mode Issue
                    // Product codes are matched exactly and case-sensitively. A device whose code
                    // is in no group adds nothing for itself.
                    case "IPS02D2ICWTT":
                    case "IPS02D2ICWIT":
                    case "IPS02D2OCWTT":
                    case "IPS02D2OCWIT":
                    case "IPS02D2ISWTT":
                    case "IPS02D2ISWIT":
                    case "IPS02D2OSWTT":
                    case "IPS02D2OSWIT":
                    case "IPS02D2ICBTT":
                    case "IPS02D2ICBIT":
                    case "IPS02D2OCBTT":
                    case "IPS02D2OCBIT":
                    case "IPS02D2ISBTT":
                    case "IPS02D2ISBIT":
                    case "IPS02D2OSBTT":
                    case "IPS02D2OSBIT":

                    case "IPS02D3ICWTT":
                    case "IPS02D3ICWIT":
                    case "IPS02D3ISWTT":
                    case "IPS02D3ISWIT":
                    case "IPS02D3ICBTT":
                    case "IPS02D3ICBIT":
                    case "IPS02D3ISBTT":
                    case "IPS02D3ISBIT":

                    case "IPL02D2ICWCT":
                    case "IPL02D2ISWCT":
                    case "IPL02D3ICWCT":
                    case "IPL02D3ISWCT":

                    case "IPS02D0OCWTT":
                    case "IPS02D4OCWTT":
                    case "IPS02D0OSWTT":
                    case "IPS02D4OSWTT":
                    case "IPS02D0OCBTT":
                    case "IPS02D4OCBTT":
                    case "IPS02D0OSBTT":
                    case "IPS02D4OSBTT":
                    case "IPP02P60CWTT":

                        // Every code in the group above adds just this one key.
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_WDR_ENABLED);
                        break;
                    #endregion

                    #region IPS03D Series Camera Issues
                    case "IPS03D2ICWTT":
                    case "IPS03D2ICWIT":
                    case "IPS03D2OCWTT":
                    case "IPS03D2OCWIT":
                    case "IPS03D2ISWTT":
                    case "IPS03D2ISWIT":
                    case "IPS03D2OSWTT":
                    case "IPS03D2OSWIT":
                    case "IPS03D2ICBTT":
                    case "IPS03D2ICBIT":
                    case "IPS03D2OCBTT":
                    case "IPS03D2OCBIT":
                    case "IPS03D2ISBTT":
                    case "IPS03D2ISBIT":
                    case "IPS03D2OSBTT":
                    case "IPS03D2OSBIT":

                    case "IPS03D3ICWTT":
                    case "IPS03D3ICWIT":
                    case "IPS03D3ISWTT":
                    case "IPS03D3ISWIT":
                    case "IPS03D3ICBTT":
                    case "IPS03D3ICBIT":
                    case "IPS03D3ISBTT":
                    case "IPS03D3ISBIT":

                    case "IPL03D2ICWCT":
                    case "IPL03D2ISWCT":
                    case "IPL03D3ICWCT":
                    case "IPL03D3ISWCT":

                    case "IPS03D0OCWTT":
                    case "IPS03D4OCWTT":
                    case "IPS03D0OSWTT":
                    case "IPS03D4OSWTT":
                    case "IPS03D0OCBTT":
                    case "IPS03D4OCBTT":
                    case "IPS03D0OSBTT":
                    case "IPS03D4OSBTT":

                        // The same seven keys are added by the next group.
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_SHARPNESS);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_CONTRAST);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_BRIGHTNESS);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_SATURATION);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_WDR_LEVEL);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_WDR_ENABLED);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_AUTO_WHITE_BALANCE);
                        break;
                    #endregion

                    #region IPS05D Series Camera Issues
                    case "IPS05D2ICWTY":
                    case "IPS05D2ICWIY":
                    case "IPS05D2OCWTY":
                    case "IPS05D2OCWIY":
                    case "IPS05D2ISWTY":
                    case "IPS05D2ISWIY":
                    case "IPS05D2OSWTY":
                    case "IPS05D2OSWIY":
                    case "IPS05D2ICBTY":
                    case "IPS05D2ICBIY":
                    case "IPS05D2OCBTY":
                    case "IPS05D2OCBIY":
                    case "IPS05D2ISBTY":
                    case "IPS05D2ISBIY":
                    case "IPS05D2OSBTY":
                    case "IPS05D2OSBIY":

                    case "IPS05D3ICWTY":
                    case "IPS05D3ICWIY":
                    case "IPS05D3ISWTY":
                    case "IPS05D3ISWIY":
                    case "IPS05D3ICBTY":
                    case "IPS05D3ICBIY":
                    case "IPS05D3ISBTY":
                    case "IPS05D3ISBIY":

                    case "IPL05D2ICWCY":
                    case "IPL05D2ISWCY":
                    case "IPL05D3ICWCY":
                    case "IPL05D3ISWCY":

                    case "IPS05D0OCWTY":
                    case "IPS05D4OCWTY":
                    case "IPS05D0OSWTY":
                    case "IPS05D4OSWTY":
                    case "IPS05D0OCBTY":  
                    case "IPS05D4OCBTY":
                    case "IPS05D0OSBTY":
                    case "IPS05D4OSBTY":

                        // The keys match the preceding group's set exactly, kept as a separate
                        // case list.
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_SHARPNESS);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_CONTRAST);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_BRIGHTNESS);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_SATURATION);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_WDR_LEVEL);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_WDR_ENABLED);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_AUTO_WHITE_BALANCE);
                        break;
                    #endregion

                    #region ADCi610 Issue
                    case "ADCi610-M111":

                        // This model adds only the two WDR keys.
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_WDR_LEVEL);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_WDR_ENABLED);
                        break;
                    #endregion

                    #region ADCi625 Issues
                    case "ADCi625-P132":
                    case "ADCi625-P232":
                    case "ADCi625-P121":
                    case "ADCi625-P122":
                    case "ADCi625-P123":
                    case "ADCi625-P124":
                    case "ADCi625-P221":
                    case "ADCi625-P222":
                    case "ADCi625-P223":
                    case "ADCi625-P224":
                    case "IPS02P6ANBTT":
                    case "IPP02P6ANBTT":
                    case "IPS02P6OCWTT":
                    case "IPS02P6BCWTT":
                    case "IPS02P6OSWTT":
                    case "IPS02P6BSWTT":
                    case "IPP02P6OCWTT":
                    case "IPP02P6BCWTT":
                    case "IPP02P6OSWTT":
                    case "IPP02P6BSWTT":

                        // The largest set: the seven picture, WDR and white-balance keys, plus the
                        // TDN modes, time zone, RTSP port, IR illuminator and stream GOP length
                        // keys.
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_TDN_MODES);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_SHARPNESS);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_CONTRAST);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_BRIGHTNESS);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_SATURATION);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_WDR_LEVEL);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_WDR_ENABLED);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_AUTO_WHITE_BALANCE);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_TIME_ZONE);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_RTSP_PORT);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_IR_ILLUMINATOR);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_STREAM_GOP_LENGTH);
                        break;
                    #endregion

                    #region ADCi825 Issues
                    case "ADCi825-F311":
                    case "ADCi825-F312":

                        // Unlike the other picture-setting groups, this one leaves out the WDR
                        // enabled key.
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_SHARPNESS);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_CONTRAST);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_BRIGHTNESS);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_SATURATION);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_WDR_LEVEL);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_AUTO_WHITE_BALANCE);
                        break;
                    #endregion

                    #region ADCiR600 Issues
                    // These codes have no statements of their own and fall through to the cases
                    // below, so they report exactly the same keys.
                    case "ADCi600F-X002a":
                    case "ADCi600F-X002":
                    case "ADCi600F-B521":
                    case "ADCi600F-D111":

                     
                        // ADCi800 Issues
                    case "ADCi800F-X002":
                    case "ADCi800F-B521":
                    case "ADCi800F-D021":
                        // Besides the time zone, picture, WDR and RTSP/IR keys, this group is the
                        // only one that adds motion detection and manual red/blue white balance
                        // keys.
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_TIME_ZONE);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_PICTURE_SHARPNESS);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_WDR_ENABLED);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_WDR_LEVEL);

                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_MOTION_DETECTION);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_MOTION_DETECTION_FTP);

                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_AUTO_WHITE_BALANCE);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_RED);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_MANUAL_WHITE_BALANCE_BLUE);
                        
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_RTSP_PORT);
                        propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_IR_ILLUMINATOR);
                        break; 
                    #endregion

                    // Unlisted codes skip to the next device. Since nothing follows the switch
                    // inside the loop, this behaves the same as break.
                    default:

                        continue;
                }

                
            }

            // The security mode key is added when the first flag is false, or when both flags are
            // true. It is left out only when the first is true and the second false. It is added
            // even when no devices were given.
            if (!m_DoesIAPI3_3DeviceExistInTheList)
            {
                propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_ENHANCED_SECURITY_MODE);
            }
            else if (m_DoesIAPI3_3DeviceExistInTheList && m_DoesIAPI3OrIAPI2DeviceExistInTheList)
            {
                propertiesWithPotentialIssue.Add(Resources.DISPLAYKEY_ENHANCED_SECURITY_MODE);
            }


            // Distinct collapses keys repeated across devices or groups, so each key reaches the
            // caller once.
            return (propertiesWithPotentialIssue.Distinct().ToList());
        }

        /// <summary>
        /// Try to get the first part of the device tags. i.e. get resolution from resolution=1280x72
        /// </summary>
        public string GetKeyPartFromTag(string tag)
        {
            int indexOfEqualSign = 0;
            // Stays empty only when an exception is caught; both normal paths assign it.
            string returnValue = "";

            try
            {
                // IndexOf finds the first "=", so in "a=b=c" the key is "a".
                indexOfEqualSign = tag.IndexOf("=");

                // Check to see if the tag has a value
                if (indexOfEqualSign > 0)
                {
                    // Taken only when the index is greater than zero. For example,
                    // "picture_Sharpness=10" gives index 17 and the key "picture_Sharpness".
                    returnValue = tag.Substring(0, indexOfEqualSign);
                }
                // if there is no equal sign return the whole tag
                else
                {
                    // Covers a tag with no "=" (IndexOf returns -1) and one that starts with "="
                    // (index 0), so "=5" comes back unchanged.
                    returnValue = tag;
                }
            }
            catch (Exception ex)
            {
                // A null tag throws at IndexOf; the error is written to the trace and the method
                // returns the empty string instead of throwing.
                Trace.WriteLine("Error in GetKeyPartFromTag() Method, error: " + ex.ToString());
            }
            return returnValue;

        }

    }

}
