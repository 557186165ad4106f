using System;
using System.IO;
using Object = UnityEngine.Object;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A run of the game as a player starts it: the example's menu, a seed typed into its field, then the
/// stand-in's frame loop with input set by name. The engine's state is shared, so runs do not overlap.
/// </summary>
public sealed class GameRun : IDisposable
{
    /// <summary>
    /// The original writers are kept, so Dispose can put them back.
    /// </summary>
    readonly TextWriter console = Console.Out;
    readonly TextWriter errors = Console.Error;
    readonly StringWriter log = new StringWriter();

    public GameRun(string seed = "12345")
    {
        // Everything the game prints goes into the log, which feeds Log and the failure message in
        // Dispose.
        Console.SetOut(log);
        Console.SetError(log);
        Scenes.StartGameProgram(0);
        // With a null seed the run stays at the menu.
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
        // At most 1000 frames, so a stuck generation fails the assertion below instead of hanging
        // the test.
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
        // The release matters: without it the value stays set for every later frame.
        EngineLoop.SetInput(input, 0f);
    }

    /// <summary>
    /// The keyboard's jump after the world generation: joins player 0.
    /// </summary>
    public CharacterLogic JoinKeyboardPlayer()
    {
        UntilGenerated();
        // A one-frame press, then 30 frames for the player to be created.
        Hold("Keyboard_ButtonJump", 1f, 1);
        Frames(30);
        return Player(0);
    }

    /// <summary>
    /// A DualShock 4's FrontDown button on the first pad: joins the next player with that pad.
    /// </summary>
    public CharacterLogic JoinPadPlayer(int playerIndex)
    {
        // The reported name decides which mapping the pad in slot 01 uses; the button names below
        // assume a DualShock 4.
        EngineLoop.SetJoystickNames("Wireless Controller");
        Hold("Controller01_DualShock4_ButtonFrontDown", 1f, 1);
        Frames(60);
        return Player(playerIndex);
    }

    public CharacterLogic Player(int index)
    {
        return GameLogic.instance.players[index].GetComponent<CharacterLogic>();
    }

    /// <summary>
    /// Puts an item from its prefab on the character's plane into its hand, as the game gives the starting item.
    /// </summary>
    public static GameObject GiveItem(CharacterLogic character, string prefabPath)
    {
        // Drop first, so the hand is free for the new item.
        if (character.currentHeldItem != null) character.DropItem();
        GameObject item = Object.Instantiate(Resources.Load<GameObject>(prefabPath), character.transform.position, Quaternion.identity);
        item.GetComponent<ObjectLogic>().SetupRandomization();
        // Moved to the holder's plane before pickup, so item and holder share one plane.
        item.GetComponent<ObjectLogic>().TryChangePlane(character.objectLogic.currentPlaneIndex, false);
        character.PickupItem(item.transform);
        return item;
    }

    /// <summary>
    /// Places a Forest enemy as the world generation places one (its AI is not started).
    /// </summary>
    public static CharacterLogic PlaceEnemy(Vector3 position, int plane)
    {
        // Created at the origin and set up there; only then is it moved to the position and plane
        // asked for.
        GameObject enemy = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Character/Forest/Goblin"), Vector3.zero, Quaternion.identity);
        enemy.GetComponent<ObjectLogic>().SetupRandomization();
        enemy.GetComponent<CharacterSetup>().SetupCharacter();
        enemy.transform.position = position;
        enemy.GetComponent<ObjectLogic>().TryChangePlane(plane, false);
        return enemy.GetComponent<CharacterLogic>();
    }

    /// <summary>
    /// Swings the held weapon with the mouse: from pointing up and away to pointing at the side of the target.
    /// </summary>
    public void Swing(float side)
    {
        // Side 1 moves the cursor from (60, 1000) to (1860, 250) over six frames; side -1 mirrors
        // this horizontally.
        EngineLoop.SetMousePosition(new Vector3(960f - side * 900f, 1000f, 0f));
        Frames(3);
        EngineLoop.SetMousePosition(new Vector3(960f + side * 900f, 250f, 0f));
        Frames(3);
    }

    public void Dispose()
    {
        // Output is restored before the assertion, so a failing run does not leave the console
        // redirected.
        Console.SetOut(console);
        Console.SetError(errors);
        // Any exception thrown by a script fails the test, with the captured log as the message.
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
        // Starts with the object's own transform and stops after the root, whose parent is null.
        for (Transform current = gameObject.transform; current != null; current = current.parent) yield return current;
    }
}
