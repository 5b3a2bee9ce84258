/*
 * Shows an overlay while Tab is held, listing the local player's locked skill variants, and
 * optionally locked skins, with their unlock hints. Update runs every frame: EnsureCanvas builds
 * the canvas, panel, corner brackets and header once, then hides or shows the root. While Tab is
 * down and a body exists, the locked entries are turned into a key string, and only a changed key
 * makes Rebuild destroy the old rows, lay out new ones, resize the panel and move the bottom
 * brackets. Awake binds the settings, and Start hands them to RiskOfOptionsCompat when that
 * library is found. Every element is placed from its parent's top-left, so y grows negative
 * downward.
 */
using BepInEx;
using BepInEx.Configuration;
using RoR2;
using RoR2.Skills;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UnlockHints
{
    [BepInPlugin("local.unlockhints", "UnlockHints", "1.0.6")]
    public class UnlockHintsPlugin : BaseUnityPlugin
    {
        // ---------- Settings ----------
        private ConfigEntry<bool> hideSpoilers;
        private ConfigEntry<bool> includeSkins;

        /// <summary>
        /// The entries are bound in Awake; until then both properties read false.
        /// </summary>
        private bool HideSpoilers => hideSpoilers != null && hideSpoilers.Value;
        private bool IncludeSkins => includeSkins != null && includeSkins.Value;

        // ---------- Layout ----------
        private const float ReferenceHeight = 1080f;
        private const float ReferenceWidth = 1920f;
        private const float PanelWidth = 340f;
        private const float Padding = 12f;
        private const float IconSize = 40f;
        private const float TextGap = 10f;
        private const float RowSpacing = 10f;
        private const float Margin = 20f;
        private const float TopOffset = 230f;
        private const float BracketLength = 14f;
        /// <summary>
        /// A negative sorting order draws this canvas beneath overlay canvases that have a higher
        /// order.
        /// </summary>
        private const int CanvasSortOrder = -10;

        private static readonly Color Fill = new Color(0.07f, 0.06f, 0.09f, 0.75f);
        private static readonly Color Bracket = new Color(0.9f, 0.9f, 0.92f, 0.85f);
        private static readonly Color Divider = new Color(0.9f, 0.9f, 0.92f, 0.25f);
        private static readonly Color IconGrey = new Color(0.18f, 0.18f, 0.2f, 0.8f);
        private static readonly Color NameColor = new Color(0.95f, 0.85f, 0.55f, 1f);
        private static readonly Color HintColor = new Color(0.78f, 0.78f, 0.82f, 1f);

        // ---------- State ----------
        private GameObject root;
        private RectTransform panel;
        private TextMeshProUGUI header;
        /// <summary>
        /// Every object Rebuild created, so the next Rebuild can destroy them; the header, divider
        /// and brackets are permanent and stay out of it.
        /// </summary>
        private readonly List<GameObject> rows = new List<GameObject>();
        /// <summary>
        /// Four bars in a fixed order: bottom-left horizontal, bottom-left vertical, bottom-right
        /// horizontal, bottom-right vertical. PlaceBottomBrackets relies on that order.
        /// </summary>
        private readonly List<RectTransform> bottomBrackets = new List<RectTransform>();
        private Sprite solidSprite;
        private TMP_FontAsset gameFont;
        /// <summary>
        /// Any real key contains "|", so it never equals this empty start value and the first Tab
        /// press always builds rows.
        /// </summary>
        private string shownKey = "";

        /// <summary>
        /// One row's data; Name and Hint feed the change key, while Icon is only drawn.
        /// </summary>
        private struct LockedAbility
        {
            public string Name;
            public string Hint;
            public Sprite Icon;
        }

        private void Awake()
        {
            hideSpoilers = Config.Bind("Display", "HideSpoilers", false,
                "If true, locked ability names and hints show as ??? and the icon is hidden.");
            includeSkins = Config.Bind("Display", "IncludeSkins", false,
                "If true, locked skins of the current survivor are listed too.");
        }

        private void Start()
        {
            // GetType with an assembly-qualified name returns null instead of throwing when the
            // assembly isn't loaded.
            if (System.Type.GetType("RiskOfOptions.ModSettingsManager, RiskOfOptions") == null) return;
            RiskOfOptionsCompat.Register(hideSpoilers, includeSkins, Path.Combine(Path.GetDirectoryName(Info.Location), "icon.png"));
        }

        private void Update()
        {
            // Runs before the early returns so root is never null when it is hidden.
            EnsureCanvas();
            if (!Input.GetKey(KeyCode.Tab))
            {
                root.SetActive(false);
                return;
            }

            CharacterBody body = GetLocalBody();
            if (body == null)
            {
                root.SetActive(false);
                return;
            }

            List<LockedAbility> locked = GetLockedAbilities(body);
            root.SetActive(true);

            // Bool concatenation yields "True" or "False", so toggling HideSpoilers changes the
            // key, and toggling IncludeSkins changes the list and therefore the key. Icons are not
            // part of the key, so an icon change alone never rebuilds.
            string key = body.GetDisplayName() + "|" + HideSpoilers + "|" +
                string.Join("|", locked.ConvertAll(l => l.Name + "#" + l.Hint).ToArray());
            if (key != shownKey)
            {
                shownKey = key;
                Rebuild(body, locked);
            }
        }

        private void EnsureCanvas()
        {
            if (root != null) return;

            // A plain white texture lets each Image's color act as a solid fill.
            Texture2D tex = new Texture2D(2, 2);
            tex.SetPixels(new Color[] { Color.white, Color.white, Color.white, Color.white });
            tex.Apply();
            solidSprite = Sprite.Create(tex, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));

            root = new GameObject("UnlockHintsCanvas");
            DontDestroyOnLoad(root);
            Canvas canvas = root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = CanvasSortOrder;
            CanvasScaler scaler = root.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(ReferenceWidth, ReferenceHeight);
            // A match value of 1 scales by height only: on a 2160-pixel-tall screen every size
            // here doubles.
            scaler.matchWidthOrHeight = 1f;

            GameObject panelGo = new GameObject("Panel", typeof(RectTransform), typeof(Image));
            panelGo.transform.SetParent(root.transform, false);
            panel = (RectTransform)panelGo.transform;
            panel.anchorMin = new Vector2(0f, 1f);
            panel.anchorMax = new Vector2(0f, 1f);
            panel.pivot = new Vector2(0f, 1f);
            panel.anchoredPosition = new Vector2(Margin, -TopOffset);
            // Rebuild overwrites this height to fit its rows.
            panel.sizeDelta = new Vector2(PanelWidth, 200f);
            Image panelImage = panelGo.GetComponent<Image>();
            panelImage.sprite = solidSprite;
            panelImage.color = Fill;

            // The top corners never move, so they are placed once: 1-pixel bars 14 long, with the
            // right vertical bar at x = 339 to sit on the right edge.
            AddBar(0, 0, BracketLength, 1, Bracket);
            AddBar(0, 0, 1, BracketLength, Bracket);
            AddBar(PanelWidth - BracketLength, 0, BracketLength, 1, Bracket);
            AddBar(PanelWidth - 1, 0, 1, BracketLength, Bracket);
            // Created at the origin and positioned by PlaceBottomBrackets once the height is
            // known.
            bottomBrackets.Add(AddBar(0, 0, BracketLength, 1, Bracket));
            bottomBrackets.Add(AddBar(0, 0, 1, BracketLength, Bracket));
            bottomBrackets.Add(AddBar(0, 0, BracketLength, 1, Bracket));
            bottomBrackets.Add(AddBar(0, 0, 1, BracketLength, Bracket));

            header = CreateText(panel, 18f, FontStyles.Bold, TextAlignmentOptions.Center, Color.white);
            Place(header.rectTransform, Padding, -Padding, PanelWidth - Padding * 2f, 22f);
            // The divider sits at y = -38, just under the header, which spans -12 to -34.
            AddBar(Padding, -Padding - 26f, PanelWidth - Padding * 2f, 1, Divider);

            root.SetActive(false);
        }

        private void Rebuild(CharacterBody body, List<LockedAbility> locked)
        {
            header.text = "Unlocks: " + body.GetDisplayName();
            // GetFont may have found nothing when the header was created, so the font is applied
            // again on each rebuild.
            ApplyFont(header);

            foreach (GameObject go in rows) Destroy(go);
            rows.Clear();

            // icon column is fixed at 40px, the hint (and the name above it) has the rest of the panel's width
            float textWidth = PanelWidth - Padding * 2f - IconSize - TextGap;
            // Rows start at y = -46, below the divider.
            float yTop = -(Padding * 2f + 22f);

            if (locked.Count == 0)
            {
                TextMeshProUGUI noneText = CreateText(panel, 13f, FontStyles.Normal, TextAlignmentOptions.TopLeft, HintColor);
                noneText.text = "All abilities unlocked.";
                Place(noneText.rectTransform, Padding, yTop, PanelWidth - Padding * 2f, 20f);
                rows.Add(noneText.gameObject);
                yTop -= 20f;
            }

            foreach (LockedAbility entry in locked)
            {
                GameObject iconGo = new GameObject("Icon", typeof(RectTransform), typeof(RawImage));
                iconGo.transform.SetParent(panel, false);
                rows.Add(iconGo);
                RawImage raw = iconGo.GetComponent<RawImage>();
                raw.color = IconGrey;

                Sprite sprite = entry.Icon;
                // RawImage with a uvRect shows only the sprite's region of a shared atlas. For
                // example, a 64x64 sprite at (128, 0) in a 256x256 texture gives a uvRect of (0.5,
                // 0, 0.25, 0.25). The grey color stays on, tinting the icon; with spoilers hidden,
                // only the grey square remains.
                if (!HideSpoilers && sprite != null && sprite.texture != null)
                {
                    Texture2D texture = sprite.texture;
                    Rect r = sprite.textureRect;
                    raw.texture = texture;
                    raw.uvRect = new Rect(r.x / texture.width, r.y / texture.height, r.width / texture.width, r.height / texture.height);
                }
                Place((RectTransform)iconGo.transform, Padding, yTop, IconSize, IconSize);

                float textX = Padding + IconSize + TextGap;
                TextMeshProUGUI nameText = CreateText(panel, 15f, FontStyles.Bold, TextAlignmentOptions.TopLeft, NameColor);
                nameText.text = HideSpoilers ? "???" : entry.Name;
                // The name line is 18 high, and the hint starts 18 below the row top, directly
                // under it.
                Place(nameText.rectTransform, textX, yTop, textWidth, Padding + 6);
                rows.Add(nameText.gameObject);

                TextMeshProUGUI hintText = CreateText(panel, 13f, FontStyles.Normal, TextAlignmentOptions.TopLeft, HintColor);
                hintText.text = HideSpoilers ? "???" : entry.Hint;
                Place(hintText.rectTransform, textX, yTop - Padding - 6, textWidth, 14f);
                // resize the block to fit its wrapped text before measuring the panel, or a 2-line hint gets cut off
                float hintHeight = hintText.preferredHeight;
                // A second Place is needed because preferredHeight is only correct once the text
                // has its final width.
                Place(hintText.rectTransform, textX, yTop - Padding - 6, textWidth, Mathf.Max(14f, hintHeight));
                rows.Add(hintText.gameObject);

                // For a one-line hint the row height is max(40, 18 + 14 + 4) = 40. For a 30-high
                // hint it is max(40, 52) = 52, and each row then adds 10 of spacing.
                float rowHeight = Mathf.Max(IconSize, Padding + 6 + Mathf.Max(14f, hintHeight) + 4);
                yTop -= rowHeight + RowSpacing;
            }

            // One row with a one-line hint leaves yTop = -96, so the height is 96 + 12 - 6 = 102.
            // With no rows, the "all unlocked" line leaves yTop = -66, giving 72.
            float panelHeight = -yTop + Padding - 6f;
            panel.sizeDelta = new Vector2(PanelWidth, panelHeight);
            PlaceBottomBrackets(panelHeight);
        }

        private void PlaceBottomBrackets(float h)
        {
            // Guards against calls before EnsureCanvas has added all four bars.
            if (bottomBrackets.Count < 4) return;
            // For h = 102, the horizontal bars sit at y = -101 and the vertical bars span from -88
            // to -102, reaching the bottom edge.
            Place(bottomBrackets[0], 0, -(h - 1), BracketLength, 1);
            Place(bottomBrackets[1], 0, -(h - BracketLength), 1, BracketLength);
            Place(bottomBrackets[2], PanelWidth - BracketLength, -(h - 1), BracketLength, 1);
            Place(bottomBrackets[3], PanelWidth - 1, -(h - BracketLength), 1, BracketLength);
        }

        private RectTransform AddBar(float x, float y, float width, float height, Color color)
        {
            GameObject go = new GameObject("Bar", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(panel, false);
            Image image = go.GetComponent<Image>();
            image.sprite = solidSprite;
            image.color = color;
            RectTransform rt = (RectTransform)go.transform;
            Place(rt, x, y, width, height);
            return rt;
        }

        /// <summary>
        /// Wrapping with Overflow lets the text grow past its box so preferredHeight can report the
        /// wrapped size. raycastTarget false keeps the overlay from catching pointer clicks.
        /// </summary>
        private TextMeshProUGUI CreateText(Transform parent, float fontSize, FontStyles style, TextAlignmentOptions alignment, Color color)
        {
            GameObject go = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            go.transform.SetParent(parent, false);
            TextMeshProUGUI text = go.GetComponent<TextMeshProUGUI>();
            ApplyFont(text);
            text.fontSize = fontSize;
            text.fontStyle = style;
            text.alignment = alignment;
            text.color = color;
            text.enableWordWrapping = true;
            text.overflowMode = TextOverflowModes.Overflow;
            text.raycastTarget = false;
            return text;
        }

        // the game's own font, taken from the first loaded text object that uses one
        private TMP_FontAsset GetFont()
        {
            // The found font is cached; while none is found, every call repeats the scan of all
            // loaded text objects.
            if (gameFont != null) return gameFont;
            foreach (TMP_Text tmp in Resources.FindObjectsOfTypeAll<TMP_Text>())
            {
                if (tmp == null || tmp.font == null) continue;
                if (tmp.font.name.StartsWith("LiberationSans")) continue;  // TMP's original fallback, not the game's
                gameFont = tmp.font;
                return gameFont;
            }
            return null;
        }

        private void ApplyFont(TMP_Text text)
        {
            TMP_FontAsset f = GetFont();
            if (f != null) text.font = f;
        }

        /// <summary>
        /// Anchors and pivot both sit at the parent's top-left, so x runs right and a negative yTop
        /// runs down. For example, Place(rt, 12, -12, 316, 22) puts a 316x22 box 12 in from the
        /// top-left corner.
        /// </summary>
        private static void Place(RectTransform rt, float x, float yTop, float width, float height)
        {
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(x, yTop);
            rt.sizeDelta = new Vector2(width, height);
        }

        private static CharacterBody GetLocalBody()
        {
            // With no player master controllers there is no run, so it returns null early.
            if (PlayerCharacterMasterController.instances.Count == 0) return null;
            // The null-conditional chain yields null when there is no local user or controller.
            // GetBody can also return null, for instance while the player has no body, and Update
            // then hides the overlay.
            CharacterMaster master = LocalUserManager.GetFirstLocalUser()?.cachedMasterController?.master;
            return master != null ? master.GetBody() : null;
        }

        private List<LockedAbility> GetLockedAbilities(CharacterBody body)
        {
            List<LockedAbility> result = new List<LockedAbility>();
            UserProfile profile = LocalUserManager.GetFirstLocalUser()?.userProfile;
            if (profile == null) return result;

            // A variant counts as locked only if it has an unlockableDef that the profile lacks;
            // variants without one are skipped.
            foreach (GenericSkill generic in body.GetComponents<GenericSkill>())
            {
                if (generic.skillFamily == null) continue;
                foreach (SkillFamily.Variant variant in generic.skillFamily.variants)
                {
                    UnlockableDef def = variant.unlockableDef;
                    if (def == null || profile.HasUnlockable(def)) continue;
                    SkillDef skill = variant.skillDef;
                    result.Add(new LockedAbility
                    {
                        Name = StripTags(Language.GetString(skill.skillNameToken)),
                        Hint = RemoveRequiresLine(StripTags(def.getHowToUnlockString())),
                        Icon = skill.icon
                    });
                }
            }

            if (IncludeSkins)
            {
                // Only skins registered for this body's index are checked, with the same locked
                // test as skills.
                foreach (SkinDef skin in SkinCatalog.GetBodySkinDefs(body.bodyIndex))
                {
                    UnlockableDef def = skin.unlockableDef;
                    if (def == null || profile.HasUnlockable(def)) continue;
                    result.Add(new LockedAbility
                    {
                        Name = "Skin: " + StripTags(Language.GetString(skin.nameToken)),
                        Hint = RemoveRequiresLine(StripTags(def.getHowToUnlockString())),
                        Icon = skin.icon
                    });
                }
            }

            return result;
        }

        private static readonly Regex RichTextTag = new Regex("<[^>]+>");
        /// <summary>
        /// Multiline makes ^ match at each line start, so every line beginning with "Requires" is
        /// dropped with its newline. For example, "Requires X\nDo Y" becomes "Do Y".
        /// </summary>
        private static readonly Regex RequiresLine = new Regex(@"^Requires[^\n]*\n?", RegexOptions.Multiline);
        /// <summary>
        /// Null or empty input gives "". Otherwise every &lt;...&gt; tag is removed and the result
        /// is trimmed.
        /// </summary>
        private static string StripTags(string text) => string.IsNullOrEmpty(text) ? "" : RichTextTag.Replace(text, "").Trim();
        private static string RemoveRequiresLine(string text) => string.IsNullOrEmpty(text) ? "" : RequiresLine.Replace(text, "").Trim();
    }
}
