// Stand-in for the maker's separate updater, which the program starts as LiveUpdate.exe with
// -name "<app>" -ver <version> -lang <language> -classname "<window class>" [-active].
// It updates nothing: it only reports the arguments it was given.
using System;

namespace LiveUpdate
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("LiveUpdate started with {0} argument(s):", args.Length);
            foreach (string arg in args)
            {
                Console.WriteLine(arg);
            }
            return 0;
        }
    }
}
