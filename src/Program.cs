/*
 * Prints one fixed line to the console, ignoring arguments, then exits.
 */
using System;

namespace music
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("йооооу");
        }
    }
}
