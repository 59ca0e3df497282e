// Stand-in for the game's hub, UI screens and level utilities (Hub, UIManager, UIPrefab_*, FPSCameraInterpolation); plain.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mimic.Actors;
using Mimic.InputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static GameStandIn.Level;

/// <summary>The game's managers; each frame it reads the input and acts on it.</summary>
public partial class Hub : MonoBehaviour
{
    public static Hub s;
    public InputManager inputman { get; internal set; }
    public TableManager tableman { get; internal set; }
    public UIManager uiman { get; internal set; }
    public ProtoActor avatar;
    private GameObject promptTarget;

    private void Update()
    {
        InputManager im = inputman;
        im.Update();
        if (im.Pressed(InputAction.PushToTalk)) Log("voice on");
        if (im.Released(InputAction.PushToTalk)) Log("voice off");

        // An open menu takes the input: the keyboard steps it, gameplay actions wait.
        UIMenuPanel menu = uiman.OpenMenu;
        if (menu != null)
        {
            if (Input.GetKeyDown(KeyCode.Escape)) menu.Back();
            else if (Input.GetKeyDown(KeyCode.Return)) menu.Submit();
            else menu.Point(Mouse.current);
            return;
        }

        ProtoActor me = avatar;
        if (me == null || me.dead) return;
        if (im.Pressed(InputAction.Pause)) { uiman.Open(uiman.pauseMenu); return; }
        if (im.Pressed(InputAction.Jump)) me.fpsCam.StartJumpOffset();
        if (im.Pressed(InputAction.Fire)) me.UseItem();
        if (im.Pressed(InputAction.SecondaryFire)) me.SecondaryUse();
        if (im.Pressed(InputAction.Interact)) me.Interact();
        if (im.Pressed(InputAction.DropItem)) me.DropItem();
        if (im.Pressed(InputAction.Status)) uiman.ShowStatus(true);
        if (im.Released(InputAction.Status)) uiman.ShowStatus(false);
        if (im.Pressed(InputAction.Emote)) uiman.emoteWheel.OnShow();
        if (im.Released(InputAction.Emote)) uiman.emoteWheel.Choose(me);
        if (im.Pressed(InputAction.ReloadOrOpenInventory))
            Log("reload: nothing to reload" + (me.GetHandheldItem() != null ? " on " + me.GetHandheldItem().name : ""));
        if (im.Pressed(InputAction.TramSettings)) Log("tram settings: host only");
        for (int i = 0; i < 4; i++)
            if (Input.GetKeyDown(KeyCode.Alpha1 + i)) me.SelectSlot(i);

        // The interaction prompt shows while something can be picked.
        if (!LevelObjectUtility.TryPick4(me.cameraTransform.position, me.cameraTransform.forward, out GameObject target))
            target = null;
        if (target == promptTarget) return;
        promptTarget = target;
        UIPrefab_KeyIcon icon = uiman.keyIcon;
        icon.gameObject.SetActive(target != null);
        if (target == null) return;
        icon.SetKey(im.GetKeyBind(InputAction.Interact, false));
        Log("prompt [" + icon.UE_UI_KeyText.text + "] take " + target.name);
    }
}

public partial class TableManager
{
    public MMLootingObjectTable lootingObject = new MMLootingObjectTable();
}

public partial class MMLootingObjectTable
{
    public class Row
    {
        public int id;
        public GameObject prefab;
    }

    public List<Row> rows = new List<Row>();
}

/// <summary>Menus (a stack: the top one has the input), screen effects and the HUD's parts.</summary>
public partial class UIManager : MonoBehaviour
{
    public UIMenuPanel pauseMenu;
    public GameObject statusScreen;
    public UIPrefab_GamepadEmote emoteWheel;
    public UIPrefab_KeyIcon keyIcon;
    public UIPrefab_Inventory inventoryUi;
    public UIPrefab_InGame inGame;
    public Transform effectsRoot;
    public GameObject deathScreen;
    private readonly List<UIMenuPanel> open = new List<UIMenuPanel>();

    public UIMenuPanel OpenMenu => open.Count > 0 ? open[open.Count - 1] : null;

    public void Open(UIMenuPanel m)
    {
        if (open.Contains(m)) return;
        open.Add(m);
        m.gameObject.SetActive(true);
        Hub.s.inputman.SetCapturing(false);
        Log("menu " + m.Title + " opened, selected " + m.SelectedButton);
    }

    public void Close(UIMenuPanel m)
    {
        if (!open.Remove(m)) return;
        m.gameObject.SetActive(false);
        Log("menu " + m.Title + " closed");
        if (open.Count == 0) Hub.s.inputman.SetCapturing(true);
    }

    public void CloseAll()
    {
        while (OpenMenu != null) Close(OpenMenu);
    }

    public void ShowStatus(bool on)
    {
        statusScreen.SetActive(on);
        Log("status screen " + (on ? "shown" : "hidden"));
    }

