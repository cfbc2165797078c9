// The host: does what the Unity player would do for the game's scripts. It registers the layer table,
// the prefabs and the scenes, loads "MainMenu", then plays the commands of a script file (or of
// standard input), one a line, and prints what the game logs. README lists the commands.
using System;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        Host.Setup();
        Host.Start();
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        string line;
        while ((line = input.ReadLine()) != null && !Host.Quit)
        {
            string output = Host.Execute(line);
            if (output != null) Console.WriteLine(output);
        }
        return 0;
    }
}
