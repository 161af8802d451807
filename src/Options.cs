using CommandLine;

namespace NationalInstruments.Skyline.SmConsole
{
    /// <summary>
    /// The command line options for the SmConsole assembly.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance",
        "CA1812:AvoidUninstantiatedInternalClasses", Justification =
            "Suppressed to enable code analysis ruleset. Evaluate and potentially fix.")]
    internal class Options
    {
        /// <summary>
        /// Override the node name.
        /// </summary>
        [Option('n', "nodename", Required = false, HelpText = "Override Node Name")]
        public string TargetNodeName { get; set; }

        /// <summary>
        /// A command to execute.
        /// </summary>
        [Option('e', "exec", Required = false, HelpText = "Commmand to execute")]
        public string ExecCommand { get; set; }
    }
}
