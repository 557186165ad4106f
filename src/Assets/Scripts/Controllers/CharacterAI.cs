using System.Collections;
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(CharacterLogic))]
public class CharacterAI : MonoBehaviour
{
    // Settings.
    private static int    decisionFixedUpdateInterval  = 50;
    private static int    noticeDistance               = 16;
    private static int    keepDistanceSections         = 5;
    private static int[]  rangeWeaponDistanceSections  = { 3, 6, 10 };
    private static float  arrivedDistance              = 0.4f;
    private static float  speedPerDistance             = 2f;
    private static float  maxMoveSpeed                 = 6f;
    private static int    swingRaiseFixedUpdates       = 20;
    private static int    swingStrikeFixedUpdates      = 10;
    private static float  swingRaiseDegrees            = 135f;

    // Components.
    public  CharacterLogic         characterLogic      { get; private set; }
    public  ObjectLogic            objectLogic         { get; private set; }

    // Fight position.
    public  bool                   mayUseFightPosition { get; set; }
    public  GroundSectionNodeInfo  currentPositionInfo { get; private set; }
    private CharacterLogic         target;
    private bool                   isLeftAttacker;
    private bool                   isPositionLeft;
    private int                    fightPlane          = -1;

    // State.
    private bool                   isRunning;
    private int                    fixedUpdateCounter;
    private int                    refusedPlaneChanges;

    /** The distances a ranged weapon's holder keeps to its target. **/
    public enum RangeWeaponPreferedDistances
    {
        Close,
        Medium,
        Far
    }

    /** A ground section on a plane of the character's theme. **/
    public class GroundSectionNodeInfo
    {
        public int biomeIndex         { get; private set; }
        public int subBiomeIndex      { get; private set; }
        public int groundSectionIndex { get; private set; }
        public int planeIndex         { get; private set; }

        /** Constructor. **/
        public GroundSectionNodeInfo(int biomeIndex, int subBiomeIndex, int groundSectionIndex, int planeIndex)
        {
            this.biomeIndex         = biomeIndex;
            this.subBiomeIndex      = subBiomeIndex;
            this.groundSectionIndex = groundSectionIndex;
            this.planeIndex         = planeIndex;
        }

        /** Whether both nodes are the same ground section, on any plane. **/
        public bool IsSameSection(GroundSectionNodeInfo other)
        {
            return biomeIndex == other.biomeIndex && subBiomeIndex == other.subBiomeIndex && groundSectionIndex == other.groundSectionIndex;
        }
    }



    /** Called on game load. **/
    private void Awake()
    {
        characterLogic = GetComponent<CharacterLogic>();
        objectLogic    = GetComponent<ObjectLogic>();
    }

    /** Waits some fixed updates, so that not all characters think on one tick, then runs the AI every fixed update. **/
    public IEnumerator StartAI(int fixedUpdateOffset)
    {
        for (int i = 0; i < fixedUpdateOffset; i++)
        {
            yield return new WaitForFixedUpdate();
        }

        isRunning = true;
        while (isRunning)
        {
            if (fixedUpdateCounter % decisionFixedUpdateInterval == 0)
            {
                Decide();
            }
            Act();

            fixedUpdateCounter++;
            yield return new WaitForFixedUpdate();
        }
    }

    /** Turns on the character that attacked. **/
    public void ReactOnAttack(CharacterLogic attacker)
    {
        if (isRunning && IsLiving(attacker) && attacker != characterLogic)
        {
            ChangeTarget(attacker);
            Decide();
        }
    }

    /** Leaves the target and stops. **/
    public void ReactOnDeath()
    {
        ChangeTarget(null);
        isRunning = false;
    }

    /** The ground sections between two nodes across the sub biomes and biomes of the theme, plus the planes between them. **/
    public int GetTargetDistanceScore(GroundSectionNodeInfo target, GroundSectionNodeInfo own)
    {
        return Mathf.Abs(GetSectionNumber(target) - GetSectionNumber(own)) + Mathf.Abs(target.planeIndex - own.planeIndex);
    }



