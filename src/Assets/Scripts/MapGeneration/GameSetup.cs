/*
 * Keeps one persistent setup object that holds the world seed. On first creation it writes a
 * random non-negative seed into the input field, and StartGame parses the field, stores the seed
 * and loads GameScene.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameSetup : MonoBehaviour
{

    [SerializeField]
    private TMP_InputField seedInput;
    public static GameSetup instance { get; private set; }
    public long worldSeed { get; private set; }
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Debug.Log("<color=#FFAA00FF>Singleton \"GameSetup\" was instantiated multiple times.</color>");
            Destroy(gameObject);
            return;
        }

        System.Random rnd = new System.Random();
        worldSeed = (long)(rnd.NextDouble() * long.MaxValue);
        seedInput.text = worldSeed.ToString();
    }

    public void StartGame()
    {
        long newSeedValue;
        if (long.TryParse(seedInput.text, out newSeedValue))
        {
            worldSeed = newSeedValue;
            SceneManager.LoadScene("GameScene");
        }
        else
        {
            // Text that is not a valid long, including empty or out-of-range text, clears the
            // field and leaves both the previous seed and the current scene unchanged.
            seedInput.text = "";
        }
    }
}
