// Stand-in for the game's level: builds a plain scene (hub, local avatar with bones, items, HUD canvases, menus).
using System;
using System.Collections.Generic;
using System.Globalization;
using Bifrost.ConstEnum;
using Bifrost.Cooked;
using Mimic;
using Mimic.Actors;
using Mimic.Animation;
using Mimic.InputSystem;
using Mimic.Objects.Items;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace GameStandIn
{
    public static class Level
    {
        public static void Log(string m) => Console.WriteLine("[game] " + m);
        public static string F(float f) => f.ToString("0.00", CultureInfo.InvariantCulture);
        public static string V(Vector3 v) => "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";

        // A patch of floor that hurts (x and z, metres): 2 m wide, 2 to 3 m ahead of the spawn.
        public static readonly Rect Hazard = new Rect(-1f, 2f, 2f, 1f);

        // Humanoid bones: name, parent, offset from the parent (T-pose, metres, facing +z).
        private static readonly (string name, string parent, float x, float y, float z)[] Bones =
        {
            ("Hips", null, 0f, 1f, 0f), ("Spine", "Hips", 0f, 0.1f, 0f), ("Chest", "Spine", 0f, 0.15f, 0f),
            ("UpperChest", "Chest", 0f, 0.15f, 0f), ("Neck", "UpperChest", 0f, 0.12f, 0f), ("Head", "Neck", 0f, 0.1f, 0f),
            ("LeftShoulder", "UpperChest", -0.05f, 0.08f, 0f), ("LeftUpperArm", "LeftShoulder", -0.12f, 0f, 0f),
            ("LeftLowerArm", "LeftUpperArm", -0.28f, 0f, 0f), ("LeftHand", "LeftLowerArm", -0.25f, 0f, 0f),
            ("LeftHandThumb1", "LeftHand", -0.03f, -0.01f, 0.04f), ("LeftHandIndex1", "LeftHand", -0.09f, 0f, 0.03f),
            ("LeftHandIndex2", "LeftHandIndex1", -0.035f, 0f, 0f), ("LeftHandMiddle1", "LeftHand", -0.095f, 0f, 0.005f),
            ("RightShoulder", "UpperChest", 0.05f, 0.08f, 0f), ("RightUpperArm", "RightShoulder", 0.12f, 0f, 0f),
            ("RightLowerArm", "RightUpperArm", 0.28f, 0f, 0f), ("RightHand", "RightLowerArm", 0.25f, 0f, 0f),
            ("RightHandThumb1", "RightHand", 0.03f, -0.01f, 0.04f), ("RightHandIndex1", "RightHand", 0.09f, 0f, 0.03f),
            ("RightHandIndex2", "RightHandIndex1", 0.035f, 0f, 0f), ("RightHandMiddle1", "RightHand", 0.095f, 0f, 0.005f),
            ("WeaponSocket", "RightHand", 0.08f, -0.03f, 0.02f),
            ("LeftUpperLeg", "Hips", -0.1f, -0.05f, 0f), ("LeftLowerLeg", "LeftUpperLeg", 0f, -0.43f, 0f),
            ("LeftFoot", "LeftLowerLeg", 0f, -0.42f, 0f), ("LeftToes", "LeftFoot", 0f, -0.07f, 0.12f),
            ("RightUpperLeg", "Hips", 0.1f, -0.05f, 0f), ("RightLowerLeg", "RightUpperLeg", 0f, -0.43f, 0f),
            ("RightFoot", "RightLowerLeg", 0f, -0.42f, 0f), ("RightToes", "RightFoot", 0f, -0.07f, 0.12f),
        };

        // Arm bones and the child each one's local +y points to, as in a humanoid rig, each rolled so its
        // local z points back (palms forward): at rest the hands face as the mod's controller hands do.
        // The finger tips and the weapon socket turn with their parent.
        private static readonly (string bone, string child)[] ArmAims =
        {
            ("LeftShoulder", "LeftUpperArm"), ("LeftUpperArm", "LeftLowerArm"), ("LeftLowerArm", "LeftHand"),
            ("LeftHand", "LeftHandMiddle1"), ("LeftHandIndex1", "LeftHandIndex2"),
            ("RightShoulder", "RightUpperArm"), ("RightUpperArm", "RightLowerArm"), ("RightLowerArm", "RightHand"),
            ("RightHand", "RightHandMiddle1"), ("RightHandIndex1", "RightHandIndex2"),
        };

        /// <summary>Builds the level once; the launcher calls it after the mod has initialised.</summary>
        public static void Load()
        {
            var hubGo = new GameObject("Hub");
            Hub hub = hubGo.AddComponent<Hub>();
            Hub.s = hub;
            hub.inputman = new InputManager();
            hub.tableman = new TableManager();
            hub.uiman = hubGo.AddComponent<UIManager>();
            LootTable(hub.tableman.lootingObject);

            ProtoActor me = Avatar();
            hub.avatar = me;
            Hud(hub.uiman);
            hub.uiman.inGame.SetHp(me.health);
            World();

            var vol = new GameObject("GlobalVolume").AddComponent<Volume>();
            vol.sharedProfile = new VolumeProfile { name = "LevelProfile" };
            GraphicsSettings.defaultRenderPipeline = UniversalRenderPipelineAsset.Create(new UniversalRendererData { name = "LevelRenderer" });

            me.SelectSlot(0);
            hub.inputman.SetCapturing(true);
            Log("level loaded: avatar " + me.name + " at " + V(me.transform.position) + ", holding " + me.GetHandheldItem().name);
        }

        private static Transform Child(Transform parent, string name, Vector3 local, bool ui = false)
        {
            var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = local;
            return go.transform;
        }

        private static Transform Ui(Transform parent, string name) => Child(parent, name, Vector3.zero, true);

        // Places a UI element: centre offset from the parent's centre and size, in canvas pixels.
        private static Transform At(Transform t, float x, float y, float w, float h)
        {
            var rt = (RectTransform)t;
            rt.sizeDelta = new Vector2(w, h);
            rt.anchoredPosition = new Vector2(x, y);
            return t;
        }

        private static ProtoActor Avatar()
        {
            var p = new GameObject("Player(Clone)");
            p.AddComponent<CharacterController>();
            ProtoActor actor = p.AddComponent<ProtoActor>();

            Transform puppetT = Child(p.transform, "Puppet", Vector3.zero);
            PuppetScript puppet = puppetT.gameObject.AddComponent<PuppetScript>();
            var bones = new Dictionary<string, Transform>();
            foreach (var b in Bones)
                bones[b.name] = Child(b.parent == null ? puppetT : bones[b.parent], b.name, new Vector3(b.x, b.y, b.z));
            // The arm bones turned, parents first, then every bone put back at its T-pose place.
            var tpose = new Dictionary<string, Vector3>();
            foreach (var b in Bones) tpose[b.name] = bones[b.name].position;
            foreach (var (bone, child) in ArmAims)
                bones[bone].rotation = Quaternion.FromToRotation(Vector3.up, tpose[child] - tpose[bone]) * Quaternion.AngleAxis(180f, Vector3.up);
            foreach (var b in Bones) bones[b.name].position = tpose[b.name];

            Transform camRoot = Child(p.transform, "FpvCameraRoot", new Vector3(0f, 1.6f, 0f));
            Transform camT = Child(camRoot, "Main Camera", new Vector3(0f, 0f, 0.08f));
            camT.gameObject.AddComponent<Camera>();
            camT.gameObject.tag = "MainCamera";
            FPSCameraInterpolation interp = camRoot.gameObject.AddComponent<FPSCameraInterpolation>();
            interp.Init(camT.gameObject, actor);
            actor.Setup(true, 7, puppet, camRoot, camT, interp, bones["WeaponSocket"]);

            actor.inventory[0] = Item("Shovel", new ItemEquipmentInfo { id = 101, WeaponType = WeaponType.Blunt }, bones["WeaponSocket"]);
            actor.inventory[1] = Item("Flashlight", new ItemEquipmentInfo { id = 102, WeaponType = WeaponType.None }, bones["WeaponSocket"]);
            actor.inventory[2] = Item("Scrap", new ItemMasterInfo { id = 201 }, bones["WeaponSocket"]);
            return actor;
        }

        private static InventoryItem Item(string name, ItemMasterInfo info, Transform parent)
        {
            Transform t = Child(parent, name + "(Clone)", Vector3.zero);
            // A small textured box for a model, as the item's renderer that the mod's item dump writes out.
            Transform model = Child(t, "Model", new Vector3(0f, 0f, 0.3f));
            model.gameObject.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(PrimitiveType.Cube);
            model.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"))
                { name = name, mainTexture = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name + "_albedo" } };
            return new InventoryItem(name, info, t.gameObject);
        }

        private static void World()
        {
            // A loose item on a crate in front of the spawn, and a training dummy to hit, front right.
            Transform battery = Child(null, "Battery(Clone)", new Vector3(0f, 1.45f, 1.4f));
            battery.gameObject.AddComponent<LootingObject>().item = new InventoryItem("Battery", new ItemMasterInfo { id = 202 }, battery.gameObject);
            LevelObjectUtility.Pickables.Add(battery.gameObject);
            LevelObjectUtility.Targets.Add(Child(null, "TrainingDummy", new Vector3(0.6f, 1.2f, 1.6f)).gameObject);
        }

        private static void LootTable(MMLootingObjectTable table)
        {
            // The compass prefab carries the cover mesh and material the watches borrow.
            var compass = new GameObject("LT_Compass");
            compass.SetActive(false);
            Transform cover = Child(compass.transform, "Cover", Vector3.zero);
            // A flat box of a watch lid's size: 4 x 5 cm, 6 mm thick.
            Mesh lid = Mesh.Primitive(PrimitiveType.Cube);
            lid.name = "LT_Compass_cover";
            lid.vertices = Array.ConvertAll(lid.vertices, v => new Vector3(v.x * 0.04f, v.y * 0.006f, v.z * 0.05f));
            cover.gameObject.AddComponent<MeshFilter>().sharedMesh = lid;
            cover.gameObject.AddComponent<MeshRenderer>().sharedMaterial =
                new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "LT_Compass" };
            table.rows.Add(new MMLootingObjectTable.Row { id = 301, prefab = compass });
        }

        private static Transform Canvas(string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            return Ui(go.transform, "Panels");
        }

        private static TMP_Text Text(Transform parent, string name, string text)
        {
            var t = Ui(parent, name).gameObject.AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        private static Image Img(Transform parent, string name) => Ui(parent, name).gameObject.AddComponent<Image>();

        private static void Hud(UIManager ui)
        {
            Transform hud = Canvas("Canvas_HUD");

            // The status top left, the slots in a row at the bottom, the tips on the right.
            Transform ig = At(Ui(hud, "UIPrefab_InGame(Clone)"), -760f, 420f, 360f, 180f);
            ui.inGame = ig.gameObject.AddComponent<UIPrefab_InGame>();
            Transform hp = At(Ui(ig, "HPGraph"), 0f, 50f, 320f, 30f);
            ui.inGame.hpFill = Img(hp, "hp_Fill_01");
            ui.inGame.UE_HPGraph = hp.gameObject;
            Transform oxy = At(Ui(ig, "OxyGauge"), 0f, 0f, 320f, 20f);
            ui.inGame.UE_OxyGaugeSlider = oxy.gameObject.AddComponent<Slider>();
            ui.inGame.UE_OxyGaugeSlider.fillRect = (RectTransform)Img(oxy, "Fill").transform;
            ui.inGame.UE_OxyGaugeSlider.value = 0.2f;
            ui.inGame.staminaFill = Img(At(Ui(ig, "StaminaGauge"), 0f, -50f, 320f, 20f), "StaminaGaugeFilled");

            Transform inv = At(Ui(hud, "UIPrefab_Inventory(Clone)"), 0f, -460f, 440f, 110f);
            ui.inventoryUi = inv.gameObject.AddComponent<UIPrefab_Inventory>();
            for (int i = 0; i < 4; i++)
            {
                Transform slot = At(Ui(inv, "Slot_" + i), -165f + 110f * i, 0f, 100f, 100f);
                ui.inventoryUi.AddSlot(new UIPrefab_Inventory.Slot
                {
                    root = slot.gameObject, frame = Img(slot, "Frame"), icon = Img(slot, "Icon"),
                    number = Text(slot, "Number", (i + 1).ToString()),
                });
            }

            At(Img(At(Ui(hud, "UIPrefab_Crosshair(Clone)"), 0f, 0f, 16f, 16f), "Dot").transform, 0f, 0f, 8f, 8f);

            Transform tips = At(Ui(hud, "UIPrefab_GameTips(Clone)"), 760f, 200f, 360f, 400f);
            Text(At(Ui(tips, "RT"), 0f, 150f, 340f, 60f), "Objective", "Find the tram");
            Transform keyIcon = Ui(At(Ui(tips, "RB"), 0f, -150f, 340f, 60f), "UIPrefab_KeyIcon(Clone)");
            ui.keyIcon = keyIcon.gameObject.AddComponent<UIPrefab_KeyIcon>();
            Transform key = Ui(keyIcon, "Key");
            ui.keyIcon.UE_Key = (RectTransform)key;
            ui.keyIcon.UE_KeySprite = key.gameObject.AddComponent<Image>();
            ui.keyIcon.UE_UI_KeyText = Text(key, "KeyText", "");
            Text(keyIcon, "Label", "Take");
            keyIcon.gameObject.SetActive(false);
            Ui(tips, "UI_GameTip_PublicTram").gameObject.SetActive(false);
            ui.effectsRoot = Ui(hud, "ScreenEffects");
            // The death screen: a full-screen dark image over the HUD.
            ui.deathScreen = At(Ui(hud, "UIPrefab_Death(Clone)"), 0f, 0f, 1920f, 1080f).gameObject;
            At(Img(ui.deathScreen.transform, "Dark").transform, 0f, 0f, 1920f, 1080f).GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.9f);
            ui.deathScreen.SetActive(false);

            Transform pop = Canvas("Canvas_Popup");
            Transform wheel = Ui(pop, "UIPrefab_GamepadEmote(Clone)");
            ui.emoteWheel = wheel.gameObject.AddComponent<UIPrefab_GamepadEmote>();
            Img(wheel, "Bg").color = new Color(0f, 0f, 0f, 0.8f);
            foreach (string e in new[] { "Wave", "Point", "Dance", "Sit" }) Img(wheel, "Emote_" + e);
            wheel.gameObject.SetActive(false);

            ui.pauseMenu = Menu(pop, "PauseMenu", 1, "Resume", "Settings", "Invite", "Quit to lobby");
            ui.pauseMenu.submenu = Menu(pop, "Settings", 2, "Sound", "Graphics", "Controls", "Language", "Back");
            ui.statusScreen = Ui(pop, "UIPrefab_Status(Clone)").gameObject;
            Text(ui.statusScreen.transform, "Players", "1 player, day 1");
            ui.statusScreen.SetActive(false);
        }

        private static UIMenuPanel Menu(Transform parent, string title, int columns, params string[] buttons)
        {
            Transform t = Ui(parent, "UIPrefab_" + title + "(Clone)");
            UIMenuPanel m = t.gameObject.AddComponent<UIMenuPanel>();
            m.Title = title;
            m.columns = columns;
            m.buttons = buttons;
            foreach (string b in buttons) Text(Ui(t, "Button_" + b), "Label", b);
            t.gameObject.SetActive(false);
            return m;
        }
    }
}
