/*
 * Endpoint behavior that attaches one PasswordDigestMessageInspector to a WCF client runtime.
 * Username and Password read and write straight through to that inspector, so changing them after
 * the behavior is attached affects every later request. Of the IEndpointBehavior hooks, only
 * ApplyClientBehavior does any work.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;

namespace TORLEVO.Enterprise.OnvifClient
{
    /// <summary>
    /// Add an instance to an endpoint's behaviors before the channel is opened, because WCF calls
    /// ApplyClientBehavior while it builds the client runtime.
    /// </summary>
    public class PasswordDigestBehavior : IEndpointBehavior
    {
        public string Username
        {
            get { return this.Inspector.Username; }
            set { this.Inspector.Username = value; }
        }

        public string Password
        {
            get { return this.Inspector.Password; }
            set { this.Inspector.Password = value; }
        }

        public PasswordDigestMessageInspector Inspector { get; private set; }

        public PasswordDigestBehavior(string username, string password)
        {
            Inspector = new PasswordDigestMessageInspector(username, password);
        }

        /// <summary>
        /// sendHashed goes to the inspector's SendHashed. The other constructor leaves it at the
        /// inspector's default, which is hashed.
        /// </summary>
        public PasswordDigestBehavior(string username, string password,
            bool sendHashed)
        {
            Inspector = new PasswordDigestMessageInspector(username, password);
            Inspector.SendHashed = sendHashed;
        }

        #region IEndpointBehavior Members

        public void AddBindingParameters(ServiceEndpoint endpoint,
            System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // The same inspector object serves every call on this endpoint, so its RawRequestXml,
            // RawReplyXml and last action always describe the most recent exchange.
            clientRuntime.MessageInspectors.Add(this.Inspector);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint,
            EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }


        #endregion
    }
}
