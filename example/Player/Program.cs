/*
 * Runs the game without a screen. It reads the seed, frame count and input-file options, opens the
 * menu through Scenes, then types the seed and starts the game. It then steps EngineLoop.RunFrame
 * once per frame. The changes the input file schedules for a frame are applied just before that
 * frame runs. The loop ends after the requested frame count or as soon as the game asks to quit,
 * and the screen report is printed at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Does the host's part of Unity's player: opens the menu, starts the game with a seed, runs the
/// frame loop with the input of a file and prints what a screen would show.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string seed = null;
        int frames = 600;
        string inputFile = null;
        // Options are read as name-value pairs. A final name that has no value after it is
        // ignored, because the loop needs i + 1 in range.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--seed": seed = args[i + 1]; break;
                case "--frames": frames = int.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                case "--input": inputFile = args[i + 1]; break;
                default:
                    Console.Error.WriteLine("usage: Player [--seed TEXT] [--frames N] [--input FILE]");
                    return 2;
            }
        }

        // Unity's Random is seeded with 0 here, so the random state at start is the same on every
        // run, whatever the world seed is.
        Scenes.StartGameProgram(0);
        Console.WriteLine("Seed field: " + Scenes.seedInput.text);
        if (seed != null)
        {
            Scenes.TypeSeedAndStart(seed);
            // An empty field after starting is taken to mean the seed text was refused as
            // non-numeric, and the run ends with exit code 1.
            if (Scenes.seedInput.text == "")
            {
                Console.WriteLine("Seed field: (cleared, '" + seed + "' is not a number)");
                return 1;
            }
        }
        else
        {
            // Without --seed, the text already in the field, as printed above, is submitted
            // unchanged.
            Scenes.TypeSeedAndStart(Scenes.seedInput.text);
        }

        Dictionary<int, List<string[]>> input = inputFile == null ? new Dictionary<int, List<string[]>>() : ReadInput(inputFile);
        int frame = 0;
        // frame is declared outside the loop so the report gives the frames actually run. If a
        // quit is requested during frame 99, frame becomes 100 and the report says "After 100
        // frames".
        for (; frame < frames && !EngineLoop.quitRequested; frame++)
        {
            if (input.TryGetValue(frame, out List<string[]> changes))
            {
                foreach (string[] change in changes) ApplyInput(change[0], change[1]);
            }
            EngineLoop.RunFrame();
        }

        Console.WriteLine();
        Console.WriteLine("After " + frame + " frames" + (EngineLoop.quitRequested ? " (the game quit)" : "") + ":");
        ScreenReport.Print(Console.Out);
        return 0;
    }

    /// <summary>
    /// Reads the input file: one change a line, FRAME NAME VALUE; # starts a comment.
    /// </summary>
    static Dictionary<int, List<string[]>> ReadInput(string file)
    {
        Dictionary<int, List<string[]>> changes = new Dictionary<int, List<string[]>>();
        foreach (string rawLine in File.ReadAllLines(file))
        {
            // Everything after the first # is dropped, and then the surrounding whitespace is
            // trimmed.
            string line = rawLine.Split('#')[0].Trim();
            if (line == "") continue;
            // A null separator splits on whitespace. The limit of 3 keeps spaces inside the value,
            // so "10 joysticks Pad A;Pad B" gives "10", "joysticks" and "Pad A;Pad B".
            string[] parts = line.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
            int frame = int.Parse(parts[0], CultureInfo.InvariantCulture);
            // Several changes for the same frame are kept, and they are applied in file order.
            if (!changes.ContainsKey(frame)) changes[frame] = new List<string[]>();
            changes[frame].Add(new[] { parts[1], parts.Length > 2 ? parts[2] : "" });
        }
        return changes;
    }

    static void ApplyInput(string name, string value)
    {
        switch (name)
        {
            // The value is "x,y", for example "120,45", and z is set to 0.
            case "mouse":
                string[] xy = value.Split(',');
                EngineLoop.SetMousePosition(new Vector3(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), 0f));
                break;
            case "joysticks":
                EngineLoop.SetJoystickNames(value.Split(';'));
                break;
            // Every other name is passed to SetInput as a float. An empty value makes float.Parse
            // throw a FormatException.
            default:
                EngineLoop.SetInput(name, float.Parse(value, CultureInfo.InvariantCulture));
                break;
        }
    }
}
