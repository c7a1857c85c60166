/*
 * Writes a console line in a chosen colour and then restores the colour that was set before.
 */
using System;

namespace HolodeckClient.Utils
{
    /// <summary>
    /// Coloured console output, safe to call from any thread.
    /// </summary>
    public static class LSConsole
    {
        private static readonly object consoleLock = new object();

        public static void WriteLine(string message, ConsoleColor color = ConsoleColor.Gray)
        {
            // One shared lock keeps other threads from changing the colour between setting it,
            // writing and restoring it.
            lock (consoleLock)
            {
                ConsoleColor previous = Console.ForegroundColor;
                Console.ForegroundColor = color;
                Console.WriteLine(message);
                Console.ForegroundColor = previous;
            }
        }
    }
}
