// Stand-in for Risk of Rain 2's game assembly: the run, profile, skill, skin and language state that UnlockHints
// reads, filled in by the host as the game would fill it.
using RoR2.Skills;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1
    }

    public class CharacterBody : MonoBehaviour
    {
        public string baseNameToken;
        public BodyIndex bodyIndex;

        public string GetDisplayName() => Language.GetString(baseNameToken);
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyInstanceObject;

        public CharacterBody GetBody() => bodyInstanceObject?.GetComponent<CharacterBody>();
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public static readonly List<PlayerCharacterMasterController> instances = new List<PlayerCharacterMasterController>();

        public CharacterMaster master => GetComponent<CharacterMaster>();

        /// <summary>
        /// Added in Awake and never removed here; the game adds in OnEnable and removes in
        /// OnDisable.
        /// </summary>
        private void Awake() => instances.Add(this);
    }

    public class LocalUser
    {
        public UserProfile userProfile;
        public PlayerCharacterMasterController cachedMasterController;
    }

    public static class LocalUserManager
    {
        public static readonly List<LocalUser> localUsers = new List<LocalUser>();

        public static LocalUser GetFirstLocalUser() => localUsers.Count > 0 ? localUsers[0] : null;
    }

    public class UserProfile
    {
        private readonly HashSet<UnlockableDef> unlocks = new HashSet<UnlockableDef>();

        public void GrantUnlockable(UnlockableDef unlockableDef) => unlocks.Add(unlockableDef);
        public bool HasUnlockable(UnlockableDef unlockableDef) => unlocks.Contains(unlockableDef);
    }

    public class UnlockableDef
    {
        public Func<string> getHowToUnlockString;
    }

    public class GenericSkill : MonoBehaviour
    {
        public SkillFamily skillFamily;
    }

    public class SkinDef
    {
        public string nameToken;
        public Sprite icon;
        public UnlockableDef unlockableDef;
    }

    public static class SkinCatalog
    {
        public static readonly Dictionary<BodyIndex, SkinDef[]> skinsByBody = new Dictionary<BodyIndex, SkinDef[]>();

        public static SkinDef[] GetBodySkinDefs(BodyIndex bodyIndex) =>
            skinsByBody.TryGetValue(bodyIndex, out SkinDef[] skins) ? skins : new SkinDef[0];
    }

    public static class Language
    {
        public static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string token) => strings.TryGetValue(token, out string text) ? text : token;
    }
}

namespace RoR2.Skills
{
    public class SkillDef
    {
        public string skillNameToken;
        public Sprite icon;
    }

    public class SkillFamily
    {
        public Variant[] variants = new Variant[0];

        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
        }
    }
}
