using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Akka.Actor;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using Console = NationalInstruments.Skyline.MessageBus.Console;

// Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.
#pragma warning disable SA1300, CA1024 // Element should begin with upper-case letter

namespace NationalInstruments.Skyline.SmConsole.Actors
{
    /// <summary>
    /// Manages a pool of tag generators.
    /// </summary>
    public class TagGeneratorCoordinator : ReceiveActor
    {
        private readonly List<IActorRef> _generators;
        private readonly IActorRef _tagSender;
        private bool _generating;
        private int _startCount;
        private readonly IActorRef _generateTooFastDetector;

        /// <summary>
        /// The name of this module.
        /// </summary>
        public static readonly string ModuleName = "TagGeneratorCoordinator";

        /// <summary>
        /// Initializes a new instance of the <see cref="TagGeneratorCoordinator"/> class.
        /// </summary>
        public TagGeneratorCoordinator()
        {
            _generators = new List<IActorRef>();
            _generating = false;
            _generateTooFastDetector = Context.ActorOf(Props.Create(() => new GenerateTooFastDetector()), "GenerateTooFastDetector");
            // The detector is created first because the sender is built with a reference to it.
            _tagSender = Context.ActorOf(Props.Create(() => new TagSender(_generateTooFastDetector)), TagSender.ModuleName);

            Receive<StatusRequest>(m => HandleStatusRequest());
            Receive<StartGeneratingRequest>(m => Handle(m));
            Receive<StopGeneratingRequest>(m => HandleStopGenerating());
        }

        /// <summary>
        /// A request for the status of the tag generator coordinator.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class StatusRequest
        {
        }

