using System;
using System.Collections.Generic; // NonNLS
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Akka.Actor;
using Akka.Util.Internal;
using NationalInstruments.Skyline.AkkaUtilities;
using NationalInstruments.Skyline.AkkaUtilities.ConsoleShell;
using Console = NationalInstruments.Skyline.MessageBus.Console;

namespace NationalInstruments.Skyline.SmConsole.Actors
{
    /// <summary>
    /// Console command for tag operations.
    /// </summary>
    [ConsoleCommand(Name = "tag", ShortDescription = "Perform operations related to the tag service suite", HasPrintUsage = true)]
    public class TagOperationsCommand : ReceiveActor
    {
        /// <summary>
        /// Class containing options used by this command
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible", Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class ListServicesCommandOptions
        {
            /// <summary> Gets or sets the error string if arguments passed in were bad. </summary>
            /// <value> A string containing text from the resource file. </value>
            public string ErrorString { get; set; }
            /// <summary> Gets or sets a value indicating whether the operation resulted in a parse error. </summary>
            /// <value> A value indicating whether the operation resulted in a parse error. </value>
            public bool ParseError { get; set; }
            /// <summary> Gets or sets a value indicating whether a request is being made to print command help. </summary>
            /// <value> A value indicating whether a request is being made to print command help. </value>
            public bool PrintUsage { get; set; }
            /// <summary> Gets or sets the operation being requested. </summary>
            /// <value> The selected operation. </value>
            public Operation Operation { get; set; }
            /// <summary> Gets or sets the number of tags to generate </summary>
            /// <value> The number of tags for the selected operation </value>
            public int NumberOfTags { get; set; }
            /// <summary> Gets or sets the number of updates per tag to generate </summary>
            /// <value> The number of updates per tag </value>
            public int UpdatesPerTag { get; set; }
            /// <summary> Gets or sets the number of inter update message delays </summary>
            /// <value> The number of msecs between update messages </value>
            public int InterTagDelayMilliseconds { get; set; }
            /// <summary> Gets or sets the tag prefix for generated tags </summary>
            /// <value> Leading part of each tag name, e.g., 'tag' </value>
            public string TagPrefix { get; set; }
            /// <summary> Gets or sets the starting tag index </summary>
            /// <value> Starting part of tags being generated, used as integer suffix, e.g., 0 </value>
            public int StartingTagIndex { get; set; }
            /// <summary> turn on/off reporting to console of stats every 10 seconds </summary>
            /// <value> Whether to turn on reporting to console of stats every 10 seconds </value>
            public bool Verbose { get; set; }

            /// <summary>
            /// Default constructor - clears flags
            /// </summary>
            public ListServicesCommandOptions()
            {
                // Defaults match the ones printed by DisplayUsage; keep the two in step.
                ErrorString = string.Empty;
                ParseError = false;
                PrintUsage = false;
                // NotSet makes SanityCheckOptions reject input that names no operation.
                Operation = Operation.NotSet;
                NumberOfTags = 1;
                UpdatesPerTag = 1;
                InterTagDelayMilliseconds = 1000;
                TagPrefix = "tag"; // NonNLS
                StartingTagIndex = 0;
            }
        }

