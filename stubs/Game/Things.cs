// Stand-in for the game's things in the world (ItemDrop, CharacterDrop, CraftingStation, Piece,
// Sign) and its sounds and windows (ZSFX, Raven, MessageHud, ZInput, Menu and the other windows).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public enum ItemType { Material = 1, Trophy = 13 }

        public class SharedData
        {
            public string m_name;
            public ItemType m_itemType;
        }

        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public bool m_cheated;
    }
}

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
    }

    public List<Drop> m_drops = new List<Drop>();
}

public class CraftingStation : MonoBehaviour
{
    private static readonly List<CraftingStation> AllStations = new List<CraftingStation>();
    public string m_name;
    public float m_rangeBuild = 20f;

    private void Awake() { AllStations.Add(this); }
    private void OnDestroy() { AllStations.Remove(this); }

    public float GetStationBuildRange() { return m_rangeBuild; }

    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        return AllStations.Find((s) => s.m_name == name && Vector3.Distance(s.transform.position, point) < s.m_rangeBuild);
    }
}

public class Piece : MonoBehaviour
{
    public static readonly List<Piece> s_allPieces = new List<Piece>();
    public static int s_ghostLayer = 23;
    public bool m_placedByPlayer;

    private void Awake() { s_allPieces.Add(this); }
    private void OnDestroy() { s_allPieces.Remove(this); }

    public bool IsPlacedByPlayer() { return m_placedByPlayer; }
}

public class Sign : MonoBehaviour
{
    public string m_currentText = "";
    public TMP_Text m_textWidget;
    public bool m_isViewable = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { m_textWidget = gameObject.AddComponent<TMP_Text>(); }

    // Shows the stored text.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateText() { m_textWidget.text = m_currentText; }

    // What the game hands out when the sign is edited or hovered.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetText() { return m_textWidget.text; }
}

// A sound: one that comes into the world has played.
public class ZSFX : MonoBehaviour
{
    public static readonly List<string> s_played = new List<string>();

    private void Awake() { s_played.Add(Utils.GetPrefabName(gameObject)); }
}

public class EffectList
{
    public GameObject[] m_effectPrefabs = new GameObject[0];

    public bool HasEffects() { return m_effectPrefabs.Length > 0; }

    public void Create(Vector3 basePos, Quaternion baseRot, Transform baseParent, float scale, int variant)
    {
        foreach (var prefab in m_effectPrefabs) Object.Instantiate(prefab, basePos, baseRot);
    }
}

public class Raven : MonoBehaviour
{
    public EffectList m_idleEffect = new EffectList();
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1 }

    public static MessageHud instance;
    public readonly List<string> m_messages = new List<string>();

    /// <summary>
    /// Only records the text and puts nothing on screen, whereas the game shows the message on its
    /// HUD.
    /// </summary>
    public void ShowMessage(MessageType type, string text) { m_messages.Add(text); }
}

// The game's input, read through the engine's. A button is a name for a key.
public static class ZInput
{
    private static readonly Dictionary<string, KeyCode> Buttons = new Dictionary<string, KeyCode>
    {
        ["Use"] = KeyCode.E, ["Map"] = KeyCode.M, ["Inventory"] = KeyCode.I
    };

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) { return Input.GetKeyDown(key); }

    // A key is held for the one frame it is pressed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKey(KeyCode key, bool logWarning = true) { return Input.GetKeyDown(key); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButtonDown(string name) { return Buttons.TryGetValue(name, out KeyCode key) && Input.GetKeyDown(key); }

    /// <summary>
    /// Answers true only on the frame the key goes down, because it calls GetButtonDown; the game's
    /// GetButton stays true while the button is held.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButton(string name) { return GetButtonDown(name); }
}

// The game's menu opens and shuts on Escape, read in its own Update.
public class Menu : MonoBehaviour
{
    public static Menu instance;
    public bool m_visible;

    public static bool IsVisible() { return instance != null && instance.m_visible; }

    private void Awake() { instance = this; }

    private void Update()
    {
        if (ZInput.GetKeyDown(KeyCode.Escape)) m_visible = !m_visible;
    }
}

// The game's other windows, each open or shut.
public class Chat
{
    public static Chat instance;
    public bool m_hasFocus;

    public bool HasFocus() { return m_hasFocus; }
}

public static class Console
{
    public static bool m_visible;
    public static bool IsVisible() { return m_visible; }
}

public static class TextInput
{
    public static bool m_visible;
    public static bool IsVisible() { return m_visible; }
}

public static class Minimap
{
    public static bool m_open;
    public static bool IsOpen() { return m_open; }
}

public static class InventoryGui
{
    public static bool m_visible;
    public static bool IsVisible() { return m_visible; }
}

public static class StoreGui
{
    public static bool m_visible;
    public static bool IsVisible() { return m_visible; }
}
