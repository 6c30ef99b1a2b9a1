using System.ServiceModel.Channels;

namespace TORLEVO.Enterprise.OnvifClient
{
    /// <summary>
    /// This interface defines the functionality of an object that can process
    /// WCF Request messages, in a 'side-channel'. A side-channel is a port other than the one typically open on WCF, e.g. TCP Port 80
    /// it uses its own means of issuing the request to a remote system, parsing the response, and then returning an equivalent response.
    /// </summary>
    public interface ISideChannelController
    {
        /// <summary>
        /// The object implementing this interface implements processing of the incoming 'request'. The routine should
        /// return true if the request requires side-channel processing.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        bool ShouldUseSideChannel(Message request);

        /// <summary>
        /// This routine generates a response to an incoming request.
        /// </summary>
        /// <param name="request">the WCF message being ultimately returned as the result of an Endpoint Reference's .Channel.Request()</param>
        /// <param name="response">the response or <value>null</value>, if no response should be expected/asked for.</param>
        void ProcessBySideChannel(ref Message request, out Message response);
    }
}
