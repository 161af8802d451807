/*
 * Hosts the tag command in a test actor system, wired as the program wires it, and checks what it
 * prints and publishes. The constructor sends Console.Out to a synchronized string writer before
 * any actor starts and sets the node name before the gateway reads it. Run hands one line to the
 * command and waits for CommandComplete, so commands run one after another as in the shell.
 * AwaitPrinted polls the captured text for output that actors write later, and Dispose restores
 * the process-wide console and node name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Akka.Actor;
using Akka.Event;
using NationalInstruments.Skyline.AkkaUtilities.ConsoleShell;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagIngestionMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SmConsole.Actors;
using Xunit;

namespace NationalInstruments.Skyline.SmConsole.Tests
{
    /// <summary>
    /// Drives the tag command as SmConsoleProgram joins it: the gateway on the actor system, the
    /// coordinator under its module name, and the command made by its Factory.
    /// </summary>
    public class TagGenerationTests : Akka.TestKit.Xunit2.TestKit
    {
        /// <summary>
        /// Matches one sender report line, such as '4 sends / 12 update values / Execute Time = 3
        /// msecs'.
        /// </summary>
        private const string SenderLine = @"\d+ sends / \d+ update values / Execute Time = \d+ msecs";
        private readonly StringWriter _printed = new StringWriter();
        private readonly TextWriter _console;
        /// <summary>
        /// Console.Out and the node name are process-wide, so both are saved here and restored in
        /// Dispose for the tests that follow.
        /// </summary>
        private readonly TextWriter _standardOutput = System.Console.Out;
        private readonly string _nodeName = ManagedServiceBase.NodeName;
        private readonly SkylineGateway _gateway;
        private readonly IActorRef _command;

        public TagGenerationTests()
        {
            // Actors write from their own threads, and Printed reads under a lock on this same
            // wrapper.
            _console = TextWriter.Synchronized(_printed);
            System.Console.SetOut(_console);
            ManagedServiceBase.NodeName = "test-node";
            // The gateway copies the node name when it is made, so every message it publishes
            // carries 'test-node'.
            _gateway = new SkylineGateway(Sys, "SmConsole");
            Sys.ActorOf(Props.Create(() => new TagGeneratorCoordinator()), TagGeneratorCoordinator.ModuleName);
            _command = Sys.ActorOf(Props.Create(() => new CommandHost()));
        }

        private string Printed
        {
            get
            {
                lock (_console)
                {
                    return _printed.ToString();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            System.Console.SetOut(_standardOutput);
            ManagedServiceBase.NodeName = _nodeName;
            _gateway.Dispose();
            base.Dispose(disposing);
        }

        private void Run(string line)
        {
            // The words are those after the command's name, so lines start with the operation; the
            // test actor is the sender and gets the reply.
            _command.Tell(new CommandArgs(line.Split(' ').ToImmutableArray()), TestActor);
            // A command that never completes fails the test here, after the TestKit's default
            // timeout.
            ExpectMsg<CommandComplete>();
        }

        private void AwaitPrinted(string pattern, int count = 1)
        {
            // Polls for up to ten seconds until the pattern matches at least count times; a count
            // of 2 waits for a line to appear again.
            AwaitCondition(() => Regex.Matches(Printed, pattern).Count >= count, TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void StartPublishesEachGeneratorsValuesOnTheBus()
        {
            var bus = CreateTestProbe();
            // The gateway publishes on the EventStream, so this probe sees each batch the
            // generators send.
            Sys.EventStream.Subscribe(bus.Ref, typeof(TagUpdateValuesRoutedMessage));

            Run("start -n 2 -u 3 -i 100 -p pump -s 5");

            Assert.Contains("Success: Generation started", Printed);
            var paths = new HashSet<string>();
            // A batch may hold either tag, so messages are read until both paths have been seen,
            // each within five seconds.
            while (paths.Count < 2)
            {
                var message = bus.ExpectMsg<TagUpdateValuesRoutedMessage>(TimeSpan.FromSeconds(5));
                Assert.Equal("test-node", message.NodeName);
                foreach (var update in message.Updates)
                {
                    paths.Add(update.Path);
                    Assert.Equal(3, update.Updates.Count);
                    Assert.All(update.Updates, value => Assert.Equal(DataType.String, value.Value.Type));
                    Assert.Equal(TimeSpan.FromMilliseconds(1), update.Updates[1].Timestamp - update.Updates[0].Timestamp);
                    Assert.Equal(TimeSpan.FromMilliseconds(1), update.Updates[2].Timestamp - update.Updates[1].Timestamp);
                }
            }
            // With -p pump, -n 2 and -s 5, the paths are expected to be numbered from 5: pump_5
            // and pump_6.
            Assert.Equal(new[] { "pump_5", "pump_6" }, paths.OrderBy(path => path));
        }

        [Fact]
        public void StatusAndStopFollowTheGeneratorState()
        {
            Run("start -n 2 -i 100");
            Run("start");
            Run("status");
            Run("stop");
            Run("status");
            Run("stop");

            // Singleline lets .* cross lines, so this checks that the six replies appear in this
            // order.
            Assert.Matches(
                new Regex(
                    "Success: Generation started.*Error: Already generating tags.*Currently generating with 2 tags.*" +
                    "Success: Generation stopped.*Generator is idle.*Error: Not currently generating tags",
                    RegexOptions.Singleline),
                Printed);
        }

        [Fact]
        public async Task StopLeavesNoGeneratorTimerFiring()
        {
            Run("start -n 2 -i 10");
            // The two generators are resolved as children of the coordinator so that their ends
            // can be watched.
            var generators = (await Task.WhenAll(new[] { "tag_0-1", "tag_1-1" }
                .Select(name => Sys.ActorSelection("/user/TagGeneratorCoordinator/" + name).ResolveOne(TimeSpan.FromSeconds(5)))))
                .ToList();
            var watcher = CreateTestProbe();
            generators.ForEach(generator => watcher.Watch(generator));

            Run("stop");
            // Waits for both Terminated messages before listening, so the check covers only the
            // time after both have stopped.
            watcher.ReceiveN(2);
            var deadLetters = CreateTestProbe();
            Sys.EventStream.Subscribe(deadLetters.Ref, typeof(DeadLetter));

            // Collects dead letters for 500 ms; one addressed to a stopped generator would show a
            // timer still sending to it.
            var letters = deadLetters.ReceiveWhile(TimeSpan.FromMilliseconds(500), message => (DeadLetter)message);
            Assert.DoesNotContain(letters, letter => generators.Contains(letter.Recipient));
        }

        [Fact]
        public void DetectorReportsMatchWhenSendsCatchUpAndBacklogWhileBehind()
        {
            // A delay this long keeps the generator quiet, so the test alone sets the counts.
            Run("start -n 1 -i 100000");
            var detector = Sys.ActorSelection("/user/TagGeneratorCoordinator/GenerateTooFastDetector");
            AwaitPrinted(">>> Sends Match Generates");

            // Five generated against none sent leaves it behind by 5; five sent then evens the
            // counts, so the match line is awaited a second time.
            detector.Tell(new GenerateTooFastDetector.GeneratedUpdateCount(5));
            AwaitPrinted(">>> Sends Behind Generates by 5");
            detector.Tell(new GenerateTooFastDetector.SentUpdateCount(5));
            AwaitPrinted(">>> Sends Match Generates", 2);
        }

        [Fact]
        public async Task VerboseStartTurnsOnTheSendersReportsAndPlainStartTurnsThemOff()
        {
            Run("start -n 2 -u 3 -i 100 -v");
            AwaitPrinted(SenderLine);
            Assert.Contains("Starting Generator for tag 'tag_1'", Printed);
            Run("stop");

            Run("start -n 2 -i 100 -p plain");
            // The sender has taken the start's setting once it answers an Identify sent after it.
            await Sys.ActorSelection("/user/TagGeneratorCoordinator/TagSender").Ask<ActorIdentity>(new Identify(null));
            // Text printed before this point is left out of the check below.
            var seen = Printed.Length;
            // Waits 1.5 seconds, many times the 100 ms interval, so a sender still reporting would
            // print in that time.
            ExpectNoMsg(TimeSpan.FromMilliseconds(1500));

            Assert.DoesNotMatch(SenderLine, Printed.Substring(seen));
        }

        /// <summary>Makes the command through its Factory, as the shell does, and hands it each message.</summary>
        private class CommandHost : ReceiveActor
        {
            public CommandHost()
            {
                // Made through its Factory with this actor's context, as the shell does with its
                // own.
                var command = TagOperationsCommand.Factory(Context);
                // Forward keeps the test actor as the sender, so the command's CommandComplete
                // goes straight to it.
                ReceiveAny(message => command.Forward(message));
            }
        }
    }
}
