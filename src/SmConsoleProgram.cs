/*
 * Reads the command line, optionally overrides the node name, then hosts an actor system with a
 * gateway, a tag generator coordinator and a console shell until a stop event is set. Main
 * brackets Run with system control setup and shutdown. The shell receives the shared stop event,
 * and a flag saying whether a single command was given on the command line. With such a command,
 * Run sets the event itself once a reply arrives. Otherwise it waits for the shell to set it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Akka.Actor;
using Akka.Configuration;
using CommandLine;
using NationalInstruments.Skyline.AkkaUtilities;
using NationalInstruments.Skyline.AkkaUtilities.ConsoleShell;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.ServiceManagerShell;
using NationalInstruments.Skyline.SkylineUtilities;
using NationalInstruments.Skyline.SmConsole.Actors;

namespace NationalInstruments.Skyline.SmConsole
{
    /// <summary>
    /// A quick way to send commands to a node.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.MaintainabilityRules",
        "SA1400:Access modifier should be declared", Justification =
            "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
    internal class SmConsoleProgram
    {
        /// <summary>
        /// Runs the program.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        /// <returns>Zero if successful; one if the arguments could not be parsed.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage",
            "VSTHRD110:Observe result of async calls", Justification =
                "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        private int Run(string[] args)
        {
            // MapResult takes the first lambda when parsing succeeds and the second, returning 1,
            // on any parse error, so nothing below is created for bad arguments.
            return Parser.Default.ParseArguments<Options>(args)
                .MapResult(
                    options =>
                    {
                        // A missing or empty node name leaves the existing default in place.
                        if (!string.IsNullOrEmpty(options.TargetNodeName))
                        {
                            ManagedServiceBase.NodeName = options.TargetNodeName;
                        }

                        // With the log level at WARNING, Akka log entries below that level are
                        // dropped.
                        var config = ConfigurationFactory.ParseString("akka { loglevel = WARNING, suppress-json-serializer-warning = on }");
                        using (var system = ActorSystem.Create("Sys", config))
                        {
                            using (new SkylineGateway(system, "SmConsole"))
                            {
                                // Declared outside the try so the finally block can dispose it;
                                // the null check there covers a failure before assignment.
                                ManualResetEvent stopEvent = null;
                                try
                                {
                                    stopEvent = new ManualResetEvent(false);
                                    var additionalCommands = new List<Type>
                                    {
                                        typeof(TagOperationsCommand),
                                    };

                                    // The reference is not kept. The coordinator runs until the
                                    // system terminates and creates its own tag sender and
                                    // too-fast detector children.
                                    system.ActorOf(Props.Create(() => new TagGeneratorCoordinator()), TagGeneratorCoordinator.ModuleName);
                                    var consoleSink = system.ActorOf(
                                        Props.Create(
                                                () => new Shell(
                                                    SkylineGateway.Instance,
                                                    additionalCommands,
                                                    null,
                                                    stopEvent,
                                                    !string.IsNullOrEmpty(options.ExecCommand))),
                                        Shell.ModuleName);

                                    // In exec mode the inbox sends the command to the shell and
                                    // blocks for one reply, up to one day. It then sets the stop
                                    // event, so the WaitOne below returns at once.
                                    if (!string.IsNullOrEmpty(options.ExecCommand))
                                    {
                                        using (var inbox = Inbox.Create(system))
                                        {
                                            inbox.Send(consoleSink, new ProcessConsoleCommand(options.ExecCommand));
                                            inbox.Receive(TimeSpan.FromDays(1));
                                            stopEvent.Set();
                                        }
                                    }

                                    // In interactive mode only the shell setting the stop event
                                    // ends this wait.
                                    stopEvent.WaitOne();
                                    system.Terminate();

                                    return 0;
                                }
                                finally
                                {
                                    stopEvent?.Dispose();
                                }
                            }
                        }
                    },
                    _ => 1);
        }

        /// <summary>
        /// The program entry point.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>
        /// Error code; zero for success, non-zero otherwise.
        /// </returns>
        private static int Main(string[] args)
        {
            // Initialize runs before the actor system exists and Shutdown after Run has returned,
            // whether it returned 0 or 1.
            SystemControl.Initialize();
            int returnValue = new SmConsoleProgram().Run(args);
            SystemControl.Shutdown();
            return returnValue;
        }
    }
}
