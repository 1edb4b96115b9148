/*
 * Entry point that precompiles music for the project directory given as the first command-line
 * argument; other arguments are ignored, and with no arguments nothing runs.
 */
using System;
using System.Linq;

namespace MusicPreCompiler
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Any())
            {
                Console.WriteLine("Precompiling music for: " + args[0]);
                TryGenerateMidis(args[0]);
            }
        }

        private static void TryGenerateMidis(string firstArgument)
        {
            var preCompiler = new PreCompiler();
            preCompiler.GenerateMusic(firstArgument);
        }
    }
}
