/*
 * Runs the library's WS-Discovery search and announcement listener on the NIC exposed by Cameras,
 * against camera devices that each test creates from spec strings. Disposing the Cameras object
 * removes those devices again. Search wraps the asynchronous probe as a blocking call that returns
 * the collected metadata. The "Cameras" collection keeps xUnit from running these tests in
 * parallel with others in that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Discovery;
using System.Threading;
using TORLEVO.Enterprise.OnvifClient;
using Xunit;

namespace DiscoveryTool.Tests
{
    /// <summary>The library's discovery (onvifDiscovery) on the tool's NIC against stand-in cameras.</summary>
    [Collection("Cameras")]
    public class DiscoveryTests
    {
        const string North = "10.77.0.41", Yard = "10.77.0.42", Late = "10.77.0.43";

        static List<EndpointDiscoveryMetadata> Search(int seconds)
        {
            var found = new List<EndpointDiscoveryMetadata>();
            // AsyncFindDevices reports matches from another thread, so every add to the list is
            // locked; callbacks without metadata are ignored.
            Thread search = onvifDiscovery.AsyncFindDevices((s, e) =>
            {
                if (null != e.EndpointDiscoveryMetadata) lock (found) found.Add(e.EndpointDiscoveryMetadata);
            }, null, seconds, new[] { Cameras.Nic });
            // Join allows 30 seconds beyond the search time, and the assert makes a hung search
            // fail the test instead of returning a partial list.
            Assert.True(search.Join((seconds + 30) * 1000));
            return found;
        }

        [Fact]
        public void Search_FindsTheCamerasWithAddressNameAndXAddrs()
        {
            using (new Cameras("ip=" + North + "/24 kind=onvif name=\"North Gate\"", "ip=" + Yard + "/24 kind=onvif name=Yard"))
            {
                List<EndpointDiscoveryMetadata> found = Search(3);
                foreach (var camera in new[] { new[] { North, "North Gate" }, new[] { Yard, "Yard" } })
                {
                    // Each camera is matched by the remote IP address that the library attaches to
                    // its reply.
                    EndpointDiscoveryMetadata edm = found.FirstOrDefault(x => onvifDiscovery.ExtensionRemoteIPAddress(x) == camera[0]);
                    Assert.True(null != edm, camera[0]);
                    Assert.Equal(Cameras.State(camera[0], "urn"), edm.Address.Uri.ToString());
                    // Scopes arrive percent-escaped, so they are unescaped before being compared
                    // with names that contain spaces, such as North Gate.
                    Assert.Contains(edm.Scopes, s => Uri.UnescapeDataString(s.AbsoluteUri).EndsWith("/name/" + camera[1]));
                    Assert.Contains(edm.ListenUris, u => u.Host == camera[0] && u.AbsolutePath == "/onvif/device_service");
                }
            }
        }

        [Fact]
        public void Listener_HelloAddsACameraAndByeRemovesIt()
        {
            var online = new List<string>();
            var offline = new List<string>();
            // The first handler records into offline and the second into online, which the Bye and
            // Hello assertions below depend on.
            onvifDiscovery.AnnouncementListener listener = onvifDiscovery.ListenForAllDevices(
                (s, e) => { lock (offline) offline.Add(e.EndpointDiscoveryMetadata.Address.Uri.ToString()); },
                (s, e) => { lock (online) online.Add(e.EndpointDiscoveryMetadata.Address.Uri.ToString()); },
                new[] { Cameras.Nic }, 0);
            try
            {
                string urn;
                using (new Cameras("ip=" + Late + "/24 kind=onvif name=Late"))
                {
                    urn = Cameras.State(Late, "urn");
                    Assert.True(Ui.Until(() => { lock (online) return online.Contains(urn); }, 10), "Hello");
                }
                // Leaving the using block must make the camera announce Bye, and the listener has
                // to see it within the wait.
                Assert.True(Ui.Until(() => { lock (offline) return offline.Contains(urn); }, 10), "Bye");
            }
            finally
            {
                // Closing in finally stops the listener even when an assertion fails.
                listener.Close();
            }
        }

        [Fact]
        public void Search_WhereNoCameraAnswers_EndsEmpty()
        {
            // No cameras exist in this test, so a two-second search must finish with nothing
            // found.
            Assert.Empty(Search(2));
        }
    }
}