        /// <summary>
        /// A reponse from the tag generator coordinator with status information.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class StatusResponse
        {
            /// <summary>
            /// Gets or sets a value indicating whether this instance is generating tags.
            /// </summary>
            public bool Generating { get; set; }

            /// <summary>
            /// Gets or sets the number of generators.
            /// </summary>
            public int NumberOfGenerators { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="StatusResponse"/> class.
            /// </summary>
            /// <param name="generating">
            /// <c>true</c> if generating tags; <c>false</c> if not currently generating tags.
            /// </param>
            /// <param name="numberOfGenerators">The number of generators.</param>
            public StatusResponse(bool generating, int numberOfGenerators)
            {
                Generating = generating;
                NumberOfGenerators = numberOfGenerators;
            }
        }

        /// <summary>
        /// Request to start generating tags with the given options.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class StartGeneratingRequest
        {
            /// <summary>
            /// The options for tag generation.
            /// </summary>
            public TagOperationsCommand.ListServicesCommandOptions Options { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="StartGeneratingRequest"/> class.
            /// </summary>
            /// <param name="options">The options.</param>
            public StartGeneratingRequest(TagOperationsCommand.ListServicesCommandOptions options)
            {
                this.Options = options;
            }
        }

        /// <summary>
        /// Response to a <see cref="StartGeneratingRequest"/>.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class StartGeneratingResponse
        {
            /// <summary>
            /// <c>true</c> if operation completed successfully; otherwise, <c>false</c>.
            /// </summary>
            public bool Success { get; set; }

            /// <summary>
            /// A comment about the response.
            /// </summary>
            public string Comment { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="StartGeneratingResponse"/> class.
            /// </summary>
            /// <param name="success">if set to <c>true</c> the operation was successful.</param>
            /// <param name="comment">An informational message about the result of the operation.</param>
            public StartGeneratingResponse(bool success, string comment)
            {
                Success = success;
                Comment = comment;
            }
        }

        /// <summary>
        /// A request to stop generating tags.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class StopGeneratingRequest
        {
        }

        /// <summary>
        /// Response to a <see cref="StopGeneratingRequest"/>.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class StopGeneratingResponse
        {
            /// <summary>
            /// <c>true</c> if operation completed successfully; otherwise, <c>false</c>.
            /// </summary>
            public bool Success { get; set; }

            /// <summary>
            /// A comment about the response.
            /// </summary>
            public string Comment { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="StopGeneratingResponse"/> class.
            /// </summary>
            /// <param name="success">if set to <c>true</c> the operation was successful.</param>
            /// <param name="comment">An informational message about the result of the operation.</param>
            public StopGeneratingResponse(bool success, string comment)
            {
                Success = success;
                Comment = comment;
            }
        }

        /// <summary>
        /// Handles the status request.
        /// </summary>
        private void HandleStatusRequest()
        {
            Sender.Tell(new StatusResponse(_generating, _generators.Count));
        }

        /// <summary>
        /// Handles the start generating request.
        /// </summary>
        /// <param name="message">The message.</param>
        [SuppressMessage("Usage",
            "VSTHRD110:Observe result of async calls", Justification =
                "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        private void Handle(StartGeneratingRequest message)
        {
            if (_generating)
            {
                Sender.Tell(new StartGeneratingResponse(false, "Already generating tags"));
                return;
            }

            // The detector is told to start before any generator runs, so the cleared totals are
            // not lost to early counts. No reply is awaited.
            _generateTooFastDetector.Ask<bool>(new GenerateTooFastDetector.StartGenerating());
            _tagSender.Tell(new TagSender.SetVerbose(message.Options.Verbose));
            StartGenerators(message.Options);
            // Set only after every generator is created. A throw during creation leaves the flag
            // false while some generators may already exist.
            _generating = true;
            Sender.Tell(new StartGeneratingResponse(true, "Generation started"));
        }

        /// <summary>
        /// Handles the stop generating request.
        /// </summary>
        [SuppressMessage("Usage",
            "VSTHRD110:Observe result of async calls", Justification =
                "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        private void HandleStopGenerating()
        {
            if (!_generating)
            {
                Sender.Tell(new StopGeneratingResponse(false, "Not currently generating tags"));
                return;
            }

            // Stopping a generator child also ends its repeating timer, which the generator
            // cancels in PostStop.
            StopGenerators();
            _generating = false;
            Sender.Tell(new StopGeneratingResponse(true, "Generation stopped"));
            // The detector is told last, so updates still being sent keep its totals moving until
            // stop is seen.
            _generateTooFastDetector.Ask<bool>(new GenerateTooFastDetector.StopGenerating());
        }

        /// <summary>
        /// Starts the generators.
        /// </summary>
        /// <param name="options">The options.</param>
        private void StartGenerators(TagOperationsCommand.ListServicesCommandOptions options)
        {
            // One shared Random seeds each generator, so each tag gets its own random sequence
            // without separate Random instances started at the same clock tick.
            var random = new Random();
            // Stopped generators hold their names until they have terminated, so each start adds
            // its own count to the actor names, and a start right after a stop reuses none.
            _startCount++;
            // Tag numbers cover [StartingTagIndex, StartingTagIndex + NumberOfTags). For example,
            // start 10 and count 3 gives prefix_10, prefix_11, prefix_12. A count of zero or less
            // creates no generators.
            for (int i = options.StartingTagIndex; i < options.StartingTagIndex + options.NumberOfTags; i++)
            {
                // Copied so the Props closure captures this iteration's value and not the loop
                // variable.
                int tagNumber = i;
                var generator = Context.ActorOf(
                    Props.Create(
                        () => new TagGenerator(
                            _tagSender,
                            _generateTooFastDetector,
                            options.TagPrefix + "_" + tagNumber,
                            options.UpdatesPerTag,
                            options.InterTagDelayMilliseconds,
                            options.Verbose,
                            random.Next())),
                    options.TagPrefix + "_" + tagNumber + "-" + _startCount);
                _generators.Add(generator);
                generator.Tell(new TagGenerator.StartGenerating());
            }
        }

        /// <summary>
        /// Stops the generators.
        /// </summary>
        private void StopGenerators()
        {
            _generators.ForEach(g => Context.Stop(g));
            // Cleared so a later start creates fresh children and the status count returns to
            // zero.
            _generators.Clear();
        }
    }

    /// <summary>
    /// Actor to generate tags.
    /// </summary>
    public class TagGenerator : ReceiveActor
    {
        private readonly IActorRef _tagSender;
        private readonly IActorRef _generateTooFastDetector;
        private readonly string _tagName;
        private readonly Random _random;
        private int _updatesPerTag;
        private int _millisecondsDelay;
        private int _lastConsoleWriteTime;
        private bool _firstHandleGenerateCall;
        private readonly Generate _generateMessage;
        private int _numMessagesSentTotal;
        private int _numMessagesSentThisReportingInterval;
        private readonly bool _verbose;
        private DateTime _lastUpdateTime;
        private ICancelable _cancelable;

        /// <summary>
        /// Initializes a new instance of the <see cref="TagGenerator"/> class.
        /// </summary>
        /// <param name="tagSender">The tag sender.</param>
        /// <param name="generateTooFastDetector">The generate too fast detector.</param>
        /// <param name="tagName">Name of the tag.</param>
        /// <param name="updatesPerTag">The updates per tag.</param>
        /// <param name="interTagDelayMilliseconds">The inter tag delay milliseconds.</param>
        /// <param name="verbose">if set to <see langword="true" />, verbose logging is enabled.</param>
        /// <param name="randomSeed">The random seed.</param>
        public TagGenerator(
            IActorRef tagSender,
            IActorRef generateTooFastDetector,
            string tagName,
            int updatesPerTag,
            int interTagDelayMilliseconds,
            bool verbose,
            int randomSeed)
        {
            _tagSender = tagSender;
            _generateTooFastDetector = generateTooFastDetector;
            _tagName = tagName;
            _verbose = verbose;
            _random = new Random(randomSeed);
            _updatesPerTag = updatesPerTag;
            this._millisecondsDelay = interTagDelayMilliseconds;
            _firstHandleGenerateCall = true;
            _generateMessage = new Generate();
            // A new count or delay takes effect on the next generation step. A delay change does
            // not reschedule a timer that is already running.
            Receive<SetNumberOfUpdatesPerTag>(m => _updatesPerTag = m.NumberOfUpdatesPerTag);
            Receive<SetMillisecondsDelay>(m => _millisecondsDelay = m.MillisecondsDelay);
            Receive<StartGenerating>(m => HandleStartGenerating());
            Receive<Generate>(m => HandleGenerate());
        }

        /// <summary>
        /// A message to set the number of updates per tag.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class SetNumberOfUpdatesPerTag
        {
            /// <summary>
            /// Gets the number of updates per tag.
            /// </summary>
            public int NumberOfUpdatesPerTag { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="SetNumberOfUpdatesPerTag"/> class.
            /// </summary>
            /// <param name="numberOfUpdatesPerTag">The number of updates per tag.</param>
            public SetNumberOfUpdatesPerTag(int numberOfUpdatesPerTag)
            {
                NumberOfUpdatesPerTag = numberOfUpdatesPerTag;
            }
        }

        /// <summary>
        /// A message to set the delay milliseconds.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class SetMillisecondsDelay
        {
            /// <summary>
            /// Gets the tag delay milliseconds.
            /// </summary>
            public int MillisecondsDelay { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="SetMillisecondsDelay"/> class.
            /// </summary>
            /// <param name="millisecondsDelay">The milliseconds delay.</param>
            public SetMillisecondsDelay(int millisecondsDelay)
            {
                MillisecondsDelay = millisecondsDelay;
            }
        }

        /// <summary>
        /// Request to start generating tags.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class StartGenerating
        {
        }

        /// <summary>
        /// Message class to cause a generation step.
        /// </summary>
        private class Generate
        {
        }

        private void HandleStartGenerating()
        {
            if (_verbose)
            {
                Console.WriteLine(
                    "Starting Generator for tag '{0}'", _tagName);
            }
            // The handle is kept so PostStop can cancel the timer, which the scheduler would
            // otherwise fire on after this actor stops. The coordinator sends StartGenerating once.
            _cancelable = Context.System.Scheduler.ScheduleTellRepeatedlyCancelable(
                _millisecondsDelay,
                _millisecondsDelay,
                Self,
                _generateMessage,
                Self);
        }

        /// <inheritdoc/>
        protected override void PostStop()
        {
            _cancelable?.Cancel();
        }

        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        private void HandleGenerate()
        {
            if (_firstHandleGenerateCall)
            {
                // The reporting interval begins at the first generation step rather than at
                // construction.
                _lastConsoleWriteTime = Environment.TickCount;
                _firstHandleGenerateCall = false;
            }

            _lastUpdateTime = DateTime.UtcNow;
            List <TimestampedValue> tvList = new List<TimestampedValue>();
            for (int i = 0; i < _updatesPerTag; i++)
            {
                TimestampedValue tv = new TimestampedValue();
                // Each value in one batch is 1 ms later than the one before, so timestamps are
                // distinct. For example, 3 updates at time T get T, T+1 ms and T+2 ms.
                tv.Timestamp = _lastUpdateTime;
                tv.Value = new TypedValue { Type = DataType.String, Value = _random.Next(0, 1000).ToString() };
                _lastUpdateTime += TimeSpan.FromMilliseconds(1);
                tvList.Add(tv);
            }
            _tagSender.Tell(new Update { Path = _tagName, Updates = tvList });
            // Reports the number of values generated, not the number of messages, so it can be
            // compared with the sender's value counts.
            _generateTooFastDetector.Tell(new GenerateTooFastDetector.GeneratedUpdateCount(_updatesPerTag));
            _numMessagesSentThisReportingInterval++;
            _numMessagesSentTotal++;

            // Prints at most once every 10 s of TickCount. The subtraction stays correct when
            // TickCount wraps around.
            if (_numMessagesSentThisReportingInterval > 0 && _verbose && Environment.TickCount - _lastConsoleWriteTime > 10000)
            {
                Console.WriteLine("{0} / {1} new / {2} total", _tagName, _numMessagesSentThisReportingInterval, _numMessagesSentTotal);
                _lastConsoleWriteTime = Environment.TickCount;
                _numMessagesSentThisReportingInterval = 0;
            }
        }
    }
}
