/*
 * Keeps one shared list of iAPIDevice records, one per UrnUuid, which is filled through the static
 * add method. An instance wraps a caller's list of Device objects. On request, it copies the
 * credentials type, IAPI version and icons type from matching shared records onto those objects.
 * Records added after GetUpdatedList runs do not reach devices that were already returned.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;

namespace DiscoveryTool
{
    class UpdateDeviceCredentials
    {
        /// <summary>
        /// Static, so every instance reads the same records; nothing here ever clears it.
        /// </summary>
        static List<iAPIDevice> g_UpdatedDevices = new List<iAPIDevice>();
        List<Device> m_OutOfDateDevices= new List<Device>();
        public UpdateDeviceCredentials(List<Device> outOfDateDevices)
        {
            m_OutOfDateDevices = outOfDateDevices;
        }


        public static void AddUpdatedDeviceToTheList(iAPIDevice updatedDevice)
        {
            try
            {
                bool add_device = false;
                if (g_UpdatedDevices.Count == 0)
                    g_UpdatedDevices.Add(updatedDevice);
                else
                {
                    foreach (iAPIDevice updatedList in g_UpdatedDevices)
                    {
                        if (updatedDevice.UrnUuid == updatedList.UrnUuid)
                        {
                            add_device = true;
                            // Removing inside the foreach only works because the break leaves the
                            // loop at once; the replaced record moves to the end of the list.
                            g_UpdatedDevices.Remove(updatedList);
                            g_UpdatedDevices.Add(updatedDevice);
                            break;
                        }
                    }
                    if (!add_device)
                        g_UpdatedDevices.Add(updatedDevice);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
            
        }

        public List<Device> GetUpdatedList()
        {
            try
            {
                // Edits the caller's Device objects in place and returns that same list; devices
                // with no matching UrnUuid stay unchanged. If an exception occurs, the list is
                // still returned, partly updated.
                foreach (Device device in m_OutOfDateDevices)
                {
                    foreach (iAPIDevice newDevice in g_UpdatedDevices)
                    {
                        if (device.UrnUuid == newDevice.UrnUuid)
                        {
                            if (device.CredentialsType != newDevice.CredentialsType)
                                device.CredentialsType = newDevice.CredentialsType;

                            if (device.IAPIVersion != newDevice.IAPIVersion)
                                device.IAPIVersion = newDevice.IAPIVersion;

                            if (device.IconsType != newDevice.IconsType)
                                device.IconsType = newDevice.IconsType;

                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
                

            return m_OutOfDateDevices;
        }

        public static int GetNumberOfDevicesIntheList()
        {
            // Counts distinct UrnUuids, since a repeat add replaces the earlier record.
            return g_UpdatedDevices.Count;
        }
    }
}
