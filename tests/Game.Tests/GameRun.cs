using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A run of the game as a player starts it: the example's menu, a seed typed into its field, then the
/// stand-in's frame loop with input set by name. The engine's state is shared, so runs do not overlap.
/// </summary>
public sealed class GameRun : IDisposable
{
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();

    public GameRun(string seed = "12345")
    {
        Console.SetOut(log);
        Scenes.StartGameProgram(0);
        if (seed != null) Scenes.TypeSeedAndStart(seed);
    }

    /// <summary>
    /// What the game printed so far.
    /// </summary>
    public string Log { get { return log.ToString(); } }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineLoop.RunFrame();
    }

    /// <summary>
    /// Runs frames until the world generation has hidden its progress text.
    /// </summary>
    public void UntilGenerated()
    {
        Frames(1);
        for (int i = 0; i < 1000 && Scenes.progressText.enabled; i++) Frames(1);
        Assert.False(Scenes.progressText.enabled, "the world generation did not finish");
    }

    /// <summary>
    /// Holds a button, key or axis at a value for some frames, then lets it go.
    /// </summary>
    public void Hold(string input, float value, int frames)
    {
        EngineLoop.SetInput(input, value);
        Frames(frames);
        EngineLoop.SetInput(input, 0f);
    }

    /// <summary>
    /// The keyboard's jump after the world generation: joins player 0.
    /// </summary>
    public CharacterLogic JoinKeyboardPlayer()
    {
        UntilGenerated();
        Hold("Keyboard_ButtonJump", 1f, 1);
        Frames(30);
        return Player(0);
    }

    public CharacterLogic Player(int index)
    {
        return GameLogic.instance.players[index].GetComponent<CharacterLogic>();
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Assert.True(EngineLoop.exceptionCount == 0, "scripts threw exceptions:\n" + log);
    }
}

static class Hierarchy
{
    /// <summary>
    /// The object's transform and every transform above it.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<Transform> GetComponentsInParent(this GameObject gameObject)
    {
        for (Transform current = gameObject.transform; current != null; current = current.parent) yield return current;
    }
}
