// Stand-in for the phone: reads host commands on standard input, one per line, and prints the screen after each.
using System;

namespace Device
{
    public static class Program
    {
        public static int Main()
        {
            var phone = new Phone();
            phone.Start();
            Console.WriteLine(phone.Command("screen"));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                if (line == "quit")
                {
                    break;
                }

                Console.WriteLine("> " + line);
                Console.WriteLine(phone.Command(line));
            }

            // Worker threads the app left running do not keep the phone on.
            Environment.Exit(0);
            return 0;
        }
    }
}
