// Plays the Android launcher: starts the app (its Application and the activity marked MainLauncher = true)
// on the device stand-in, then hands stdin to the device console, one command a line, until `quit` or the end.
using System;
using DeviceStandIn;

namespace Launcher
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var console = DeviceConsole.Start(typeof(CardsAndroid.Resource).Assembly);
            string line;
            while (!console.Quit && (line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                console.Execute(line);
            }
        }
    }
}
