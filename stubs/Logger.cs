// Stand-in for the logging client library: writes every line to standard output with its level
// and source.
using System;

namespace Logger
{
    public class LoggerClient
    {
        public static readonly LoggerClient Log = new LoggerClient();

        private static readonly object sync = new object();

        public void LogInformation(string source, params string[] lines)
        {
            Write("Information", source, lines);
        }

        public void LogError(string source, params string[] lines)
        {
            Write("Error", source, lines);
        }

        private static void Write(string level, string source, string[] lines)
        {
            lock (sync)
            {
                foreach (string line in lines)
                {
                    Console.WriteLine(level + " [" + source + "] " + line);
                }
                Console.Out.Flush();
            }
        }
    }
}
