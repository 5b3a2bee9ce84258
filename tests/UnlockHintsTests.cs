/*
 * Drives UnlockHintsPlugin through simulated frames and checks both the overlay it builds and the
 * settings it registers. The constructor clears every static list the engine and game classes
 * keep. It then builds one local player: a Commando body with one owned and one locked skill
 * variant, two skins under body index 0, and a master that links the body to a profile. Each test
 * loads the plugin with a freshly written config file and runs frames with Tab held or released.
 * It reads the result back through Root, Panel, Texts, Shown and IconShown, which find the single
 * Canvas and the rows parented to its first child.
 */
using RiskOfOptions;
using RoR2;
using RoR2.Skills;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnlockHints;
using Xunit;

// the stand-ins keep static state: one test at a time, each from a clean state
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class UnlockHintsTests
{
    /// <summary>
    /// This must match the path BaseUnityPlugin reads, BepInEx/config/ then the plugin GUID then
    /// .cfg; the icon test looks up the same GUID, local.unlockhints.
    /// </summary>
    private const string ConfigPath = "BepInEx/config/local.unlockhints.cfg";
    /// <summary>
    /// This is the locked skill's hint with its first line and every tag removed, which the tests
    /// expect the overlay to print: "&lt;style=cSub&gt;Requires the Commando.&lt;/style&gt;\nBeat a
    /// stage in &lt;color=red&gt;under 5 minutes&lt;/color&gt;." becomes this text.
    /// </summary>
    private const string Hint = "Beat a stage in under 5 minutes.";
    /// <summary>
    /// It is not granted in the constructor, so Phase Round is the only locked skill until
    /// PanelRules grants it.
    /// </summary>
    private readonly UnlockableDef lockedDef = new UnlockableDef
    {
        getHowToUnlockString = () => "<style=cSub>Requires the Commando.</style>\nBeat a stage in <color=red>under 5 minutes</color>."
    };
    /// <summary>
    /// The tests compare the shown icon with this sprite's texture by reference, through
    /// Assert.Same.
    /// </summary>
    private readonly Sprite lockedIcon = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
    private readonly UserProfile profile = new UserProfile();
    private readonly CharacterMaster master;

    public UnlockHintsTests()
    {
        // Destroying every GameObject also drops their children and components from the live list,
        // so Root's Single() sees only this test's canvas.
        foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>()) Object.Destroy(go);
        Input.HeldKeys.Clear();
        // Each new controller's Awake adds it here, so after clearing, the list holds only the
        // masters this test creates.
        PlayerCharacterMasterController.instances.Clear();
        LocalUserManager.localUsers.Clear();
        SkinCatalog.skinsByBody.Clear();
        Language.strings.Clear();
        ModSettingsManager.Options.Clear();
        ModSettingsManager.Icons.Clear();

        Language.strings["COMMANDO_BODY_NAME"] = "Commando";
        Language.strings["SKILL_PHASE"] = "<style=cIsDamage>Phase Round</style>";
        Language.strings["SKIN_ALT"] = "Tundra";
        // Granted at once, so the Double Tap variant and the default skin count as owned.
        UnlockableDef unlockedDef = new UnlockableDef();
        profile.GrantUnlockable(unlockedDef);

        GameObject body = new GameObject("CommandoBody", typeof(CharacterBody), typeof(GenericSkill));
        body.GetComponent<CharacterBody>().baseNameToken = "COMMANDO_BODY_NAME";
        body.GetComponent<GenericSkill>().skillFamily = new SkillFamily
        {
            variants = new[]
            {
                new SkillFamily.Variant { skillDef = new SkillDef { skillNameToken = "SKILL_TAP" }, unlockableDef = unlockedDef },
                new SkillFamily.Variant { skillDef = new SkillDef { skillNameToken = "SKILL_PHASE", icon = lockedIcon }, unlockableDef = lockedDef }
            }
        };
        // default(BodyIndex) is 0, the value the body's bodyIndex field holds when left unset, so
        // this body's skin lookup finds these two skins.
        SkinCatalog.skinsByBody[default(BodyIndex)] = new[]
        {
            new SkinDef { nameToken = "SKIN_DEFAULT", unlockableDef = unlockedDef },
            new SkinDef { nameToken = "SKIN_ALT", unlockableDef = new UnlockableDef { getHowToUnlockString = () => "<b>Requires</b> nothing\nWin a run." } }
        };
        // Adding PlayerCharacterMasterController sends its Awake, which enters it in the static
        // instances list.
        master = new GameObject("PlayerMaster", typeof(CharacterMaster), typeof(PlayerCharacterMasterController)).GetComponent<CharacterMaster>();
        master.bodyInstanceObject = body;
        LocalUserManager.localUsers.Add(new LocalUser { userProfile = profile, cachedMasterController = master.GetComponent<PlayerCharacterMasterController>() });
    }

    /// <summary>
    /// Single() fails the test if the plugin made no canvas or more than one.
    /// </summary>
    private static GameObject Root => Resources.FindObjectsOfTypeAll<Canvas>().Single().gameObject;
    private static RectTransform Panel => (RectTransform)Root.transform.GetChild(0);
    /// <summary>
    /// Rows come in creation order, because the live list is filled as objects are made; they are
    /// not read in child order.
    /// </summary>
    private static TMP_Text[] Texts => Resources.FindObjectsOfTypeAll<TMP_Text>().Where(t => t.transform.parent == Panel).ToArray();
    private static string[] Shown => Texts.Select(t => t.text).ToArray();
    /// <summary>
    /// Exactly one RawImage may exist; a null texture means no icon is shown.
    /// </summary>
    private static Texture2D IconShown => Resources.FindObjectsOfTypeAll<RawImage>().Single().texture;

    // as BepInEx loads it, with the settings a user saved
    private static UnlockHintsPlugin Load(string settings = "")
    {
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText(ConfigPath, "[Display]\n" + settings + "\n");
        return new GameObject("BepInEx_Manager").AddComponent<UnlockHintsPlugin>();
    }

    /// <summary>
    /// The Tab state is set before the frame, so this frame's Update reads it; a behaviour's first
    /// frame also gets Start.
    /// </summary>
    private static void Frame(bool tab)
    {
        if (tab) Input.HeldKeys.Add(KeyCode.Tab);
        else Input.HeldKeys.Remove(KeyCode.Tab);
        MonoBehaviour.RunFrame();
    }

    [Fact]
    public void HoldingTabListsLockedAbilities()
    {
        // a client in multiplayer: the host's player comes first in the list
        GameObject hostBody = new GameObject("HuntressBody", typeof(CharacterBody));
        hostBody.GetComponent<CharacterBody>().baseNameToken = "HUNTRESS_BODY_NAME";
        new GameObject("HostMaster", typeof(CharacterMaster), typeof(PlayerCharacterMasterController)).GetComponent<CharacterMaster>().bodyInstanceObject = hostBody;
        // After Reverse, the Huntress master comes first in instances. The Commando header
        // asserted below can therefore come only from the local user's master.
        PlayerCharacterMasterController.instances.Reverse();
        Load();
        Frame(tab: false);
        Assert.False(Root.activeSelf);
        Frame(tab: true);
        Assert.True(Root.activeSelf);
        // Double Tap is missing because its unlockable is owned; Phase Round loses its style tag
        // and the hint keeps only its second line.
        Assert.Equal(new[] { "Unlocks: Commando", "Phase Round", Hint }, Shown);
        Assert.Same(lockedIcon.texture, IconShown);
    }

    [Fact]
    public void HideSpoilersHidesNameHintAndIcon()
    {
        UnlockHintsPlugin plugin = Load("HideSpoilers = true");
        Frame(tab: true);
        Assert.Equal(new[] { "Unlocks: Commando", "???", "???" }, Shown);
        Assert.Null(IconShown);
        // Binding the same section and key returns the entry the plugin already holds, so this
        // changes its live setting, and the default given here is ignored.
        plugin.Config.Bind("Display", "HideSpoilers", false, "").Value = false;
        Frame(tab: true);
        Assert.Equal(new[] { "Unlocks: Commando", "Phase Round", Hint }, Shown);
        Assert.Same(lockedIcon.texture, IconShown);
    }

    [Fact]
    public void IncludeSkinsListsLockedSkins()
    {
        UnlockHintsPlugin plugin = Load("IncludeSkins = true");
        Frame(tab: true);
        // Skin rows follow the skill rows; the skin hint "<b>Requires</b> nothing\nWin a run."
        // shows as "Win a run.".
        Assert.Equal(new[] { "Unlocks: Commando", "Phase Round", Hint, "Skin: Tundra", "Win a run." }, Shown);
        plugin.Config.Bind("Display", "IncludeSkins", false, "").Value = false;
        Frame(tab: true);
        Assert.Equal(new[] { "Unlocks: Commando", "Phase Round", Hint }, Shown);
    }

    [Fact]
    public void RiskOfOptionsGetsBothCheckboxesAndTheIcon()
    {
        UnlockHintsPlugin plugin = Load();
        Frame(tab: false);
        // ConfigEntry does not override Equals, so this checks that the page holds the very
        // entries Bind returns, HideSpoilers first and then IncludeSkins.
        Assert.Equal(new[] { plugin.Config.Bind("Display", "HideSpoilers", false, ""), plugin.Config.Bind("Display", "IncludeSkins", false, "") },
            ModSettingsManager.Options.Select(o => o.ConfigEntry));
        Texture2D icon = ModSettingsManager.Icons["local.unlockhints"].texture;
        Assert.Equal((256, 256), (icon.width, icon.height));
        // Options[1] is the IncludeSkins entry, so ticking it on the page should list skins from
        // the next frame.
        ModSettingsManager.Options[1].ConfigEntry.Value = true;
        Frame(tab: true);
        Assert.Contains("Skin: Tundra", Shown);
    }

    [Fact]
    public void PanelRules()
    {
        Load();
        Frame(tab: true);
        // Texts[2] is the hint row: header, then skill name, then hint.
        float rowHeight = Texts[2].rectTransform.sizeDelta.y;
        float panelHeight = Panel.sizeDelta.y;

        // a hint that wraps makes its row and the panel taller
        lockedDef.getHowToUnlockString = () => "Beat a stage in under 5 minutes without taking any damage from enemies or falling.";
        Frame(tab: true);
        Assert.True(Texts[2].rectTransform.sizeDelta.y > rowHeight);
        Assert.True(Panel.sizeDelta.y > panelHeight);

        // With lockedDef owned and skins off by default, nothing is locked, and a single message
        // row replaces the list.
        profile.GrantUnlockable(lockedDef);
        Frame(tab: true);
        Assert.Equal(new[] { "Unlocks: Commando", "All abilities unlocked." }, Shown);

        // GetBody then returns null, and the overlay is expected to stay hidden even with Tab
        // held.
        master.bodyInstanceObject = null;
        Frame(tab: true);
        Assert.False(Root.activeSelf);
    }

    [Fact]
    public void TakesTheGamesFontOverLiberationSans()
    {
        // Both fonts exist before the plugin loads, and the test expects each row to use the one
        // not named LiberationSans SDF.
        new GameObject("TmpFallback", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>().font = new TMP_FontAsset { name = "LiberationSans SDF" };
        new GameObject("GameLabel", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>().font = new TMP_FontAsset { name = "BOMBARD SDF" };
        Load();
        Frame(tab: true);
        Assert.All(Texts, t => Assert.Equal("BOMBARD SDF", t.font.name));
    }
}
