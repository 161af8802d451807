// Stand-in for the NationalInstruments.Skyline.MessageBus library, which no registry serves. It
// holds only the members that SmConsole calls. The message bus itself is a server that is not
// rebuilt here: SkylineGateway is an in-process bus that publishes each routed message on the
// actor system's EventStream.
using System;
using Akka.Actor;
using NationalInstruments.Skyline.SkylineMessageLibrary.CoreMessages;

namespace NationalInstruments.Skyline.MessageBus
{
    /// <summary>
    /// Writes console lines to standard output.
    /// </summary>
    public static class Console
    {
        /// <summary>Writes an empty line.</summary>
        public static void WriteLine()
        {
            System.Console.WriteLine();
        }

        /// <summary>Writes a line.</summary>
        /// <param name="value">The text to write.</param>
        public static void WriteLine(string value)
        {
            System.Console.WriteLine(value);
        }

        /// <summary>Writes a formatted line.</summary>
        /// <param name="format">The composite format string.</param>
        /// <param name="args">The values to format.</param>
        public static void WriteLine(string format, params object[] args)
        {
            System.Console.WriteLine(format, args);
        }
    }

    /// <summary>
    /// Holds the name of the node this process runs as.
    /// </summary>
    public static class ManagedServiceBase
    {
        /// <summary>
        /// Gets or sets the node name; read by a gateway when it is created. Defaults to the
        /// machine's name.
        /// </summary>
        public static string NodeName { get; set; } = Environment.MachineName;
    }

    /// <summary>
    /// The connection to the message bus: an in-process bus on the actor system's EventStream.
    /// </summary>
    public class SkylineGateway : IDisposable
    {
        private readonly ActorSystem _system;
        private readonly string _nodeName;

        /// <summary>
        /// Initializes a new instance of the <see cref="SkylineGateway"/> class and makes it the
        /// process's <see cref="Instance"/>.
        /// </summary>
        /// <param name="system">The actor system whose EventStream carries the bus.</param>
        /// <param name="name">The name the process connects under; the in-process bus needs none.</param>
        public SkylineGateway(ActorSystem system, string name)
        {
            _system = system;
            _nodeName = ManagedServiceBase.NodeName;
            Instance = this;
        }

        /// <summary>Gets the gateway of this process, or null once it is disposed.</summary>
        public static SkylineGateway Instance { get; private set; }

        /// <summary>
        /// Publishes a routed message on the bus, addressed from this gateway's node.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Publish(RoutedMessage message)
        {
            message.NodeName = _nodeName;
            _system.EventStream.Publish(message);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
