/*
 * Command-line options for the CommandLineParser library: three switches set dry run versus
 * execution, console output and console detail, and a string picks the products.
 */
using CommandLine;

namespace CleanUpInstallation
{
	public class MyOptions
	{
		[Option('v', "verbose", Required = false, HelpText = "Set console output to verbose messages.")]
		public bool Verbose { get; set; }

		[Option('q', "quiet", Required = false, HelpText = "Write only to log file, do not write output to console.")]
		public bool Quiet { get; set; }

		[Option('x', "execute", Required = false, HelpText = "Execute cleanup. If not given, just write to log and console.")]
		public bool Execute { get; set; }

		/// <summary>
		/// Declared const so it can be an attribute argument.
		/// </summary>
		private const string CleanOptionHelpText = "Package(s) to be cleaned. Options are:\n" +
			"- '-c ucc': Will remove legacy versions <= 7.x.\n" +
			"- '-c current': Will remove versions >= 8.0.0.x up to current version including early access builds.\n" +
			"- '-c gs' will remove GhostScript\n" +
			"- '-c edoc' will remove eDocPrintPro\n" +
			"- '-c current,gs,edoc' will remove the current app, GhostScript and eDocPrintPro\n" +
			"- '-c all': Will remove all products.";

		/// <summary>
		/// Without -c only the current group is cleaned; the value is a comma-separated token list.
		/// </summary>
		[Option('c', "clean", Default = "current", Required = false, HelpText = CleanOptionHelpText)]
		public string? Clean { get; set; }
	}
}