    public void ShowDeath()
    {
        inGame.isDead = true;
        deathScreen.SetActive(true);
        Log("death screen shown");
    }

    public void PlayScreenEffect(string effect) => SpawnEffect(effect, false);

    public void PlayLoopingScreenEffect(string effect) => SpawnEffect(effect, true);

    private void SpawnEffect(string effect, bool looping)
    {
        var go = new GameObject("UIScreenEffect_" + effect, typeof(RectTransform));
        go.transform.SetParent(effectsRoot, false);
        go.AddComponent<UIScreenEffectBase>().until = looping ? float.MaxValue : Time.time + 1f;
        go.AddComponent<Image>();
        Log("screen effect " + effect + (looping ? " (looping)" : ""));
    }
}

/// <summary>A full-screen menu: buttons in a grid, one selected; navigate, submit, back.</summary>
public partial class UIMenuPanel : MonoBehaviour
{
    public string Title;
    public string[] buttons = new string[0];
    public int columns = 1;
    public UIMenuPanel submenu;
    public int Selected { get; private set; }
    public string SelectedButton => buttons.Length > 0 ? buttons[Selected] : "-";
    private float wheel;

    /// <summary>Button i's rect on the game screen (pixels from the bottom left, as the mouse reads): 400 x 80 px
    /// cells 20 px apart, the grid centred.</summary>
    public Rect ButtonRect(int i)
    {
        int rows = (buttons.Length + columns - 1) / columns;
        return new Rect((Screen.width - columns * 420f + 20f) / 2f + i % columns * 420f,
            (Screen.height + rows * 100f - 20f) / 2f - (i / columns + 1) * 100f + 20f, 400f, 80f);
    }

    /// <summary>A left press inside a button presses it; the wheel steps the selection, a step a notch (120).</summary>
    public void Point(Mouse m)
    {
        if (m.leftButton.wasPressedThisFrame)
            for (int i = 0; i < buttons.Length; i++)
                if (ButtonRect(i).Contains(m.position.ReadValue())) { Selected = i; Submit(); return; }
        for (wheel += m.scroll.ReadValue().y; Mathf.Abs(wheel) >= 120f; wheel -= Mathf.Sign(wheel) * 120f)
            Navigate(0, wheel > 0f ? 1 : -1);
    }

    public void Navigate(int dx, int dy)
    {
        int rows = (buttons.Length + columns - 1) / columns;
        int col = Mathf.Clamp(Selected % columns + dx, 0, columns - 1);
        int row = Mathf.Clamp(Selected / columns - dy, 0, rows - 1);
        Selected = Mathf.Min(row * columns + col, buttons.Length - 1);
        Log("menu " + Title + ": selected " + SelectedButton);
    }

    public void Submit()
    {
        Log("menu " + Title + ": pressed " + SelectedButton);
        if (SelectedButton == "Resume") Hub.s.uiman.CloseAll();
        else if (SelectedButton == "Settings" && submenu != null) Hub.s.uiman.Open(submenu);
        else if (SelectedButton == "Back") Back();
    }

    public void Back()
    {
        Log("menu " + Title + ": back");
        Hub.s.uiman.Close(this);
    }
}

/// <summary>A screen effect; a one-shot one ends after a second.</summary>
public partial class UIScreenEffectBase : MonoBehaviour
{
    public float until;

    private void Update()
    {
        if (Time.time >= until) Destroy(gameObject);
    }
}

public partial class UIPrefab_InGame : MonoBehaviour
{
    public bool isDead;
    public GameObject UE_HPGraph;
    public Image hpFill;
    public Slider UE_OxyGaugeSlider;
    public Image staminaFill;
    private float latestHpPercent = 0.8f;
    private bool hasHpValue = true;

    public void SetHp(float percent)
    {
        latestHpPercent = percent;
        hpFill.fillAmount = percent;
    }
}

public partial class UIPrefab_Inventory : MonoBehaviour
{
    public class Slot
    {
        public GameObject root;
        public Image frame;
        public Image icon;
        public TMP_Text number;
    }

    private List<Slot> inventorySlots = new List<Slot>();

    public void AddSlot(Slot slot) => inventorySlots.Add(slot);

    public void Refresh(ProtoActor a)
    {
        for (int i = 0; i < inventorySlots.Count; i++)
        {
            inventorySlots[i].frame.color = i == a.CurrentSlot ? new Color(1f, 0.85f, 0.3f, 1f) : new Color(0.5f, 0.5f, 0.5f, 0.8f);
            inventorySlots[i].icon.enabled = a.inventory[i] != null;
            inventorySlots[i].icon.sprite = a.inventory[i]?.Icon;
        }
    }
}

public partial class UIPrefab_KeyIcon : MonoBehaviour
{
    public TMP_Text UE_UI_KeyText;
    public RectTransform UE_Key;
    public Image UE_KeySprite;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetKey(string _key)
    {
        ResetIcons();
        UE_UI_KeyText.text = _key;
        UE_Key.gameObject.SetActive(true);
    }

