// Stand-in of the phone (console): starts the app, then reads one command per line from stdin and prints the screen after each.
using System;

namespace Melrivik.Device
{
    public static class Program
    {
        public static void Main()
        {
            var phone = new Phone();
            Console.Write(phone.Start());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                    Console.Write("> " + line.Trim() + "\n" + phone.Run(line));
            }
            phone.Stop();
        }
    }
}
