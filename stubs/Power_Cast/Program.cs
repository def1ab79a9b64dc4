// Stand-in for the Power Cast program, which can't be had here: it prints its version and exits.
using System;
using System.Diagnostics;
using System.Reflection;

namespace Power_Cast
{
    internal class Program
    {
        static void Main()
        {
            Console.WriteLine("Power_Cast " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion);
        }
    }
}
