/*
 * Checks the device model and its helpers with no cameras involved. Covered are Device's change
 * notifications, device matching, capability lookup by suffix, firmware version comparison,
 * merging a cross-protocol report into a saved device, the password encryption round trip and user
 * level conversion. Internal types and private methods are reached through reflection.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using DiscoveryTool;
using Xunit;

namespace DiscoveryTool.Tests
{
    public class DeviceModelTests
    {
        [Fact]
        public void Setters_RaiseTheNamesTheDeviceListReactsTo_OnlyOnChange()
        {
            var device = new Device();
            var names = new List<string>();
            // Records each raised property name in order, so the assertion checks both which
            // notifications fire and their sequence.
            device.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            device.DeviceName = "Lobby";
            device.FriendlyName = "Front door";
            device.IpAddress = "192.168.1.20";
            device.Model = "M1";
            device.HardwareID = "HW1";
            device.Manufacturer = "Maker";
            device.FirmwareVersion = "1.2.3";
            device.MacAddress = "00-40-8C-AB-12-34";
            device.FoundOnLatestSearch = false;
            using (var image = new Bitmap(2, 2))
            {
                device.Snapshot = image;
            }

            // IsVisibleFromNic follows IpAddress, so setting the address also raises that derived
            // property.
            Assert.Equal(new[] { "DeviceName", "FriendlyName", "IpAddress", "IsVisibleFromNic", "Model", "HardwareID",
                "Manufacturer", "FirmwareVersion", "MacAddress", "FoundOnLatestSearch", "Snapshot" }, names);

            names.Clear();
            // Assigning the values already held must raise nothing.
            device.DeviceName = "Lobby";
            device.IpAddress = "192.168.1.20";
            Assert.Empty(names);
        }

        [Fact]
        public void OnvifDevice_FromAServiceAddressNoCardNeighbours_KeepsTheAddress()
        {
            // OnvifDevice is internal: its constructor for a typed service address, through reflection.
            var device = (Device)System.Activator.CreateInstance(typeof(Device).Assembly.GetType("DiscoveryTool.OnvifDevice"),
                "http://192.0.2.10/onvif/device_service", "02:00:00:00:02:0a");
            // The host part of the service URL becomes IpAddress.
            Assert.Equal("192.0.2.10", device.IpAddress);
            // Assert.Empty fails on null, so SubnetIpAddress must be an empty value, not null.
            Assert.Empty(device.SubnetIpAddress);
        }

        [Fact]
        public void SameDevice_MatchesByUrnIgnoringCase_OrByMac()
        {
            var a = new Device { UrnUuid = "urn:uuid:AAAA-0001" };
            a.MacAddress = "00-40-8C-AB-12-34";
            var sameUrn = new Device { UrnUuid = "URN:UUID:aaaa-0001" };
            var sameMac = new Device { UrnUuid = "urn:uuid:other" };
            sameMac.MacAddress = "00-40-8C-AB-12-34";
            var other = new Device { UrnUuid = "urn:uuid:other" };
            other.MacAddress = "00-40-8C-AB-99-99";

            // URNs match regardless of case, and a different URN still matches when the MAC is the
            // same.
            Assert.True(a.SameDevice(sameUrn));
            Assert.True(a.SameDevice(sameMac));
            Assert.False(a.SameDevice(other));
            // A null device and an empty URN string both give false rather than throwing.
            Assert.False(a.SameDevice((Device)null));
            Assert.True(a.SameDevice("URN:UUID:AAAA-0001"));
            Assert.False(a.SameDevice(""));
        }

        [Fact]
        public void Capability_IsLookedUpByNameSuffix()
        {
            var device = new Device();
            device.Capabilities = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Capabilities.Device.System.FirmwareUpgrade", "True"),
                new KeyValuePair<string, string>("Capabilities.Device.System.Extension.HttpFirmwareUpgrade", "False"),
                new KeyValuePair<string, string>("Capabilities.Device.System.SupportedVersions.Length", "2"),
                new KeyValuePair<string, string>("Capabilities.Device.System.SupportedVersions[0]", "2.0"),
                new KeyValuePair<string, string>("Capabilities.Device.System.SupportedVersions[1]", "2.40"),
            }.AsReadOnly();

            // The match is on the end of the key including its leading dot.
            // Extension.HttpFirmwareUpgrade ends in "pFirmwareUpgrade", so ".FirmwareUpgrade"
            // finds only the first entry.
            Assert.Equal("True", device.Capability(".FirmwareUpgrade"));
            Assert.Equal("False", device.Capability(".HttpFirmwareUpgrade"));
            // The index argument selects an element: index 1 finds SupportedVersions[1], which is
            // 2.40.
            Assert.Equal("2.40", device.Capability(".System.SupportedVersions", 1));
            Assert.True(device.HasCapability(".System.SupportedVersions.Length"));
            // A name that is not found gives an empty string, not null.
            Assert.Equal("", device.Capability("SystemUri.SupportInformation"));

            device.SetCapability("Capabilities.Device.System.FirmwareUpgrade", "False");
            device.SetCapability("SystemUri.SupportInformation", "http://10.0.0.1/support");
            Assert.Equal("False", device.Capability(".FirmwareUpgrade"));
            Assert.Equal("http://10.0.0.1/support", device.Capability("SystemUri.SupportInformation"));
            // Five entries plus one new key gives 6. Setting an existing key replaces its value
            // instead of adding a duplicate.
            Assert.Equal(6, device.Capabilities.Count);
        }

        [Fact]
        public void FirmwareVersions_CompareTenAsNewerThanOne()
        {
            MethodInfo compare = typeof(Devices).GetMethod("CompareFirmwareVersion", BindingFlags.Static | BindingFlags.NonPublic);
            // A positive result means the first version is the newer one.
            Assert.True(0 < (int)compare.Invoke(null, new object[] { "0.3.10", "0.3.01" }));
        }

        [Fact]
        public void CrossProtocolReport_WithoutCredentials_KeepsTheSavedLogin()
        {
            var saved = new Device { IpAddress = "10.77.0.98", SecurityType = SecurityType.MasterCredentials, Username = "admin", Password = "pw" };
            saved.MacAddress = "02:77:00:00:09:98";
            var report = new Device { IpAddress = "10.77.0.98", SecurityType = SecurityType.None };
            report.MacAddress = "02:77:00:00:09:98";

            // The report carries SecurityType.None and no login, while the saved device has master
            // credentials.
            Devices.Instance.UpdateExistingCrossProtocolDevice(saved, report);

            Assert.Equal(SecurityType.MasterCredentials, saved.SecurityType);
            Assert.Equal("admin", saved.Username);
            Assert.Equal("pw", saved.Password);
        }

        [Fact]
        public void EncryptionHelper_GivesBackTheSavedPassword()
        {
            string encrypted = EncryptionHelper.Encrypt("s3cret-pässword");

            Assert.NotEqual("s3cret-pässword", encrypted);
            Assert.Equal("s3cret-pässword", EncryptionHelper.Decrypt(encrypted));
            // A Base64 input that Encrypt did not produce decrypts to an empty string instead of
            // throwing.
            Assert.Equal("", EncryptionHelper.Decrypt("bm90IGVuY3J5cHRlZA=="));
        }

        [Fact]
        public void UserInfo_LevelNamesAndNumbersConvertBothWays()
        {
            foreach (string name in UserInfo.LevelList)
            {
                // Every name in LevelList survives a round trip from name to number and back.
                Assert.Equal(name, UserInfo.LevelString(UserInfo.FromString(name)));
            }
            // Name lookup ignores case.
            Assert.Equal(0, UserInfo.FromString("administrator"));
            Assert.Equal("Operator", UserInfo.LevelString(1));
            // A number without a name is printed as its digits.
            Assert.Equal("7", UserInfo.LevelString(7));
            // Anything unknown gets the default level for a new user: the last creatable one.
            Assert.Equal("User", UserInfo.LevelListForCreation[UserInfo.LevelListForCreation.Count - 1]);
            // A null name maps to the same level as User, the last entry of LevelListForCreation.
            Assert.Equal(UserInfo.FromString("User"), UserInfo.FromString(null));
        }
    }
}
