// Stand-in for Scythe.exe, the installed app, which this project does not hold: it names
// itself and the folder it runs from, then exits.
using System;

internal static class Program
{
    private static void Main()
    {
        Console.WriteLine("Scythe stand-in running from " + AppDomain.CurrentDomain.BaseDirectory);
    }
}
