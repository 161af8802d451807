// Stand-in for the NationalInstruments.Skyline.AkkaUtilities library, which no registry serves. It
// holds only the members that SmConsole calls.
using System;
using Akka.Actor;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.CoreMessages;

namespace NationalInstruments.Skyline.AkkaUtilities
{
    /// <summary>
    /// A receive actor that publishes routed messages through the process's gateway. Akka disposes
    /// it when it stops.
    /// </summary>
    public abstract class SkylineReceiveActor : ReceiveActor, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SkylineReceiveActor"/> class.
        /// </summary>
        /// <param name="moduleName">The actor's module name; the in-process bus needs none.</param>
        protected SkylineReceiveActor(string moduleName)
        {
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Publishes a routed message on the message bus.
        /// </summary>
        /// <param name="message">The message.</param>
        protected void PublishRoutedMessage(RoutedMessage message)
        {
            SkylineGateway.Instance.Publish(message);
        }

        /// <summary>
        /// Cleans up used resources.
        /// </summary>
        /// <param name="disposing">True when manually disposing, false when finalizing.</param>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