    /** Chooses the target, the side to attack from and the plane of the fight position. **/
    private void Decide()
    {
        if (!IsLiving(target) || target.objectLogic.currentThemeIndex != objectLogic.currentThemeIndex
            || GetTargetDistanceScore(GetNode(target), GetNode(characterLogic)) > noticeDistance * 2)
        {
            ChangeTarget(null);
        }
        if (target == null)
        {
            ChangeTarget(FindNearestPlayer());
        }
        if (target == null)
        {
            return;
        }

        // Join the side the character stands on.
        bool isLeft = characterLogic.movementRigidbody.transform.position.x < target.movementRigidbody.transform.position.x;
        List<CharacterAI> sideAttackers  = isLeft ? target.leftAttackers  : target.rightAttackers;
        List<CharacterAI> otherAttackers = isLeft ? target.rightAttackers : target.leftAttackers;
        otherAttackers.Remove(this);
        if (!sideAttackers.Contains(this))
        {
            sideAttackers.Add(this);
        }
        isLeftAttacker = isLeft;

        // Choose a plane that no other attacker holds on that side, the nearest to the target's plane.
        int targetPlane = target.objectLogic.currentPlaneIndex;
        bool[] attackerPlanes = isLeftAttacker ? target.leftAttackerPlanes : target.rightAttackerPlanes;
        if (currentPositionInfo != null && currentPositionInfo.planeIndex != targetPlane && !attackerPlanes[targetPlane])
        {
            GiveUpPosition();
        }
        if (currentPositionInfo == null)
        {
            fightPlane = -1;
            for (int p = 0; attackerPlanes != null && p < attackerPlanes.Length; p++)
            {
                if (!attackerPlanes[p] && (fightPlane < 0 || Mathf.Abs(p - targetPlane) < Mathf.Abs(fightPlane - targetPlane)))
                {
                    fightPlane = p;
                }
            }
        }
    }

