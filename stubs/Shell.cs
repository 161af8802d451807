// Stand-in for NationalInstruments.Skyline.ServiceManagerShell.Shell, which no registry serves:
// the command shell that SmConsole opens. It runs the command types it is given, plus help, quit
// and exit, one line at a time.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Akka.Actor;
using NationalInstruments.Skyline.AkkaUtilities.ConsoleShell;
using NationalInstruments.Skyline.MessageBus;
using Console = NationalInstruments.Skyline.MessageBus.Console;

namespace NationalInstruments.Skyline.ServiceManagerShell
{
    /// <summary>
    /// Reads command lines from standard input, or takes one by <see cref="ProcessConsoleCommand"/>,
    /// and runs each through the command that its first word names.
    /// </summary>
    public class Shell : ReceiveActor
    {
        /// <summary>The name of this module.</summary>
        public static readonly string ModuleName = "Shell";

        private readonly Dictionary<string, (ConsoleCommandAttribute Attribute, IActorRef Actor)> _commands;
        private readonly ManualResetEvent _stopEvent;
        private readonly bool _execMode;
        private IActorRef _execRequester;

        /// <summary>
        /// Initializes a new instance of the <see cref="Shell"/> class.
        /// </summary>
        /// <param name="gateway">The gateway to the message bus.</param>
        /// <param name="additionalCommands">The command types, each with a <see cref="ConsoleCommandAttribute"/> and a static Factory.</param>
        /// <param name="settings">Shell settings; SmConsole passes none and the stand-in uses none.</param>
        /// <param name="stopEvent">Set when the user quits or standard input ends.</param>
        /// <param name="execMode">True when one command comes by <see cref="ProcessConsoleCommand"/> and standard input is not read.</param>
        public Shell(SkylineGateway gateway, List<Type> additionalCommands, object settings, ManualResetEvent stopEvent, bool execMode)
        {
            _stopEvent = stopEvent;
            _execMode = execMode;
            _commands = new Dictionary<string, (ConsoleCommandAttribute, IActorRef)>();
            foreach (var type in additionalCommands)
            {
                var attribute = type.GetCustomAttribute<ConsoleCommandAttribute>();
                var factory = type.GetMethod("Factory", BindingFlags.Public | BindingFlags.Static);
                _commands[attribute.Name] = (attribute, (IActorRef)factory.Invoke(null, new object[] { Context }));
            }

            Receive<ProcessConsoleCommand>(m =>
            {
                _execRequester = Sender;
                RunLine(m.Command);
            });
            Receive<InputLine>(m => HandleInputLine(m.Line));
            Receive<CommandComplete>(m => Complete());
        }

        /// <inheritdoc/>
        protected override void PreStart()
        {
            if (!_execMode)
            {
                ReadNextLine();
            }
        }

        private void ReadNextLine()
        {
            System.Console.Write("> ");
            // Read on the thread pool, so the actor's own thread never waits on standard input.
            Task.Run(() => System.Console.In.ReadLine()).PipeTo(Self, success: line => new InputLine(line));
        }

        private void HandleInputLine(string line)
        {
            if (line == null)
            {
                _stopEvent.Set();
                return;
            }

            RunLine(line);
        }

        private void RunLine(string line)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                Complete();
                return;
            }

            switch (words[0])
            {
                case "quit":
                case "exit":
                    _stopEvent.Set();
                    if (_execMode)
                    {
                        Complete();
                    }
                    return;

                case "help":
                    if (words.Length > 1 && _commands.TryGetValue(words[1], out var usageCommand) && usageCommand.Attribute.HasPrintUsage)
                    {
                        usageCommand.Actor.Tell(new PrintUsage(), Self);
                        return;
                    }
                    PrintHelp(words);
                    Complete();
                    return;
            }

            if (_commands.TryGetValue(words[0], out var command))
            {
                command.Actor.Tell(new CommandArgs(ImmutableArray.Create(words, 1, words.Length - 1)), Self);
                return;
            }

            Console.WriteLine("Error: Unknown command '{0}'; enter 'help' for the list of commands", words[0]);
            Complete();
        }

        private void PrintHelp(string[] words)
        {
            if (words.Length > 1)
            {
                Console.WriteLine("Error: No usage for '{0}'", words[1]);
                return;
            }

            Console.WriteLine("Commands:");
            foreach (var command in _commands.Values)
            {
                Console.WriteLine("  {0,-12} {1}", command.Attribute.Name, command.Attribute.ShortDescription);
            }
            Console.WriteLine("  {0,-12} {1}", "help [name]", "List the commands, or print a command's usage");
            Console.WriteLine("  {0,-12} {1}", "quit | exit", "Leave the shell");
        }

        private void Complete()
        {
            if (_execMode)
            {
                _execRequester.Tell(new CommandComplete());
            }
            else
            {
                ReadNextLine();
            }
        }

        /// <summary>A line read from standard input; null at its end.</summary>
        private class InputLine
        {
            public InputLine(string line)
            {
                Line = line;
            }

            public string Line { get; }
        }
    }
}
