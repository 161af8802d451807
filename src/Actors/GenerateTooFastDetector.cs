using System.Diagnostics.CodeAnalysis;
using Akka.Actor;
using NationalInstruments.Skyline.MessageBus;
using Console = NationalInstruments.Skyline.MessageBus.Console;

namespace NationalInstruments.Skyline.SmConsole.Actors
{
    /// <summary>
    /// Finds situations where tag tester equipment is generating too fast.
    /// </summary>
    public class GenerateTooFastDetector : ReceiveActor
    {
        private readonly ICancelable _cancelable;
        private int _totalUpdatesGenerated;
        private int _totalUpdatesSent;
        private int _lastTotalUpdatesGenerated;
        private int _lastTotalUpdatesSent;
        /// <summary>
        /// Remembers that "match" was already printed, so it is printed once per return to zero
        /// backlog, not every second.
        /// </summary>
        private bool _lastUpdateZero;
        private bool _generating;

        /// <summary>
        /// Initializes a new instance of the <see cref="GenerateTooFastDetector"/> class.
        /// </summary>
        public GenerateTooFastDetector()
        {
            ClearValues();
            // Checks the counts once a second, starting one second after creation. The handle is
            // kept so PostStop can cancel the timer.
            _cancelable = Context.System.Scheduler.ScheduleTellRepeatedlyCancelable(
                1000, 
                1000, 
                Self, 
                new CheckUpdateCounts(),
                Self);
            Receive<StartGenerating>(m =>
            {
                // Counts start again at each run, so a backlog left from a stopped run is not
                // reported against the new one.
                ClearValues();
                _generating = true;
            });
            // Counts are not cleared on stop, so later sent counts can still shrink a backlog left
            // at the stop.
            Receive<StopGenerating>(m => { _generating = false; });
            Receive<GeneratedUpdateCount>(m => Handle(m));
            Receive<SentUpdateCount>(m => Handle(m));
            Receive<CheckUpdateCounts>(m => HandleCheckUpdateCounts());
        }

        /// <summary>
        /// Expected to be sent by the tag generator to indicate how many updates it has generated.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class GeneratedUpdateCount
        {
            public int Count { get; set; }
            public GeneratedUpdateCount(int count)
            {
                Count = count;
            }
        }

        /// <summary>
        /// Expected to be sent by the tag sender to indicate how many updates it has sent.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class SentUpdateCount
        {
            public int Count { get; set; }
            public SentUpdateCount(int count)
            {
                Count = count;
            }
        }

        /// <summary>
        /// Sent to this actor to cause it to check if tag generator is too fast.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class CheckUpdateCounts
        {
        }

        /// <summary>
        /// Sent to this actor to indicate the tag generator has started generating tags.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class StartGenerating
        {
        }

        /// <summary>
        /// Sent to this actor to indicate the tag generator has stopped generating tags.
        /// </summary>
        [SuppressMessage("Design", "CA1034:Nested types should not be visible",
            Justification = "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
        public class StopGenerating
        {
        }

        private void ClearValues()
        {
            _totalUpdatesGenerated = 0;
            _totalUpdatesSent = 0;
            _lastTotalUpdatesGenerated = 0;
            _lastTotalUpdatesSent = 0;
        }

        /// <inheritdoc/>
        protected override void PostStop()
        {
            _cancelable.Cancel();
        }

        /// <summary>
        /// Handles the generated update count.
        /// </summary>
        /// <param name="message">The message.</param>
        private void Handle(GeneratedUpdateCount message)
        {
            _totalUpdatesGenerated += message.Count;
        }

        /// <summary>
        /// Handles the sent update count.
        /// </summary>
        /// <param name="message">The message.</param>
        private void Handle(SentUpdateCount message)
        {
            _totalUpdatesSent += message.Count;
        }

        /// <summary>
        /// Handles the check update counts.
        /// </summary>
        private void HandleCheckUpdateCounts()
        {
            // Totals accumulate across a whole run. For example, 5000 generated and 4200 sent
            // gives 800 behind.
            int numberBehind = _totalUpdatesGenerated - _totalUpdatesSent;

            // "Match" is reported only while generating; a backlog is reported whether or not
            // generation is running.
            if (_generating && !_lastUpdateZero && numberBehind == 0)
            {
                Console.WriteLine(">>> Sends Match Generates");
                _lastUpdateZero = true;
            }
            // Only log periodically when we are behind.
            if (numberBehind > 0)
            {
                // These snapshots are written here but not read outside this message.
                _lastTotalUpdatesGenerated = _totalUpdatesGenerated;
                _lastTotalUpdatesSent = _totalUpdatesSent;

                Console.WriteLine(">>> Sends Behind Generates by {0}", (_lastTotalUpdatesGenerated - _lastTotalUpdatesSent));
                _lastUpdateZero = false;
            }
        }
    }
}