    private void ResetIcons()
    {
        if (UE_KeySprite != null) UE_KeySprite.enabled = false;
    }
}

/// <summary>The emote wheel: shown while Emote is held, picks by direction on release.</summary>
public partial class UIPrefab_GamepadEmote : MonoBehaviour
{
    private static readonly string[] emotes = { "Wave", "Point", "Dance", "Sit" }; // up, right, down, left
    private bool _didUnlockCursor;
    private string highlighted;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnShow()
    {
        gameObject.SetActive(true);
        highlighted = null;
        if (Cursor.lockState == CursorLockMode.Locked)
        {
            Hub.s.inputman.SetCapturing(false);
            _didUnlockCursor = true;
        }
        Log("emote wheel shown");
    }

    public void Choose(ProtoActor actor)
    {
        if (!gameObject.activeSelf) return;
        Update(); // one last read, so a stick still pushed at the release counts
        string pick = highlighted;
        if (_didUnlockCursor)
        {
            _didUnlockCursor = false;
            Hub.s.inputman.SetCapturing(true);
        }
        gameObject.SetActive(false);
        Log("emote wheel closed: " + (pick ?? "no choice"));
        if (pick != null) actor.PlayEmote(pick);
    }

    /// <summary>While shown, the wheel highlights the emote the selection points at; a release picks the last one.</summary>
    private void Update()
    {
        if (TryGetInputContext(out bool isKBM, out Gamepad gamepad) &&
            TryGetSelectionDirection(out Vector2 direction, out float deadzone) && direction.magnitude > deadzone)
        {
            float a = Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg;
            highlighted = emotes[Mathf.RoundToInt((a + 360f) % 360f / 90f) % 4];
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TryGetInputContext(out bool isKBM, out Gamepad gamepad)
    {
        isKBM = true;
        gamepad = null;
        return true;
    }

    /// <summary>Mouse offset from the wheel's centre; no mouse in the stand-in.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TryGetSelectionDirection(out Vector2 direction, out float deadzone)
    {
        direction = Vector2.zero;
        deadzone = 0.5f;
        return true;
    }
}

/// <summary>Lifts the camera for a jump and bobs it while walking.</summary>
public partial class FPSCameraInterpolation : MonoBehaviour
{
    private GameObject cameraRoot;
    private float yOrigin;
    private float zOrigin;
    private float currentJumpYOffset;
    private float jumpHeightScale = 1f;
    private float jumpStart = -1f;
    private ProtoActor owner;

    public void Init(GameObject root, ProtoActor actor)
    {
        cameraRoot = root;
        owner = actor;
        yOrigin = root.transform.localPosition.y;
        zOrigin = root.transform.localPosition.z;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartJumpOffset()
    {
        jumpStart = Time.time;
        Log("jump, camera lift " + F(0.3f * jumpHeightScale) + " m");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        float t = jumpStart < 0f ? -1f : (Time.time - jumpStart) / 0.6f;
        currentJumpYOffset = t >= 0f && t < 1f ? Mathf.Sin(t * Mathf.PI) * 0.3f * jumpHeightScale : 0f;
        float bob = owner != null && owner.IsMoving ? Mathf.Sin(Time.time * 10f) * 0.03f : 0f;
        float pitch = Mathf.DeltaAngle(0f, transform.localEulerAngles.x);
        cameraRoot.transform.localPosition = new Vector3(0f, yOrigin + currentJumpYOffset + bob,
            zOrigin + Mathf.Sin(pitch * Mathf.Deg2Rad) * 0.05f);
    }
}

/// <summary>Picking and hit tests against the level's objects.</summary>
public static partial class LevelObjectUtility
{
    public static readonly List<GameObject> Pickables = new List<GameObject>();
    public static readonly List<GameObject> Targets = new List<GameObject>();

    /// <summary>The nearest pickable within 2.5 m whose centre is within 0.35 m of the ray.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool TryPick4(Vector3 from, Vector3 dir, out GameObject picked)
    {
        picked = null;
        float best = 2.5f;
        Vector3 d = dir.normalized;
        foreach (GameObject g in Pickables)
        {
            if (g == null || !g.activeInHierarchy) continue;
            Vector3 to = g.transform.position - from;
            float along = Vector3.Dot(to, d);
            if (along < 0f || along > best || (to - d * along).magnitude > 0.35f) continue;
            best = along;
            picked = g;
        }
        return picked != null;
    }

    /// <summary>Targets within reach and 40 degrees of the direction.</summary>
    public static List<GameObject> HitTest(Vector3 from, Vector3 dir, float reach)
    {
        var hits = new List<GameObject>();
        foreach (GameObject g in Targets)
        {
            Vector3 to = g.transform.position - from;
            if (to.magnitude <= reach && Vector3.Angle(dir, to) <= 40f) hits.Add(g);
        }
        return hits;
    }
}
