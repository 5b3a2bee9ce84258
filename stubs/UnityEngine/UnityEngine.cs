// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI and TextMeshPro): only the members UnlockHints
// calls, plus what a host needs to hold keys and run frames. Objects, components and layout are kept; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Alive = new List<Object>();

        public Object()
        {
            Alive.Add(this);
        }

        public string name { get; set; }

        // a GameObject leaves its parent and takes its children and components with it
        public static void Destroy(Object obj)
        {
            // Removal happens at once here, while Unity defers Destroy until after the current
            // frame's update loop.
            Alive.Remove(obj);
            if (obj is GameObject go)
            {
                go.transform.SetParent(null, false);
                foreach (Transform child in go.transform.Children.ToArray()) Destroy(child.gameObject);
                foreach (Component component in go.Components) Alive.Remove(component);
                Alive.Remove(go.transform);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        // as in the engine, a RectTransform takes the Transform's place
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            foreach (Type type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Only the flag changes here; in Unity, deactivating also deactivates the children in the
        /// hierarchy and stops Update on the object's behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        // the engine sends Awake as soon as a behaviour is added
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            Components.Add(component);
            (component as MonoBehaviour)?.Send("Awake");
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }
        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // worldPositionStays is ignored here; in Unity, true changes the local position so
            // that the world position is kept.
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 pivot;
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Component
    {
        private bool started;

        // host-facing: one engine frame, Start once for each live behaviour not yet started, then Update for each
        public static void RunFrame()
        {
            MonoBehaviour[] live = Resources.FindObjectsOfTypeAll<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in live.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            // Behaviours on inactive objects get Update here too, unlike Unity.
            foreach (MonoBehaviour behaviour in live.Where(b => Alive.Contains(b))) behaviour.Send("Update");
        }

        internal void Send(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Alive.OfType<T>().ToArray();
    }

    public enum KeyCode
    {
        Tab = 9
    }

    public static class Input
    {
        // host-facing: the keys held down this frame
        public static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; internal set; }
        public int height { get; internal set; }

        /// <summary>
        /// The pixels are dropped here, whereas Unity stores them in the texture, and Apply uploads
        /// them.
        /// </summary>
        public void SetPixels(Color[] colors)
        {
        }

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }

        /// <summary>
        /// The pivot is ignored here, unlike Unity, which stores it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, textureRect = rect };
    }

    public static class ImageConversion
    {
        // takes the image's size from its bytes; false for bytes that are no image
        public static bool LoadImage(Texture2D texture, byte[] data)
        {
            // Only the size is read here, whereas Unity's LoadImage also decodes the pixels into
            // the texture.
            StbImageSharp.ImageInfo? info = StbImageSharp.ImageInfo.FromStream(new MemoryStream(data));
            if (info == null) return false;
            texture.width = info.Value.Width;
            texture.height = info.Value.Height;
            return true;
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    public class Canvas : Component
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture2D texture;
        public Rect uvRect;
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode
        {
            ScaleWithScreenSize
        }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public enum FontStyles
    {
        Normal,
        Bold
    }

    public enum TextAlignmentOptions
    {
        TopLeft,
        Center
    }

    public enum TextOverflowModes
    {
        Overflow
    }

    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public class TMP_Text : Graphic
    {
        public TMP_FontAsset font;
        public string text;
        public float fontSize;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping;
        public TextOverflowModes overflowMode;

        public RectTransform rectTransform => (RectTransform)transform;

        // estimate: a line for each '\n', a long line wrapped at the rect's width, with characters half the font size wide
        public float preferredHeight
        {
            get
            {
                float charsPerLine = Mathf.Max(1f, rectTransform.sizeDelta.x / (fontSize * 0.5f));
                int lines = (text ?? "").Split('\n').Sum(line => Math.Max(1, (int)Math.Ceiling(line.Length / charsPerLine)));
                return lines * fontSize * 1.2f;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
