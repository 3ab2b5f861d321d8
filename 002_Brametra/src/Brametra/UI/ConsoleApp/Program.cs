using System;

namespace Brametra.UI.ConsoleApp
{
    class Program
    {
        /// <summary>
        /// Brametra command-line program entry point.
        /// </summary>
        /// <param name="args">The command-line arguments.</param>
        static int Main(string[] args)
        {
            // Pipe mode needs exactly three arguments, the first ending in "use_pipes", and the
            // other two are passed on as the pipe names.
            if (args.Length == 3 && args[0].EndsWith("use_pipes"))
            {
                // The console output encoding is saved before switching to UTF-8 and put back once
                // the pipe program returns.
                var encoding_stored = Console.OutputEncoding;
                Console.OutputEncoding = System.Text.Encoding.UTF8;

                var named_pipe_program = new NamedPipeStreamsProgram();
                var ret = named_pipe_program.Main(args[1], args[2]);

                Console.OutputEncoding = encoding_stored;
                return ret;
            }

            // Any other argument shape, including none, goes to the plain command-line program.
            return CommandLineProgram.Main(args);
        }
    }
}
