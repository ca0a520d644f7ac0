/*
 * Starts the program: runs what the command-line option names and returns its exit code, or
 * prints the usage and returns 2.
 */
using System;

namespace MMORPGTycoon2LiveTrainer
{
    static class Program
    {
        static Int32 Main(String[] args)
        {
            String option = args.Length == 1 ? args[0] : null;
            if (option == "--updater-self-test") return UpdaterSelfTest.Run();
            if (option == "--github-check") return UpdaterSelfTest.CheckRemote();
            Console.Error.WriteLine("Usage: trainer.exe --updater-self-test | --github-check");
            return 2;
        }
    }
}
