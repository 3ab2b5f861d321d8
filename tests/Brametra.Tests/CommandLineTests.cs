using System;
using System.IO;

using Brametra.UI.ConsoleApp;
using Xunit;

namespace Brametra.Tests
{
    [Collection("Console")]
    public class CommandLineTests
    {
        internal static string Run(Func<bool> action, out bool result)
        {
            TextWriter stored = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                result = action();
            }
            finally
            {
                Console.SetOut(stored);
            }
            return writer.ToString();
        }

        [Fact]
        public void HelpPrintsUsageAndFilterRemarks()
        {
            CommandLineParser parser = new CommandLineParser();
            bool parsed;
            string output = Run(() => parser.Parse(new[] { "--help" }), out parsed);

            Assert.False(parsed);
            Assert.Contains("Usage: ConsoleApp SOURCE_OPTIONS DESTINATION_OPTIONS", output);
            Assert.Contains("--src_type=VALUE", output);
            Assert.Contains("REMARKS", output);
            Assert.Contains("--filter=\"Sent between 2016-07-31 and 2016-08-04\"", output);
        }
    }
}
