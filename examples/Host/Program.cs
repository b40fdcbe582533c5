/*
 * Does the engine's part for the toolbox: builds the objects that its prefabs would hold out of
 * the project's classes, registers the menu prefabs with Addressables, wakes the toolbox as a
 * scene load would, and runs the frame loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Galnefen;
using Galnefen.SaveSystem;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Start and Main are the two entry points: Start assembles and wakes a toolbox and can be called
/// alone, while Main calls it once, then steps frames until the toolbox reports isReady, prints
/// what it made and keeps stepping until its frame budget runs out or a quit is requested.
/// </summary>
public static class ToolboxHost
{
    /// <summary>Starts a fresh world with a keyboard and mouse, and wakes a toolbox built from its prefabs.</summary>
    public static GalnefenToolbox Start()
    {
        // Engine.Reset runs before any device, registration or object below, so everything this
        // method creates comes after it.
        Engine.Reset();
        InputSystem.AddDevice<Keyboard>();
        InputSystem.AddDevice<Mouse>();

        // Each menu is registered under the same string its AssetReference is later built with
        // (here "ErrorMenu" and new AssetReferenceErrorMenu("ErrorMenu")), so renaming an address
        // means changing both strings.
        Register("ErrorMenu", BuildErrorMenu());
        Register("AlertMenu", BuildAlertMenu());
        Register("SettingsMenu", BuildSettingsMenu());
        Register("PauseMenu", BuildPauseMenu());
        Register("ReportMenu", BuildReportMenu());

        // Every field of the toolbox is assigned before Engine.Wake at the end, so whatever runs
        // during that wake-up already sees them set.
        var toolbox = new GameObject("GalnefenToolbox").AddComponent<GalnefenToolbox>();
        // VoGame.None is the only member of VoGame, and VoSaveSystem names its save folders by
        // game.ToString().
        toolbox.game = VoGame.None;
        toolbox.errorManagerPrefab = new GameObject("ErrorManager").AddComponent<ErrorController>();
        toolbox.errorManagerPrefab.errorMenuReference = new AssetReferenceErrorMenu("ErrorMenu");
        toolbox.platformManagerPrefab = new GameObject("PlatformManager").AddComponent<PlatformController>();
        toolbox.inputManagerPrefab = BuildInput();
        toolbox.textManagerPrefab = BuildText();
        toolbox.settingsPrefab = new GameObject("SettingsManager").AddComponent<SettingsController>();
        toolbox.alertMenuReference = new AssetReferenceAlertMenu("AlertMenu");
        toolbox.settingsMenuReference = new AssetReferenceSettingsMenu("SettingsMenu");
        toolbox.pauseMenuReference = new AssetReferencePauseMenu("PauseMenu");
        toolbox.reportMenuReference = new AssetReferenceReportMenu("ReportMenu");

        Engine.Wake(toolbox.gameObject);
        return toolbox;
    }

    public static int Main(string[] args)
    {
        // The optional first argument is read with int.Parse, so a non-numeric one throws
        // FormatException; with no argument the cap is 600 frames, and it bounds both the
        // readiness wait and the loop below.
        int maxFrames = args.Length > 0 ? int.Parse(args[0]) : 600;
        var toolbox = Start();
        // If isReady has not turned true within maxFrames, the host exits with code 1 and skips
        // the report and the loop.
        if (!Engine.RunUntil(() => toolbox.isReady, maxFrames))
        {
            Console.WriteLine("The toolbox did not become ready");
            return 1;
        }

        Console.WriteLine($"Toolbox ready after {Time.frameCount} frames");
        foreach (Component manager in new Component[] { toolbox.errorManager, toolbox.platform, toolbox.input, toolbox.text, toolbox.settings })
            Console.WriteLine($"  {manager.name}: {manager.GetType().Name}");
        Console.WriteLine($"  Save system for {toolbox.game} under {Application.persistentDataPath}");
        // state is set by SettingsController.Start from the newest settings save or else from
        // DefaultSettings.json.
        Console.WriteLine($"  Settings categories: {string.Join(", ", toolbox.settings.state.GetAllObjectKeys<SettingsState>())}");

        // The loop starts from the current frame count, so the budget counts the frames already
        // used: ready at frame 40 with the default 600 leaves 560 more steps.
        for (int frame = Time.frameCount; frame < maxFrames && !Application.isQuitRequested; frame++)
        {
            Engine.Step();
            // Sleeping 16 ms per step paces the loop at roughly 60 steps a second, so 600 frames
            // take about ten seconds plus the time spent in each step.
            Thread.Sleep(16);
        }
        // Both a quit request and an exhausted budget end with exit code 0.
        Console.WriteLine(Application.isQuitRequested ? "Quit requested" : $"Stopped after {Time.frameCount} frames");
        return 0;
    }

    /// <summary>
    /// Addressable prefabs get their address set to the key they are registered under, as a loaded
    /// asset would carry it; ErrorDisplayController is a plain MonoBehaviour, so the error menu is
    /// registered with no address set.
    /// </summary>
    static void Register(string address, MonoBehaviour prefab)
    {
        if (prefab is Galnefen.AssetManagement.AddressableMonoBehaviour addressable)
            addressable.address = address;
        Addressables.Register(address, prefab);
    }

    static T Root<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    /// <summary>
    /// Parenting each child under the given component's transform rebuilds the hierarchy a prefab
    /// would have.
    /// </summary>
    static T Add<T>(Component parent, string name) where T : Component
    {
        var child = Root<T>(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>
    /// AddComponent on the still-active object runs OnEnable, so an OpenCloseView briefly reports
    /// isClosed false; SetActive(false) then runs OnDisable and sets it back to true, so each view
    /// built here starts closed and its Close does nothing until Open is called.
    /// </summary>
    static T Hidden<T>(Component parent, string name) where T : Component
    {
        var child = Add<T>(parent, name);
        child.gameObject.SetActive(false);
        return child;
    }

    /// <summary>
    /// The parent and the group are passed separately: the alert menu uses its option group for
    /// both, while settings headers are both placed and grouped under the headers group.
    /// </summary>
    static ToggleButton Button(Component parent, string name, ToggleButtonGroup group)
    {
        var button = Add<ToggleButton>(parent, name);
        button.group = group;
        return button;
    }

    /// <summary>
    /// The actions are read from StreamingAssets, so a missing GalnefenInput.inputactions makes
    /// File.ReadAllText throw and Start fails; GalnefenInput looks its cancelAction, "UI/Cancel" by
    /// default, up in this asset.
    /// </summary>
    static GalnefenInput BuildInput()
    {
        var input = Root<GalnefenInput>("InputManager");
        input.playerInput = input.gameObject.AddComponent<PlayerInput>();
        input.playerInput.actions = InputActionAsset.FromJson(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "GalnefenInput.inputactions")));
        return input;
    }

    /// <summary>
    /// Each field gets an empty array or list, or a blank glyph map, rather than being left null.
    /// </summary>
    static TextController BuildText()
    {
        var text = Root<TextController>("TextManager");
        text.replacementData = new StringReplacementData[0];
        text.controllerGlyphs = new System.Collections.Generic.List<ControllerGlyphMap>();
        text.keyboardGlyphs = ScriptableObject.CreateInstance<ControllerGlyphMap>();
        text.fallbackGlyphs = ScriptableObject.CreateInstance<ControllerGlyphMap>();
        return text;
    }

    /// <summary>
    /// Unlike the other menus, nothing here is hidden.
    /// </summary>
    static ErrorDisplayController BuildErrorMenu()
    {
        var menu = Root<ErrorDisplayController>("ErrorMenu");
        menu.messageText = Add<TMP_Text>(menu, "Message");
        menu.logsText = Add<TMP_Text>(menu, "Logs");
        menu.debugInfoText = Add<TMP_Text>(menu, "DebugInfo");
        menu.systemInfoText = Add<TMP_Text>(menu, "SystemInfo");
        menu.sendButton = Add<ToggleButton>(menu, "Send");
        return menu;
    }

    static AlertMenuController BuildAlertMenu()
    {
        var menu = Root<AlertMenuController>("AlertMenu");
        menu.view = Hidden<OpenCloseView>(menu, "View");
        menu.headerText = Add<TMP_Text>(menu.view, "Header");
        menu.contentText = Add<TMP_Text>(menu.view, "Content");
        menu.optionGroup = Add<ToggleButtonGroup>(menu.view, "Options");
        // Three option buttons cap PromptOptions at three shown options; PromptConfirm passes two,
        // so the third button is deactivated, and optionTexts[i] is the label under
        // optionButtons[i], keeping the two arrays aligned.
        menu.optionButtons = Enumerable.Range(0, 3).Select(i => Button(menu.optionGroup, "Option" + i, menu.optionGroup)).ToArray();
        menu.optionTexts = menu.optionButtons.Select(b => Add<TMP_Text>(b, "Label")).ToArray();
        return menu;
    }

    static SettingsMenuController BuildSettingsMenu()
    {
        var menu = Root<SettingsMenuController>("SettingsMenu");
        var view = menu.view = Hidden<SettingsMenuView>(menu, "View");
        view.categoryHeadersGroup = Add<ToggleButtonGroup>(view, "Headers");
        // Two categories, "audio" and "display", each with two option keys; "audio" comes first,
        // so it is the one OnOpenStart opens.
        view.categories = new[] { ("audio", new[] { "masterVolume", "musicVolume" }), ("display", new[] { "displayMode", "vSync" }) }
            .Select(c => BuildCategory(view, c.Item1, c.Item2)).ToArray();
        // Apply, Cancel and Defaults share this holder, which SettingsMenuView.OpenCategory
        // activates only for a category whose showApplyOptions is true.
        view.applyOptions = Add<Transform>(view, "ApplyOptions").gameObject;
        view.applyButton = Add<ToggleButton>(view.applyOptions.transform, "Apply");
        view.cancelButton = Add<ToggleButton>(view.applyOptions.transform, "Cancel");
        view.defaultsButton = Add<ToggleButton>(view.applyOptions.transform, "Defaults");
        // Close sits directly under the view rather than in the apply holder, so it stays visible
        // whichever category is open.
        view.closeButton = Add<ToggleButton>(view, "Close");
        menu.tabsToHideOnSwitch = new ToggleButton[0];
        return menu;
    }

    static SettingsCategoryView BuildCategory(SettingsMenuView view, string key, string[] optionKeys)
    {
        // Each category starts hidden, and its header button goes into the headers group, whose
        // confirm SettingsMenuView wires to SwitchCategory.
        var category = Hidden<SettingsCategoryView>(view, key);
        category.categoryKey = key;
        category.headerToggle = Button(view.categoryHeadersGroup, key + "Header", view.categoryHeadersGroup);
        category.optionGroup = Add<ToggleButtonGroup>(category, "Options");
        foreach (var optionKey in optionKeys)
        {
            var option = Add<SettingsOptionView>(category.optionGroup, optionKey);
            option.key = optionKey;
            // Every option gets its own Value label under the category's option group.
            option.valueText = Add<TMP_Text>(option, "Value");
        }
        return category;
    }

    static PauseMenuController BuildPauseMenu()
    {
        var menu = Root<PauseMenuController>("PauseMenu");
        menu.view = Hidden<OpenCloseView>(menu, "View");
        menu.resumeButton = Add<ToggleButton>(menu.view, "Resume");
        return menu;
    }

    static ReportMenuController BuildReportMenu()
    {
        var menu = Root<ReportMenuController>("ReportMenu");
        var view = menu.view = Hidden<ReportMenuView>(menu, "View");
        view.inputText = Add<TMP_InputField>(view, "Notes");
        view.inputText.textComponent = Add<TMP_Text>(view.inputText, "Text");
        // Only the notes field is capped, at 2000 characters; the name field keeps
        // TMP_InputField's default limit of 0, which means no limit.
        view.inputText.characterLimit = 2000;
        view.nameText = Add<TMP_InputField>(view, "Name");
        view.nameText.textComponent = Add<TMP_Text>(view.nameText, "Text");
        view.headerText = Add<TMP_Text>(view, "Header");
        view.characterLimitText = Add<TMP_Text>(view, "CharacterLimit");
        view.placeholderText = Add<TMP_Text>(view, "Placeholder");
        view.buttonContainer = Add<Transform>(view, "Buttons").gameObject;
        view.sendButton = Add<ToggleButton>(view.buttonContainer.transform, "Send");
        view.cancelButton = Add<ToggleButton>(view.buttonContainer.transform, "Cancel");
        // Progress and Complete are separate holders from the Send/Cancel buttons, each with its
        // own children.
        view.progressContainer = Add<Transform>(view, "Progress").gameObject;
        view.progressPie = Add<Image>(view.progressContainer.transform, "Pie");
        view.completeContainer = Add<Transform>(view, "Complete").gameObject;
        view.reportResultText = Add<TMP_Text>(view.completeContainer.transform, "Result");
        view.continueButton = Add<ToggleButton>(view.completeContainer.transform, "Continue");
        return menu;
    }
}
