// Stand-in for AthermoBase.exe, the games launcher that uninst.exe updates and starts;
// the launcher itself is a host program outside this project.
using System;
using System.IO;

namespace AthermoBase
{
    static class Program
    {
        static void Main()
        {
            Console.WriteLine($"AthermoBase started in {Directory.GetCurrentDirectory()}");
        }
    }
}
