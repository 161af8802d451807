// Stand-in for NationalInstruments.Skyline.AkkaUtilities.ConsoleShell, which no registry serves:
// the attribute and messages by which a console command talks with the shell. It holds only the
// members that SmConsole and the Shell stand-in use.
using System;
using System.Collections.Immutable;

namespace NationalInstruments.Skyline.AkkaUtilities.ConsoleShell
{
    /// <summary>
    /// Marks an actor class as a console command. The class has a static
    /// <c>Factory(IUntypedActorContext)</c> that makes the command's actor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConsoleCommandAttribute : Attribute
    {
        /// <summary>Gets or sets the word that runs the command.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the one-line description that help lists.</summary>
        public string ShortDescription { get; set; }

        /// <summary>Gets or sets a value indicating whether the command answers <see cref="PrintUsage"/>.</summary>
        public bool HasPrintUsage { get; set; }
    }

    /// <summary>
    /// The words that followed the command's name on the line.
    /// </summary>
    public class CommandArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandArgs"/> class.
        /// </summary>
        /// <param name="args">The words after the command's name.</param>
        public CommandArgs(ImmutableArray<string> args)
        {
            Args = args;
        }

        /// <summary>Gets the words after the command's name.</summary>
        public ImmutableArray<string> Args { get; }
    }

    /// <summary>
    /// Asks a command to print its usage.
    /// </summary>
    public class PrintUsage
    {
    }

    /// <summary>
    /// Tells the shell that a command has finished; the shell takes no next line before it.
    /// </summary>
    public class CommandComplete
    {
    }

    /// <summary>
    /// Asks the shell to run one command line and to reply with <see cref="CommandComplete"/> when
    /// it has finished.
    /// </summary>
    public class ProcessConsoleCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessConsoleCommand"/> class.
        /// </summary>
        /// <param name="command">The command line.</param>
        public ProcessConsoleCommand(string command)
        {
            Command = command;
        }

        /// <summary>Gets the command line.</summary>
        public string Command { get; }
    }
}