    /** Moves, aims and attacks toward the target. **/
    private void Act()
    {
        if (!IsLiving(target))
        {
            StandStill();
            return;
        }

        GroundSectionNodeInfo ownNode    = GetNode(characterLogic);
        GroundSectionNodeInfo targetNode = GetNode(target);
        ItemActionWeaponRangeShoot rangeWeapon = characterLogic.currentHeldItem != null ? characterLogic.currentHeldItem.GetComponent<ItemActionWeaponRangeShoot>() : null;
        int side = isLeftAttacker ? -1 : 1;

        // Where to go.
        GroundSectionNodeInfo goalNode;
        bool isFightPosition = false;
        if (rangeWeapon != null)
        {
            goalNode = GetNodeAtDistance(targetNode, side * rangeWeaponDistanceSections[(int)rangeWeapon.preferedAIDistance], targetNode.planeIndex);
        }
        else if (mayUseFightPosition && fightPlane >= 0)
        {
            goalNode = GetNodeAtDistance(targetNode, side, fightPlane);
            isFightPosition = true;
        }
        else
        {
            goalNode = GetNodeAtDistance(targetNode, side * keepDistanceSections, ownNode.planeIndex);
        }

        // Step out on the own side while the plane change has been refused for a while.
        if (refusedPlaneChanges > decisionFixedUpdateInterval)
        {
            goalNode = GetNodeAtDistance(ownNode, side, goalNode.planeIndex);
        }

        // Give up a fight position that was left, take one that was reached.
        if (currentPositionInfo != null && (!isFightPosition || !ownNode.IsSameSection(goalNode) || ownNode.planeIndex != currentPositionInfo.planeIndex || isPositionLeft != isLeftAttacker))
        {
            GiveUpPosition();
        }
        bool[] attackerPlanes = isLeftAttacker ? target.leftAttackerPlanes : target.rightAttackerPlanes;
        if (currentPositionInfo == null && isFightPosition && ownNode.IsSameSection(goalNode) && ownNode.planeIndex == fightPlane && attackerPlanes != null && !attackerPlanes[fightPlane])
        {
            TakePosition(goalNode, attackerPlanes);
        }

        // Move.
        float distance = GetSectionInfo(goalNode).midPoint.x - characterLogic.movementRigidbody.transform.position.x;
        float desiredSpeed = Mathf.Clamp(distance * speedPerDistance, -maxMoveSpeed, maxMoveSpeed);
        float direction = Mathf.Clamp((desiredSpeed - characterLogic.currentVelocity.x) * 0.5f, -1f, 1f);
        if (Mathf.Abs(distance) > arrivedDistance || Mathf.Abs(characterLogic.currentVelocity.x) > 0.5f)
        {
            characterLogic.HorizontalMove(direction);
            characterLogic.AnimateLegs(direction);
        }
        else
        {
            StandStill();
        }

        // Change planes.
        if (ownNode.planeIndex != goalNode.planeIndex)
        {
            characterLogic.VerticalMove(goalNode.planeIndex > ownNode.planeIndex ? 1 : -1);
        }
        else if (!ownNode.IsSameSection(goalNode))
        {
            GroundSectionNodeInfo nextNode = GetNodeAtDistance(ownNode, distance > 0 ? 1 : -1, ownNode.planeIndex);
            if (!nextNode.IsSameSection(goalNode) && GetSectionInfo(nextNode).statePerPlane[ownNode.planeIndex] == WorldGeneration.GroundSectionStates.Full)
            {
                characterLogic.VerticalMove(ownNode.planeIndex < WorldGeneration.instance.planeAmount - 1 ? 1 : -1);
            }
        }
        refusedPlaneChanges = ownNode.planeIndex != goalNode.planeIndex && objectLogic.currentPlaneIndex == ownNode.planeIndex ? refusedPlaneChanges + 1 : 0;

        // Aim and attack.
        Vector2 aimDirection = target.aimTarget.position - characterLogic.armOrigin.position;
        if (rangeWeapon != null)
        {
            characterLogic.armDirection = aimDirection;
            if (ownNode.planeIndex == targetNode.planeIndex)
            {
                characterLogic.TriggerHeldItemAction();
            }
        }
        else if (characterLogic.currentHeldItem != null && currentPositionInfo != null
                 && fixedUpdateCounter % (swingRaiseFixedUpdates + swingStrikeFixedUpdates) < swingRaiseFixedUpdates)
        {
            characterLogic.armDirection = Quaternion.Euler(0, 0, aimDirection.x >= 0 ? swingRaiseDegrees : -swingRaiseDegrees) * aimDirection;
        }
        else
        {
            characterLogic.armDirection = aimDirection;
        }
    }

    /** Takes a fight position next to the target and lets the held item do damage. **/
    private void TakePosition(GroundSectionNodeInfo positionNode, bool[] attackerPlanes)
    {
        currentPositionInfo = positionNode;
        isPositionLeft = isLeftAttacker;
        attackerPlanes[positionNode.planeIndex] = true;
        if (characterLogic.currentHeldItem != null)
        {
            characterLogic.currentHeldItem.GetComponent<ObjectLogic>().mayDoDamage = true;
        }
    }

    /** Gives the fight position up and stops the held item from doing damage. **/
    private void GiveUpPosition()
    {
        if (currentPositionInfo == null)
        {
            return;
        }
        bool[] attackerPlanes = isPositionLeft ? target.leftAttackerPlanes : target.rightAttackerPlanes;
        attackerPlanes[currentPositionInfo.planeIndex] = false;
        currentPositionInfo = null;
        if (characterLogic.currentHeldItem != null)
        {
            characterLogic.currentHeldItem.GetComponent<ObjectLogic>().mayDoDamage = false;
        }
    }

    /** Leaves the old target's attackers and takes a new target. **/
    private void ChangeTarget(CharacterLogic newTarget)
    {
        if (newTarget == target)
        {
            return;
        }
        if (target != null)
        {
            GiveUpPosition();
            target.leftAttackers.Remove(this);
            target.rightAttackers.Remove(this);
        }
        mayUseFightPosition = false;
        fightPlane = -1;
        target = newTarget;
    }

