using System;

// Shapes of the world generation info files in Resources/WorldGenerationInfo, read with JsonUtility.
public class WorldGenerationInfoClasses
{
    // Themes.json: every theme that can be generated.
    [Serializable]
    public class WorldInfo
    {
        public ThemeInfo[] themes;
    }

    [Serializable]
    public class ThemeInfo
    {
        public string name;
        public int biomeAmountMin;
        public int biomeAmountMax;
        public InfoShort[] biomes;
        public string edgeBiomeName;
        public string hexBackgroundColour;
    }

    // A biome, sub-biome, object or character by name with its probability to be chosen.
    [Serializable]
    public class InfoShort
    {
        public string name;
        public int probability;
    }

    [Serializable]
    public class BiomeInfo
    {
        public int subBiomeAmountMin;
        public int subBiomeAmountMax;
        public InfoShort[] subBiomes;
        public string fillerSubBiomeName;
    }

    // An edge biome, which only lists its sub-biomes.
    [Serializable]
    public class LimitedBiomeInfo
    {
        public InfoShort[] subBiomes;
    }

    [Serializable]
    public class SubBiomeInfo
    {
        public string groundName;
        public int maxIncline;
        public int sizeMin;
        public int sizeMax;
        public float spawnProbability;
        public float backgroundSpawnProbability;
        public int maxCharacterAmount;
        public InfoShort[] objects;
        public InfoShort[] characters;
        public InfoShort[] backgroundObjects;
    }

    // An edge or filler sub-biome, whose size and characters the world generation sets.
    [Serializable]
    public class LimitedSubBiomeInfo
    {
        public string groundName;
        public int maxIncline;
        public float spawnProbability;
        public float backgroundSpawnProbability;
        public InfoShort[] objects;
        public InfoShort[] backgroundObjects;
    }
}