        /// <summary> Values that represent operations for this console command </summary>
        [SuppressMessage("Design", "CA1717:Only FlagsAttribute enums should have plural names", Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public enum Operation
        {
            /// <summary>Operation not set</summary>
            NotSet = 0,
            /// <summary>Generate tags</summary>
            Start = 1, // NonNLS
            /// <summary>Stop generating tags</summary>
            Stop = 2, // NonNLS
            /// <summary>Print status of tag generation</summary>
            Status = 3, // NonNLS
        }

        private ListServicesCommandOptions _options;
        /// <summary>
        /// Only one pending requester is held; a second command that arrives before the coordinator
        /// replies overwrites it, and both responses go to the later requester.
        /// </summary>
        private IActorRef _sender;

        /// <summary>
        /// constructor - set up the receives
        /// </summary>
        public TagOperationsCommand()
        {
            Receive<CommandArgs>(m => Handle(m));
            Receive<PrintUsage>(m => HandlePrintUsage());
            Receive<TagGeneratorCoordinator.StartGeneratingResponse>(m => Handle(m));
            Receive<TagGeneratorCoordinator.StopGeneratingResponse>(m => Handle(m));
            Receive<TagGeneratorCoordinator.StatusResponse>(m => Handle(m));
        }

        /// <summary>
        /// Create actors factory callback.
        /// </summary>
        /// <param name="context">Actor context</param>
        /// <returns>The new actor's ref.</returns>
        public static IActorRef Factory(IUntypedActorContext context)
        {
            // A null name lets Akka generate a unique actor name, so several instances can exist
            // side by side.
            return context.ActorOf(Props.Create(() => new TagOperationsCommand()), null);
        }

        /// <summary>
        /// Handles the request to print usage
        /// </summary>
        private static void HandlePrintUsage()
        {
            DisplayUsage();
            // Every path must end by telling the requester CommandComplete, or the shell waits on
            // it.
            Context.Sender.Tell(new CommandComplete());
        }

        /// <summary>
        /// Displays the command usage to the console.
        /// </summary>
        private static void DisplayUsage()
        {
            string[] usageLines =
            {
                "Usage: tag <operation> [operation parameters]",
                string.Empty,
                "  Operations:",
                string.Empty,
                "  start [-n <num_tags> | -u <updates per tag> | -i <inter-update delay> |",
                "         -p <tag_prefix> | -s <starting number> | -v ]",
                string.Empty,
                "    -n <num_tags>             number of tags to generate (default=1)",
                "    -u <updates_per_tag>      number of timestamped value updates per tag",
                "                                update (default=1)",
                "    -i <inter-update delay>   milliseconds between update messages (default=1000)",
                "    -p <tag_prefix>           prefix for the generated tags (default='tag')",
                "    -s <starting number>      starting index number to append to the <tag_prefix>",
                "                                (default=0)",
                "    -v                        if present, turns on verbose mode",
                string.Empty,
                "  stop           Stops all currently-running generators",
                "  status         Print the tag generating status",
                string.Empty
            };

            usageLines.ForEach(Console.WriteLine);
        }

        /// <summary>
        /// handle the command args - parse them and send the requested operation to the
        /// tag generator coordinator.
        /// </summary>
        /// <param name="command">options for this command</param>
        private void Handle(CommandArgs command)
        {
            // stash the sender so we can tell the command complete when the response comes back from
            // the tag generator coordinator
            _sender = Context.Sender;

            // Parse errors are reported here and the command completes without contacting the
            // coordinator.
            ListServicesCommandOptions options = ParseArguments(command.Args);
            if (options.ParseError)
            {
                Console.WriteLine(string.Empty);
                Console.WriteLine("Error: {0}", options.ErrorString);
                Console.WriteLine(string.Empty);
                Console.WriteLine("Enter 'help tag' for usage and detailed options");
                Console.WriteLine();
                _sender.Tell(new CommandComplete());
                return;
            }

            if (options.PrintUsage)
            {
                DisplayUsage();
                _sender.Tell(new CommandComplete());
                return;
            }

            // Printed before the request is sent, so the echo appears even if the coordinator
            // never answers.
            ShowOptionsSelected(options);

            // Stored because RunCommand reads the options from the field rather than taking a
            // parameter.
            _options = options;
            RunCommand();
        }

        private void Handle(TagGeneratorCoordinator.StartGeneratingResponse message)
        {
            Console.WriteLine("{0}: {1}", message.Success ? "Success" : "Error", message.Comment);
            _sender.Tell(new CommandComplete());
        }

        private void Handle(TagGeneratorCoordinator.StopGeneratingResponse message)
        {
            Console.WriteLine("{0}: {1}", message.Success ? "Success" : "Error", message.Comment);
            _sender.Tell(new CommandComplete());
        }

        private void Handle(TagGeneratorCoordinator.StatusResponse message)
        {
            if (message.Generating)
            {
                Console.WriteLine("Currently generating with {0} tags", message.NumberOfGenerators);
            }
            else
            {
                Console.WriteLine("Generator is idle");
            }
            _sender.Tell(new CommandComplete());
        }

        /// <summary>
        /// Run the command
        /// </summary>
        private void RunCommand()
        {
            // Addressed by path under /user, so this only reaches the coordinator if it was
            // created as a top-level actor with that exact name. An ActorSelection that matches
            // nothing drops the message silently, and no CommandComplete is then sent.
            var tagGenerationCoordinator = Context.ActorSelection("/user/" + TagGeneratorCoordinator.ModuleName);

            // NotSet cannot reach here because SanityCheckOptions rejects it, so no default case
            // is needed.
            switch (_options.Operation)
            {
                case Operation.Start:
                    tagGenerationCoordinator.Tell(new TagGeneratorCoordinator.StartGeneratingRequest(_options));
                    break;
                case Operation.Stop:
                    tagGenerationCoordinator.Tell(new TagGeneratorCoordinator.StopGeneratingRequest());
                    break;
                case Operation.Status:
                    tagGenerationCoordinator.Tell(new TagGeneratorCoordinator.StatusRequest());
                    break;
            }
        }

        /// <summary>
        /// Parse the arguments to this console command using quite a simple algorith with no
        /// checking of combinations of requested options.
        /// </summary>
        /// <param name="args">arguments passed to the command as ImmutableArray</param>
        /// <returns>parsed options passed back as a command options class</returns>
        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        private ListServicesCommandOptions ParseArguments(ImmutableArray<string> args)
        {
            // Tokens are processed left to right. Every switch must come after 'start', because
            // each one checks that Operation is already Start at the moment it is read.
            var options = new ListServicesCommandOptions();
            var i = 0;
            int lastIndex = args.Length - 1;
            bool noMoreTokens = false;
            // Any case that sets ParseError exits the loop at the check below, so the first error
            // found is the one reported.
            while (i <= lastIndex)
            {
                var arg = args[i];
                switch (arg)
                {
                    case "start":
                        if (options.Operation != Operation.NotSet)
                        {
                            options.ParseError = true;
                            options.ErrorString = "Only one operation may be specified";
                            break;
                        }
                        options.Operation = Operation.Start;
                        break;

                    case "-n":
                        if (options.Operation != Operation.Start)
                        {
                            options.ParseError = true;
                            options.ErrorString = "'-n' may only be used with operation 'start'";
                            break;
                        }

                        // A switch that needs a value must not be the last token;
                        // ParseIntegerValue reads args[i + 1].
                        if (i == lastIndex)
                        {
                            options.ParseError = true;
                            options.ErrorString = "'-n' requires an integer parameter for the number of tags to generate";
                            break;
                        }

                        var numberOfTags = ParseIntegerValue(args, i, options);
                        // Skips the value token; the increment at the end of the loop then moves
                        // past it.
                        i++;
                        // Covers both a non-integer value and zero or a negative value, replacing
                        // the message set by ParseIntegerValue with one specific to this switch.
                        if (options.ParseError || numberOfTags <= 0)
                        {
                            options.ParseError = true;
                            options.ErrorString = "'-n' requires a positive integer parameter for the number of tags to generate";
                            break;
                        }
                        options.NumberOfTags = numberOfTags;
                        break;

                    case "-u":
                        if (options.Operation != Operation.Start)
                        {
                            options.ParseError = true;
                            options.ErrorString = "'-u' may only be used with operation 'start'";
                            break;
                        }

                        if (i == lastIndex)
                        {
                            options.ParseError = true;
                            options.ErrorString = "'-u' requires a positive integer parameter for the number of updates per tag to generate";
                            break;
                        }

                        var updatesPerTag = ParseIntegerValue(args, i, options);
                        i++;
                        if (options.ParseError || updatesPerTag <= 0)
                        {
                            options.ParseError = true;
                            options.ErrorString = "'-u' requires a positive integer parameter for the number of updates per tag to generate";
                        }
                        // This is assigned even when an error was flagged, but the loop then stops
                        // and the options are returned as an error anyway.
                        options.UpdatesPerTag = updatesPerTag;
                        break;

                    case "-i":
                        if (options.Operation != Operation.Start)
                        {
                            options.ParseError = true;
                            options.ErrorString = "'-i' may only be used with operation 'start'";
                            break;
                        }

                        if (i == lastIndex)
                        {
                            options.ParseError = true;
                            options.ErrorString = "'-i' requires a positive integer parameter for the number of milliseconds between update messages";
                            break;
                        }

                        var intertagDelayMilliseconds = ParseIntegerValue(args, i, options);
                        i++;
                        if (options.ParseError || intertagDelayMilliseconds <= 0)
                        {
                            options.ParseError = true;
                            options.ErrorString = "'-i' requires a positive integer parameter for the number of milliseconds between update messages";
                        }
                        options.InterTagDelayMilliseconds = intertagDelayMilliseconds;
                        break;

                    case "-s":
                        if (options.Operation != Operation.Start)
                        {
                            options.ParseError = true;
                            options.ErrorString = "'-s' may only be used with operation 'start'";
                            break;
                        }

                        if (i == lastIndex)
                        {
                            options.ParseError = true;
                            options.ErrorString = "'-s' requires an integer parameter >= 0 for the starting tag index";
                            break;
                        }

                        var startingTagIndex = ParseIntegerValue(args, i, options);
                        i++;
                        if (options.ParseError || startingTagIndex < 0)
                        {
                            // A non-integer leaves the generic "is not an integer" message in
                            // place, and the loop stops on ParseError.
                            if (startingTagIndex < 0)
                            {
                                options.ParseError = true;
                                options.ErrorString = "'-s' requires an integer parameter >= 0 for the starting tag index";
                            }
                        }
                        options.StartingTagIndex = startingTagIndex;
                        break;

                    case "-p":
                        if (options.Operation != Operation.Start)
                        {
                            options.ParseError = true;
                            options.ErrorString = "'-p' may only be used with operation 'start'";
                            break;
                        }

                        if (i == lastIndex)
                        {
                            options.ParseError = true;
                            options.ErrorString = "'-p' requires a string representing the tag prefix for generated tags";
                            break;
                        }

                        // The prefix is taken as-is, so a token beginning with '-' is accepted as
                        // the prefix.
                        i++;
                        options.TagPrefix = args[i];
                        break;

                    case "-v":
                        if (options.Operation != Operation.Start)
                        {
                            options.ParseError = true;
                            options.ErrorString = "'-v' may only be used with operation 'start'";
                            break;
                        }
                        options.Verbose = true;
                        break;

                    case "stop":
                        if (options.Operation != Operation.NotSet)
                        {
                            options.ParseError = true;
                            options.ErrorString = "Only one operation may be specified";
                            break;
                        }

                        options.Operation = Operation.Stop;
                        // 'stop' and 'status' take no options; any later token that is not itself
                        // an operation or switch is rejected through CheckNoMoreTokens.
                        noMoreTokens = true;
                        break;

                    case "status":
                        if (options.Operation != Operation.NotSet)
                        {
                            options.ParseError = true;
                            options.ErrorString = "Only one operation may be specified";
                            break;
                        }

                        options.Operation = Operation.Status;
                        noMoreTokens = true;
                        break;

                    default:
                        // Unknown tokens that begin with '-' are ignored silently, as are any
                        // tokens before an operation is set. Only a bare word after an operation
                        // causes an error.
                        if (!CheckNoMoreTokens(options, noMoreTokens, args[i]))
                        {
                            if (options.Operation != Operation.NotSet && !args[i].StartsWith("-", StringComparison.Ordinal))
                            {
                                // its not a switch or an operation, bail
                                options.ParseError = true;
                                options.ErrorString = string.Format("Invalid argument '{0}' for command", args[i]);
                            }
                        }
                        break;
                }

                // Cases use break to leave the switch only, so the error is checked here to also
                // leave the loop.
                if (options.ParseError)
                {
                    break;
                }

                i++;
            }

            // SanityCheckOptions runs only on input that parsed cleanly, so it never overwrites an
            // earlier, more specific error.
            if (options.ParseError)
            {
                return options;
            }

            // Empty args reach here with Operation still NotSet and are rejected as "Operation not
            // specified".
            return SanityCheckOptions(options);
        }

        /// <summary>
        /// Parse the integer value following the current token, setting an error state if it is not an integer
        /// </summary>
        /// <param name="args">arguments passed to the command as ImmutableArray</param>
        /// <param name="index">index into the args structure of the current value token</param>
        /// <param name="options">the command options to check for errors</param>
        /// <returns>the parsed value</returns>
        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        private static int ParseIntegerValue(ImmutableArray<string> args, int index, ListServicesCommandOptions options)
        {
            var value = 0;

            // The caller guarantees that index + 1 is in range. On failure, TryParse leaves value
            // at 0.
            if (int.TryParse(args[index + 1], out value))
            {
                return value;
            }

            options.ParseError = true;
            options.ErrorString = string.Format("'{0}' is not an integer", args[index + 1]);

            // Returns 0 on failure; callers must check options.ParseError rather than the value,
            // since 0 is also a real parse result.
            return value;
        }

        /// <summary>Check no more tokens.</summary>
        /// <param name="options">The options.</param>
        /// <param name="noMoreTokens">True to no more tokens.</param>
        /// <param name="token">The token.</param>
        /// <returns>True if it succeeds, false if it fails.</returns>
        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        private static bool CheckNoMoreTokens(ListServicesCommandOptions options, bool noMoreTokens, string token)
        {
            // Returns true only when it has set an error, which lets the caller skip its own check
            // for an invalid argument.
            if (!noMoreTokens)
            {
                return false;
            }

            options.ParseError = true;
            options.ErrorString = string.Format("Option '{0}' cannot appear here.  No more tokens permitted.", token);
            return true;
        }

        /// <summary>Sanity check options.</summary>
        /// <param name="options">the command options</param>
        /// <returns>Options structure filled with command options</returns>
        private static ListServicesCommandOptions SanityCheckOptions(ListServicesCommandOptions options)
        {
            if (options.Operation == Operation.NotSet)
            {
                options.ParseError = true;
                options.ErrorString = "Operation not specified";
            }

            return options;
        }

        /// <summary>Show options selected.</summary>
        /// <param name="options">the command options</param>
        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public static void ShowOptionsSelected(ListServicesCommandOptions options)
        {
            var sb = new StringBuilder();
            switch (options.Operation)
            {
                case Operation.Start:
                    sb.AppendFormat("Start Generation:\n");
                    sb.AppendFormat("   Number of tags:     {0}\n", options.NumberOfTags);
                    // The sample always shows suffix 0, whatever the starting index is.
                    sb.AppendFormat("   Tag prefix:         {0} (sample: {0}_0)\n", options.TagPrefix);
                    sb.AppendFormat("   Starting tag index: {0}\n", options.StartingTagIndex);
                    sb.AppendFormat("   Updates per tag:    {0}\n", options.UpdatesPerTag);
                    sb.AppendFormat("   Intertag delay:     {0} msecs\n", options.InterTagDelayMilliseconds);
                    sb.AppendFormat("   Verbose:            {0}\n", options.Verbose ? "true" : "false");
                    break;

                case Operation.Stop:
                    sb.AppendLine("Stop Generation");
                    break;

                case Operation.Status:
                    sb.AppendLine("Generation Status");
                    break;

            }

            Console.WriteLine(sb.ToString());
            Console.WriteLine();
        }
    }
}
