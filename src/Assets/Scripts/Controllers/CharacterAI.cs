using System.Collections;
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(CharacterLogic))]
public class CharacterAI : MonoBehaviour
{
    public CharacterLogic characterLogic { get; private set; }
    public ObjectLogic objectLogic { get; private set; }
    public bool mayUseFightPosition;
    public GroundSectionNodeInfo currentPositionInfo;

    public enum RangeWeaponPreferedDistances
    {
        Close,
        Medium,
        Far
    }

    public class GroundSectionNodeInfo
    {
        public int biomeIndex;
        public int subBiomeIndex;
        public int groundSectionIndex;
        public int planeIndex;

        public GroundSectionNodeInfo(int biomeIndex, int subBiomeIndex, int groundSectionIndex, int planeIndex)
        {
            this.biomeIndex = biomeIndex;
            this.subBiomeIndex = subBiomeIndex;
            this.groundSectionIndex = groundSectionIndex;
            this.planeIndex = planeIndex;
        }
    }

    private void Awake()
    {
        characterLogic = GetComponent<CharacterLogic>();
        objectLogic = GetComponent<ObjectLogic>();
    }

    public IEnumerator StartAI(int fixedUpdateOffset)
    {
        yield break;
    }

    public void ReactOnAttack(CharacterLogic attacker)
    {
    }

    public void ReactOnDeath()
    {
    }

    public int GetTargetDistanceScore(GroundSectionNodeInfo target, GroundSectionNodeInfo own)
    {
        return 0;
    }
}
