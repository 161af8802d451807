using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Akka.Actor;
using NationalInstruments.Skyline.AkkaUtilities;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.CoreMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagIngestionMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;

namespace NationalInstruments.Skyline.SmConsole.Actors
{
    /// <summary>
    /// An actor to send requested tag updates
    ///
    /// It receives the update requests as updates, accumulates them and sends them to Tag Ingestion every 20mS.
    /// It also provides basic statistics message rates, update rates and tags updated.
    /// </summary>
    public class TagSender : SkylineReceiveActor
    {
        /// <summary> Module name string. </summary>
        public static readonly string ModuleName = "TagSender";

        /// <summary>
        /// Receives the total number of update values published on each non-empty send.
        /// </summary>
        private readonly IActorRef _generateTooFastDetector;
        private readonly ICancelable _cancelable;
        private List<Update> _updates;
        private HashSet<string> _pathsInUpdates;
        private int _lastConsoleWriteTime;
        private bool _firstSendCall;
        private int _numMessagesSentThisReportingInterval;
        private bool _verbose;

        private readonly Send _sendMessage = new Send();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="generateTooFastDetector"></param>
        public TagSender(IActorRef generateTooFastDetector)
            : base(ModuleName)
        {
            _generateTooFastDetector = generateTooFastDetector;
            // Ticks arrive every 20 ms as messages to Self, so sending runs on the actor's own
            // thread and never races with Handle. The handle is kept so Dispose can stop the
            // timer.
            _cancelable = Context.System.Scheduler.ScheduleTellRepeatedlyCancelable(20, 20, Self, _sendMessage, Self);
            _updates = new List<Update>();
            _pathsInUpdates = new HashSet<string>();
            _verbose = false;
            _firstSendCall = true;

            // Updates for the same path are all kept as separate entries; the path set only
            // records which paths appeared in the current batch.
            Receive<Update>(m => Handle(m));
            Receive<Send>(m => SendAccumulatedUpdates());
            Receive<SetVerbose>(m => _verbose = m.Value);
        }

        private void Handle(Update update)
        {
            _updates.Add(update);
            _pathsInUpdates.Add(update.Path);
        }

        private void SendAccumulatedUpdates()
        {
            // The reporting clock starts at the first tick rather than at construction, so the
            // first verbose report is measured from when sending began.
            if (_firstSendCall)
            {
                _lastConsoleWriteTime = Environment.TickCount;
                _firstSendCall = false;
            }

            var executeTime = Environment.TickCount;
            // Counts individual values, not Update objects: three updates carrying 4 values each
            // give 12.
            var updateCount = _updates.Sum(u => u.Updates.Count);
            if (updateCount > 0)
            {
                // The current list is handed to the message and never modified afterwards, because
                // a fresh list replaces it below.
                var timestampedValuesUpdateMessage = new TagUpdateValuesRoutedMessage(_updates);

                PublishRoutedMessage(timestampedValuesUpdateMessage);
                _generateTooFastDetector.Tell(new GenerateTooFastDetector.SentUpdateCount(updateCount));
                _numMessagesSentThisReportingInterval++;
            }

            // Environment.TickCount wraps after about 24.9 days; integer subtraction still gives
            // the right elapsed time across one wrap. Nothing is printed while no message has been
            // sent since the last report.
            if (_numMessagesSentThisReportingInterval > 0 && _verbose && Environment.TickCount - _lastConsoleWriteTime > 1000)
            {
                // The update count and execute time reflect only this tick, not the whole
                // reporting interval.
                System.Console.WriteLine("{0} sends / {1} update values / Execute Time = {2} msecs", _numMessagesSentThisReportingInterval, updateCount, Environment.TickCount - executeTime);
                _lastConsoleWriteTime = Environment.TickCount;
                _numMessagesSentThisReportingInterval = 0;
            }

            if (_updates.Any())
            {
                // Replaced rather than cleared, so the list already passed to the published
                // message is left intact.
                _updates = new List<Update>();
                _pathsInUpdates = new HashSet<string>();
            }
        }

        /// <summary>
        /// Cleans up used resources.
        /// </summary>
        /// <param name="disposing">True when manually disposing, false when finalizing.</param>
        protected override void Dispose(bool disposing)
        {
            // Stops the repeating tick so no further Send messages target this actor after it
            // stops.
            _cancelable.Cancel();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Message sent to TagSender to request that it send accumulated updates
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible", Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class Send { }

        /// <summary>
        /// Message sent to TagSender to request that it set the verbosity
        ///   If true, every 1 second it will write to the Console some statistics.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible", Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class SetVerbose
        {
            /// <summary> Sets the verbose. </summary>
            /// <value> True to value. </value>
            public bool Value { get; set; }
            /// <summary>
            /// Initializes a new instance of the <see cref="SetVerbose"/> class.
            /// </summary>
            /// <param name="value">True to value.</param>
            public SetVerbose(bool value)
            {
                Value = value;
            }
        }
    }
}
