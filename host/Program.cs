/*
 * Runs Device.Start, then feeds each console line to Device.Execute until quit or end of input,
 * printing non-empty output with one trailing newline; a FormatException prints its message
 * instead.
 */
using System;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Device.Start();
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                string output;
                try { output = Device.Execute(line); }
                catch (FormatException e) { output = e.Message; }
                if (output.Length > 0) Console.Write(output.EndsWith("\n") ? output : output + "\n");
            }
            return 0;
        }
    }
}
