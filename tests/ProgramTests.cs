/*
 * Runs the built SmConsole.dll under dotnet as a child process, writes the given text to its
 * standard input, closes it, and returns the exit code with what it printed to standard output and
 * standard error. Each test checks one way a user starts it: one command with -e, lines typed into
 * the shell, a bad option, and malformed tag lines.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace NationalInstruments.Skyline.SmConsole.Tests
{
    /// <summary>
    /// Runs the built SmConsole as a user does: with -e, with lines piped in, and with a bad option.
    /// </summary>
    public class ProgramTests
    {
        private static async Task<(int ExitCode, string Output, string Error)> RunAsync(string input, params string[] args)
        {
            var startInfo = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // The child's path comes from the test's own output folder, so SmConsole.dll must be
            // built beside the test assembly.
            startInfo.ArgumentList.Add(Path.Combine(System.AppContext.BaseDirectory, "SmConsole.dll"));
            foreach (var arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }

            using var process = Process.Start(startInfo);
            // Both readers start before any input is written, so a child that fills one pipe while
            // the test writes or waits does not block on it.
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEndAsync();
            await process.StandardInput.WriteAsync(input);
            // Closing standard input gives the shell end of input, which it treats as leaving, so
            // a run without quit still ends.
            process.StandardInput.Close();
            // A child still running after 60 seconds is killed, so a hung run cannot hold the test
            // forever.
            if (!process.WaitForExit(60000))
            {
                process.Kill();
            }
            return (process.ExitCode, await output, await error);
        }

        [Fact]
        public async Task ExecRunsOneCommandAndExits()
        {
            var (exitCode, output, _) = await RunAsync(string.Empty, "-e", "tag status");

            Assert.Equal(0, exitCode);
            Assert.Contains("Generator is idle", output);
        }

        [Fact]
        public async Task InteractiveShellRunsLinesUntilQuitOrEndOfInput()
        {
            var (exitCode, output, _) = await RunAsync("help\nhelp tag\ntag status\nquit\ntag status\n");

            Assert.Equal(0, exitCode);
            Assert.Matches(@"tag\s+Perform operations related to the tag service suite", output);
            Assert.Contains("Usage: tag <operation> [operation parameters]", output);
            // Exactly one 'Generator is idle' splits the output into two pieces, so the status
            // after quit never ran.
            Assert.Equal(2, output.Split("Generator is idle").Length);

            (exitCode, output, _) = await RunAsync("tag status\n");

            Assert.Equal(0, exitCode);
            Assert.Contains("Generator is idle", output);
        }

        [Fact]
        public async Task UnknownOptionPrintsParserErrorAndExitsOne()
        {
            var (exitCode, _, error) = await RunAsync(string.Empty, "--bogus");

            Assert.Equal(1, exitCode);
            Assert.Contains("Option 'bogus' is unknown.", error);
        }

        [Fact]
        public async Task TagArgumentErrorsAreReportedWithoutAskingTheCoordinator()
        {
            var (exitCode, output, _) = await RunAsync("tag\ntag start -n 0\ntag -n 2 start\ntag stop now\ntag start -u\n");

            Assert.Equal(0, exitCode);
            Assert.Contains("Error: Operation not specified", output);
            Assert.Contains("Error: '-n' requires a positive integer parameter for the number of tags to generate", output);
            Assert.Contains("Error: '-n' may only be used with operation 'start'", output);
            Assert.Contains("Error: Option 'now' cannot appear here.  No more tokens permitted.", output);
            Assert.Contains("Error: '-u' requires a positive integer parameter for the number of updates per tag to generate", output);
            // Six pieces means five usage hints, one for each of the five bad lines.
            Assert.Equal(6, output.Split("Enter 'help tag' for usage and detailed options").Length);
            // The word Generation is absent, so none of the lines started or stopped generation.
            Assert.DoesNotContain("Generation", output);
        }
    }
}
