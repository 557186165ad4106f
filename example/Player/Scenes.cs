using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Builds the game's two scenes, as Unity's scene files would: Unity scenes are engine files and are
/// not part of the project, so the host builds their objects here and registers them with the engine.
/// </summary>
public static class Scenes
{
    public const string menuScene = "MenuScene";
    public const string gameScene = "GameScene";

    /// <summary>
    /// The menu's seed field, where a player types the world seed.
    /// </summary>
    public static TMP_InputField seedInput { get; private set; }

    /// <summary>
    /// The game scene's text that shows the world generation's progress.
    /// </summary>
    public static TMP_Text progressText { get; private set; }

    public static void Register()
    {
        EngineLoop.RegisterScene(menuScene, BuildMenuScene);
        EngineLoop.RegisterScene(gameScene, BuildGameScene);
    }

    /// <summary>
    /// Starts afresh and opens the menu, as a new run of the game does.
    /// </summary>
    public static void StartGameProgram(int randomSeed)
    {
        EngineLoop.Reset();
        Random.InitState(randomSeed);
        Register();
        SceneManager.LoadScene(menuScene);
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// Types a text into the seed field and clicks the start button.
    /// </summary>
    public static void TypeSeedAndStart(string text)
    {
        seedInput.text = text;
        GameSetup.instance.StartGame();
    }

    static void BuildMenuScene()
    {
        seedInput = new GameObject("SeedInput").AddComponent<TMP_InputField>();
        AddInactive<GameSetup>("GameSetup", "seedInput", seedInput);
    }

    static void BuildGameScene()
    {
        new GameObject("GameLogic").AddComponent<GameLogic>();
        progressText = new GameObject("ProgressText").AddComponent<TextMeshProUGUI>();
        AddInactive<WorldGeneration>("WorldGeneration", "tempProgressText", progressText);
        new GameObject("PoolingLogic").AddComponent<PoolingLogic>();
    }

    /// <summary>
    /// Adds a script whose serialized field the scene sets before its Awake, as a loaded scene does.
    /// </summary>
    static void AddInactive<T>(string objectName, string fieldName, object value) where T : MonoBehaviour
    {
        GameObject gameObject = new GameObject(objectName);
        gameObject.SetActive(false);
        T script = gameObject.AddComponent<T>();
        typeof(T).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(script, value);
        gameObject.SetActive(true);
    }
}
