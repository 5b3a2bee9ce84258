// Example host: plays the game (a run as Commando), BepInEx (loading the plugin) and the engine (frames, Tab),
// then prints the overlay and the Risk of Options page. Settings: BepInEx/config/local.unlockhints.cfg here.
using RiskOfOptions;
using RoR2;
using RoR2.Skills;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnlockHints;

// Each icon is a blank 64 x 64 texture named after its token, so the printout below can tell which
// icon a row got by that name.
Sprite Icon(string name) => Sprite.Create(new Texture2D(64, 64) { name = name }, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
// A variant pairs its skill with the unlockable that gates it; the profile decides whether that
// unlockable counts as owned.
SkillFamily.Variant Skill(string token, UnlockableDef unlock) => new SkillFamily.Variant { skillDef = new SkillDef { skillNameToken = token, icon = Icon(token) }, unlockableDef = unlock };
UnlockableDef Unlock(string hint) => new UnlockableDef { getHowToUnlockString = () => hint };

Language.strings["COMMANDO_BODY_NAME"] = "Commando";
Language.strings["PHASE_ROUND"] = "<style=cIsDamage>Phase Round</style>";
Language.strings["FRAG_GRENADE"] = "Frag Grenade";
Language.strings["HORNET"] = "Hornet";
// It is granted on the next lines, so Double Tap is owned, and only Phase Round and Frag Grenade
// stay locked.
UnlockableDef unlocked = Unlock("");
UserProfile profile = new UserProfile();
profile.GrantUnlockable(unlocked);
GameObject body = new GameObject("CommandoBody", typeof(CharacterBody), typeof(GenericSkill));
body.GetComponent<CharacterBody>().baseNameToken = "COMMANDO_BODY_NAME";
body.GetComponent<GenericSkill>().skillFamily = new SkillFamily
{
    variants = new[]
    {
        Skill("DOUBLE_TAP", unlocked),
        Skill("PHASE_ROUND", Unlock("<style=cSub>Requires Commando</style>\nComplete a stage in <b>under 5 minutes</b>.")),
        Skill("FRAG_GRENADE", Unlock("As Commando, kill 20 enemies with a single grenade before the teleporter is charged."))
    }
};
// default(BodyIndex) is 0, which is also what the body's unset bodyIndex holds, so this body's
// skin lookup finds Hornet.
SkinCatalog.skinsByBody[default(BodyIndex)] = new[] { new SkinDef { nameToken = "HORNET", icon = Icon("HORNET"), unlockableDef = Unlock("Beat the game on Monsoon.") } };
GameObject master = new GameObject("PlayerMaster", typeof(CharacterMaster), typeof(PlayerCharacterMasterController));
master.GetComponent<CharacterMaster>().bodyInstanceObject = body;
LocalUserManager.localUsers.Add(new LocalUser { userProfile = profile, cachedMasterController = master.GetComponent<PlayerCharacterMasterController>() });

// Adding the plugin here stands for BepInEx loading it: its base constructor reads the config file
// named after its GUID, and then Awake is sent.
new GameObject("BepInEx_Manager").AddComponent<UnlockHintsPlugin>();
// The first frame sends Start once to each behaviour and then Update with Tab up; the second
// frame's Update sees Tab held.
MonoBehaviour.RunFrame();
Input.HeldKeys.Add(KeyCode.Tab);
MonoBehaviour.RunFrame();

RectTransform panel = (RectTransform)Resources.FindObjectsOfTypeAll<Canvas>()[0].transform.GetChild(0);
Console.WriteLine($"Tab held, overlay shown: {panel.parent.gameObject.activeSelf}; panel {panel.sizeDelta.x} x {panel.sizeDelta.y}");
for (int i = 0; i < panel.childCount; i++)
{
    RectTransform element = (RectTransform)panel.GetChild(i);
    TMP_Text text = element.gameObject.GetComponent<TMP_Text>();
    RawImage icon = element.gameObject.GetComponent<RawImage>();
    // A row is shown by what it carries: quoted text, else its icon's texture name (none when
    // there is no texture), else nothing.
    string shows = text != null ? "\"" + text.text + "\"" : icon != null ? "icon: " + (icon.texture?.name ?? "none") : "";
    Console.WriteLine($"  {element.gameObject.name,-4} at ({element.anchoredPosition.x}, {element.anchoredPosition.y}) size {element.sizeDelta.x} x {element.sizeDelta.y} {shows}");
}
Console.WriteLine("Risk of Options page:");
foreach (var option in ModSettingsManager.Options) Console.WriteLine($"  checkbox: {option.ConfigEntry.Value}");
foreach (var icon in ModSettingsManager.Icons) Console.WriteLine($"  icon for {icon.Key}: {icon.Value.texture.width} x {icon.Value.texture.height}");
