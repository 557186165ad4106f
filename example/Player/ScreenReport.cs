/*
 * Prints a text summary at the end of a run. For each theme root it counts ground pieces,
 * characters and other objects below that root. It then prints one line for each player and for
 * each generated enemy, the blood object count, and each player camera's screen rect. If no world
 * exists, it prints a single line and returns.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Prints what a screen would show at the end of a run: the world's themes, the players, the enemies
/// and the player cameras.
/// </summary>
public static class ScreenReport
{
    public static void Print(TextWriter output)
    {
        WorldGeneration world = WorldGeneration.instance;
        if (world == null || world.themeEmpties == null)
        {
            output.WriteLine("No world was generated.");
            return;
        }

        for (int t = 0; t < world.themeEmpties.Length; t++)
        {
            GameObject theme = world.themeEmpties[t];
            if (theme == null) continue;
            int groundPieces = 0;
            int objects = 0;
            int characters = 0;
            // GetComponentsInChildren skips child objects that are inactive themselves, along with
            // everything below them, so hidden pieces are not counted.
            foreach (ObjectLogic objectLogic in theme.GetComponentsInChildren<ObjectLogic>())
            {
                // The ground check comes first, so a ground piece is never counted as a character.
                // Any object with a CharacterLogic is a character, and everything else counts as
                // an object.
                if (objectLogic is GroundObjectLogic) groundPieces++;
                else if (objectLogic.GetComponent<CharacterLogic>() != null) characters++;
                else objects++;
            }
            output.WriteLine("Theme " + t + " " + theme.name + ": background " + world.themeBackgroundColours[t]
                + ", " + groundPieces + " ground pieces, " + objects + " objects, " + characters + " characters");
        }

        GameLogic game = GameLogic.instance;
        for (int p = 0; p < game.players.Length; p++)
        {
            // Empty player slots are skipped.
            if (game.players[p] != null) output.WriteLine(Describe(game.players[p].GetComponent<CharacterLogic>()));
        }
        foreach (CharacterAI enemy in world.generatedCharactersAIs)
        {
            if (enemy != null) output.WriteLine(Describe(enemy.GetComponent<CharacterLogic>()));
        }
        output.WriteLine("Blood objects in the scene: " + PoolingLogic.instance.bloodObjects.Count);
        for (int c = 0; c < game.playerCameras.Length; c++)
        {
            if (game.playerCameras[c] != null) output.WriteLine(game.playerCameras[c].name + ": rect " + game.playerCameras[c].GetComponent<Camera>().rect);
        }
    }

    /// <summary>
    /// The position comes from the movement rigidbody's transform and is printed with two decimals,
    /// so (3.14159, -2) shows as (3.14, -2.00). The ground section is printed as biome/sub
    /// biome/section.
    /// </summary>
    public static string Describe(CharacterLogic character)
    {
        ObjectLogic objectLogic = character.objectLogic;
        Vector3 position = character.movementRigidbody.transform.position;
        return character.name + ": position (" + position.x.ToString("F2") + ", " + position.y.ToString("F2") + "), plane " + objectLogic.currentPlaneIndex
            + ", theme " + objectLogic.currentThemeIndex + ", ground section " + character.currentBiomeIndex + "/" + character.currentSubBiomeIndex + "/" + character.currentGroundSectionIndex
            + ", health " + character.currentHealth + "/" + character.maxHealth
            + ", holds " + (character.currentHeldItem != null ? character.currentHeldItem.name : "nothing");
    }
}
