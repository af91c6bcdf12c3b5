// Entry point: dotnet run --project example -- [--seed N] [--data DIR]; then one command a line.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        // Without --seed, the seed comes from the tick count masked to 16 bits, so it lies between
        // 0 and 65535.
        int seed = Environment.TickCount & 0xFFFF;
        string data = null;
        for (int i = 0; i < args.Length; i++)
        {
            // An unknown option, an option without a value, or a seed that is not a number ends in
            // the usage line and exit code 2.
            if (args[i] == "--seed" && i + 1 < args.Length && int.TryParse(args[i + 1], out seed))
            {
                i++;
            }
            else if (args[i] == "--data" && i + 1 < args.Length)
            {
                data = args[++i];
            }
            else
            {
                Console.Error.WriteLine("usage: Example [--seed N] [--data DIR]");
                return 2;
            }
        }

        using (var host = new Host(seed, data))
        {
            // The first screen is printed before any command is read.
            Console.Write(host.Render());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                // Each trimmed command is echoed before its screen, so the output pairs every
                // screen with its command.
                Console.WriteLine("> " + line.Trim());
                Console.Write(host.Execute(line));
                if (host.QuitRequested)
                {
                    break;
                }
            }
        }
        return 0;
    }
}
