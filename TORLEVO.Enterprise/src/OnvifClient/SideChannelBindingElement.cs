/*
 * Lets a WCF client send chosen requests around the normal encoder and HTTP transport.
 * SideChannelBindingElement builds a SideChannelFactory over the inner factory produced by the
 * rest of the binding. Each SideChannel it creates wraps an inner request channel and asks the
 * shared ISideChannelController, message by message, whether to handle it. Open, close and abort
 * are forwarded so that wrapper and inner objects change state together. Property lookups try the
 * wrapper first and then the inner object.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace TORLEVO.Enterprise.OnvifClient
{
    /// <summary>
    /// Binding element placed first in a CustomBinding. Its channel hands every request that the
    /// controller claims (ISideChannelController.ShouldUseSideChannel) to the controller, which
    /// sends it its own way and returns the reply; other requests go down to the inner channel
    /// (encoder and HTTP transport) unchanged. Clones share the one controller, so the
    /// controller found through Binding.CreateBindingElements() is the one the channel uses.
    /// </summary>
    public class SideChannelBindingElement : BindingElement
    {
        public SideChannelBindingElement(ISideChannelController sideChannelController)
        {
            SideChannelController = sideChannelController;
        }

        /// <summary>
        /// May be null, in which case every request goes to the inner channel.
        /// </summary>
        public ISideChannelController SideChannelController { get; private set; }

        public override BindingElement Clone()
        {
            return new SideChannelBindingElement(SideChannelController);
        }

        public override T GetProperty<T>(BindingContext context)
        {
            // Adds no properties of its own, so queries such as the message version are answered
            // by the elements below.
            return context.GetInnerProperty<T>();
        }

        public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            // Only request-reply channels are wrapped; other shapes are refused here and by
            // BuildChannelFactory.
            return typeof(TChannel) == typeof(IRequestChannel) && context.CanBuildInnerChannelFactory<TChannel>();
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            if (typeof(TChannel) != typeof(IRequestChannel))
            {
                throw new ArgumentException("SideChannelBindingElement supports IRequestChannel only, not " + typeof(TChannel).Name);
            }
            // The cast goes through object because the compiler cannot convert SideChannelFactory
            // to IChannelFactory<TChannel> for a generic TChannel. The check above makes them the
            // same type.
            return (IChannelFactory<TChannel>)(object)new SideChannelFactory(context.BuildInnerChannelFactory<IRequestChannel>(), SideChannelController);
        }

        class SideChannelFactory : ChannelFactoryBase<IRequestChannel>
        {
            readonly IChannelFactory<IRequestChannel> inner;
            readonly ISideChannelController controller;

            public SideChannelFactory(IChannelFactory<IRequestChannel> inner, ISideChannelController controller)
            {
                this.inner = inner;
                this.controller = controller;
            }

            public override T GetProperty<T>()
            {
                return base.GetProperty<T>() ?? inner.GetProperty<T>();
            }

            protected override IRequestChannel OnCreateChannel(EndpointAddress address, Uri via)
            {
                // Each channel gets its own inner channel for the same address and via, but every
                // channel shares the one controller.
                return new SideChannel(this, inner.CreateChannel(address, via), controller);
            }

            protected override void OnOpen(TimeSpan timeout)
            {
                inner.Open(timeout);
            }

            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return inner.BeginOpen(timeout, callback, state);
            }

            protected override void OnEndOpen(IAsyncResult result)
            {
                inner.EndOpen(result);
            }

            protected override void OnClose(TimeSpan timeout)
            {
                // The base close shuts the channels created through this factory first, then the
                // inner factory they came from is closed.
                base.OnClose(timeout);
                inner.Close(timeout);
            }

            protected override void OnAbort()
            {
                base.OnAbort();
                inner.Abort();
            }
        }

        class SideChannel : ChannelBase, IRequestChannel
        {
            readonly IRequestChannel inner;
            readonly ISideChannelController controller;

            public SideChannel(ChannelManagerBase manager, IRequestChannel inner, ISideChannelController controller)
                : base(manager)
            {
                this.inner = inner;
                this.controller = controller;
            }

            public EndpointAddress RemoteAddress { get { return inner.RemoteAddress; } }

            public Uri Via { get { return inner.Via; } }

            public Message Request(Message message)
            {
                return Request(message, DefaultSendTimeout);
            }

            public Message Request(Message message, TimeSpan timeout)
            {
                // A claimed message never reaches the inner channel, and the timeout is not passed
                // to the controller. ProcessBySideChannel may replace message through ref, and its
                // reply is returned as it comes.
                if (controller != null && controller.ShouldUseSideChannel(message))
                {
                    Message reply;
                    controller.ProcessBySideChannel(ref message, out reply);
                    return reply;
                }
                return inner.Request(message, timeout);
            }

            public IAsyncResult BeginRequest(Message message, AsyncCallback callback, object state)
            {
                return BeginRequest(message, DefaultSendTimeout, callback, state);
            }

            public IAsyncResult BeginRequest(Message message, TimeSpan timeout, AsyncCallback callback, object state)
            {
                // Runs the synchronous Request on a pool thread. state becomes the task's
                // AsyncState, which the caller reads through IAsyncResult.AsyncState.
                Task<Message> task = Task.Factory.StartNew(s => Request(message, timeout), state);
                if (callback != null)
                {
                    // The callback gets the finished task as its IAsyncResult, so EndRequest
                    // called from the callback does not block.
                    task.ContinueWith(t => callback(t));
                }
                return task;
            }

            public Message EndRequest(IAsyncResult result)
            {
                // Expects the task returned by BeginRequest; GetResult rethrows the exception from
                // Request itself, not an AggregateException.
                return ((Task<Message>)result).GetAwaiter().GetResult();
            }

            public override T GetProperty<T>()
            {
                // Own properties first; the inner channel answers anything the base does not know.
                return base.GetProperty<T>() ?? inner.GetProperty<T>();
            }

            protected override void OnOpen(TimeSpan timeout)
            {
                inner.Open(timeout);
            }

            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return inner.BeginOpen(timeout, callback, state);
            }

            protected override void OnEndOpen(IAsyncResult result)
            {
                inner.EndOpen(result);
            }

            protected override void OnClose(TimeSpan timeout)
            {
                // Closing or aborting the wrapper affects only its own inner channel; the shared
                // controller is not touched.
                inner.Close(timeout);
            }

            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
            {
                return inner.BeginClose(timeout, callback, state);
            }

            protected override void OnEndClose(IAsyncResult result)
            {
                inner.EndClose(result);
            }

            protected override void OnAbort()
            {
                inner.Abort();
            }
        }
    }
}
