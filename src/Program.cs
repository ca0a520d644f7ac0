/*
 * Starts the program: runs the job that the command line names and returns its exit code, or
 * prints the usage and returns 2.
 */
using System;

namespace MMORPGTycoon2LiveTrainer
{
    static class Program
    {
        static Int32 Main(String[] args)
        {
            String job = args.Length == 1 ? args[0] : null;
            if (job == "--updater-self-test") return UpdaterSelfTest.Run();
            if (job == "--github-check") return UpdaterSelfTest.CheckRemote();
            Console.Error.WriteLine("Usage: trainer.exe --updater-self-test | --github-check");
            return 2;
        }
    }
}
