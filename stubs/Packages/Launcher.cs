// Stand-in for the Launcher of Xamarin.Essentials (whose served netstandard build only throws):
// the OS launcher, which records and prints each address it is asked to open.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static List<Uri> Opened { get; } = new List<Uri>();

        public static Task OpenAsync(Uri uri)
        {
            Opened.Add(uri);
            Console.WriteLine("[launcher] " + uri);
            return Task.CompletedTask;
        }
    }
}
