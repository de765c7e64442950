// The phone stand-in's start: reads its settings, starts the app and runs typed commands.
using System;
using System.Linq;

namespace GarveVia.Host
{
    public static class Program
    {
        const string Help = "commands: tap N | type N TEXT | link N | swipe left|right N | wait | quit";

        public static int Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string variable = args[i] == "--server" ? "GARVEVIA_SERVER_URL" : args[i] == "--storage" ? "GARVEVIA_STORAGE" : args[i] == "--screen" ? "GARVEVIA_SCREEN" : null;
                if (variable == null) { Console.Error.WriteLine("options: --server URL --storage FOLDER --screen WIDTHxHEIGHT"); return 2; }
                Environment.SetEnvironmentVariable(variable, args[i + 1]);
            }
            int[] screen = (Environment.GetEnvironmentVariable("GARVEVIA_SCREEN") ?? "400x800").Split('x').Select(int.Parse).ToArray();

            Phone phone = new Phone();
            phone.Start(screen[0], screen[1]);
            phone.Wait();
            Console.WriteLine(phone.Screen());
            Console.WriteLine(Help);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    switch (words[0])
                    {
                        case "quit": phone.App.SendSleep(); phone.Wait(); return 0;
                        case "wait": break;
                        case "tap": phone.Tap(int.Parse(words[1])); break;
                        case "type": phone.Type(int.Parse(words[1]), words.Length > 2 ? words[2] : ""); break;
                        case "link": phone.Link(int.Parse(words[1])); break;
                        case "swipe": phone.Swipe(words[1], int.Parse(words[2])); break;
                        default: Console.WriteLine(Help); continue;
                    }
                }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is ArgumentOutOfRangeException || ex is InvalidCastException)
                {
                    Console.WriteLine("no such target: " + line);
                    continue;
                }
                phone.Wait();
                Console.WriteLine(phone.Screen());
            }
            phone.App.SendSleep();
            phone.Wait();
            return 0;
        }
    }
}