    /** Returns the nearest living player of the theme within the notice distance. **/
    private CharacterLogic FindNearestPlayer()
    {
        CharacterLogic nearestPlayer = null;
        int nearestDistance = noticeDistance + 1;
        foreach (GameObject player in GameLogic.instance.players)
        {
            if (player == null)
            {
                continue;
            }
            CharacterLogic playerLogic = player.GetComponent<CharacterLogic>();
            if (IsLiving(playerLogic) && playerLogic.objectLogic.currentThemeIndex == objectLogic.currentThemeIndex)
            {
                int distance = GetTargetDistanceScore(GetNode(playerLogic), GetNode(characterLogic));
                if (distance < nearestDistance)
                {
                    nearestPlayer = playerLogic;
                    nearestDistance = distance;
                }
            }
        }
        return nearestPlayer;
    }

    /** Lets the walk cycle come to rest, as a player does without input. **/
    private void StandStill()
    {
        if (characterLogic.resetWalkcycleSoftCoroutine == null)
        {
            characterLogic.resetWalkcycleSoftCoroutine = characterLogic.StartCoroutine(characterLogic.ResetWalkcycleSoft());
        }
        if (characterLogic.resetWalkcycleHardCoroutine == null)
        {
            characterLogic.resetWalkcycleHardCoroutine = characterLogic.StartCoroutine(characterLogic.ResetWalkcycleHard());
        }
    }

    /** Whether a character can be attacked. **/
    private static bool IsLiving(CharacterLogic character)
    {
        return character != null && character.enabled && character.currentHealth > 0;
    }

    /** The node a character stands on. **/
    private static GroundSectionNodeInfo GetNode(CharacterLogic character)
    {
        return new GroundSectionNodeInfo(character.currentBiomeIndex, character.currentSubBiomeIndex, character.currentGroundSectionIndex, character.objectLogic.currentPlaneIndex);
    }

    /** The ground section info of a node in the own theme. **/
    private WorldGeneration.GroundSectionInfo GetSectionInfo(GroundSectionNodeInfo node)
    {
        return WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][node.biomeIndex][node.subBiomeIndex][node.groundSectionIndex];
    }

    /** The ground sections a character can stand in, in the order of the theme, as nodes on a plane. Sections without width are left out. **/
    private IEnumerable<GroundSectionNodeInfo> GetStandableNodes(int planeIndex)
    {
        List<List<List<WorldGeneration.GroundSectionInfo>>> theme = WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex];
        for (int b = 0; b < theme.Count; b++)
        {
            for (int s = 0; s < theme[b].Count; s++)
            {
                for (int g = 0; g < theme[b][s].Count; g++)
                {
                    if (theme[b][s][g].endPoint.x > theme[b][s][g].startPoint.x)
                    {
                        yield return new GroundSectionNodeInfo(b, s, g, planeIndex);
                    }
                }
            }
        }
    }

    /** The position of a node's ground section counted from the start of the theme, over the sections a character can stand in. **/
    private int GetSectionNumber(GroundSectionNodeInfo node)
    {
        float startX = GetSectionInfo(node).startPoint.x;
        int sectionNumber = 0;
        foreach (GroundSectionNodeInfo standableNode in GetStandableNodes(node.planeIndex))
        {
            if (GetSectionInfo(standableNode).startPoint.x >= startX)
            {
                break;
            }
            sectionNumber++;
        }
        return sectionNumber;
    }

    /** The node some ground sections a character can stand in before or after a node across sub biomes and biomes, kept inside the theme. **/
    private GroundSectionNodeInfo GetNodeAtDistance(GroundSectionNodeInfo node, int sections, int planeIndex)
    {
        int sectionNumber = GetSectionNumber(node) + sections;
        GroundSectionNodeInfo nodeAtDistance = null;
        foreach (GroundSectionNodeInfo standableNode in GetStandableNodes(planeIndex))
        {
            nodeAtDistance = standableNode;
            if (sectionNumber-- <= 0)
            {
                break;
            }
        }
        return nodeAtDistance;
    }
}
