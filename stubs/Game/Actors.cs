// Stand-in for the game's actors, items and messages (ProtoActor, PuppetScript, InventoryItem, HitTargetSig); plain.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Bifrost.ConstEnum;
using Bifrost.Cooked;
using Mimic;
using Mimic.Animation;
using Mimic.InputSystem;
using Mimic.Objects.Items;
using UnityEngine;
using static GameStandIn.Level;

namespace Mimic.Actors
{
    public enum InputBlockReason { TemporaryAllAction = 1 }

    /// <summary>Where an actor does an item action from, and which way (Euler degrees).</summary>
    public struct PosWithAngle
    {
        public Vector3 pos;
        public Vector3 angle;
    }

    public partial class ProtoActor : MonoBehaviour
    {
        public int ActorID;
        public bool dead;
        public float health = 0.8f;
        public Transform FpvCameraRoot;
        public FPSCameraInterpolation fpsCam;
        public Transform cameraTransform;
        public Transform weaponSocket;
        public readonly InventoryItem[] inventory = new InventoryItem[4];
        public int CurrentSlot { get; private set; }

        private bool isAvatar;
        private PuppetScript puppet;
        private EmotePlayer emotePlayer = new EmotePlayer();
        private float walkSpeed => 2.5f;
        private float runSpeed => 5f;
        private float blockedUntil;
        private bool running;
        private float stamina = 1f;
        private HitTargetSig pendingHit;
        private int pendingHitFrame;
        private Vector3 loggedPos;
        private float loggedYaw;
        private int loggedFrame;
        private float nextHurt;

        public bool IsMoving { get; private set; }

        public void Setup(bool avatar, int id, PuppetScript p, Transform camRoot, Transform cam,
            FPSCameraInterpolation interp, Transform socket)
        {
            isAvatar = avatar; ActorID = id; puppet = p; FpvCameraRoot = camRoot; cameraTransform = cam;
            fpsCam = interp; weaponSocket = socket;
            loggedPos = transform.position;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AmIAvatar() => isAvatar;

        public InventoryItem GetHandheldItem() => inventory[CurrentSlot];

        public List<int> GetVisibleInventorySlotIndices() => new List<int> { 0, 1, 2, 3 };

        public bool IsInputBlocked(InputBlockReason reason) =>
            reason == InputBlockReason.TemporaryAllAction && Time.time < blockedUntil;

        private void Update()
        {
            if (!isAvatar || dead) return;
            if (pendingHit != null && Time.frameCount > pendingHitFrame)
            {
                HitTargetSig sig = pendingHit;
                pendingHit = null;
                ResolvePacket_HitTargetSig(sig);
            }

            RotateByInput();
            Vector2 mv = GetMovementInput();
            IsMoving = mv.sqrMagnitude > 0.0001f;
            bool run = IsMoving && stamina > 0f && Hub.s.inputman.Held(InputAction.Sprint);
            if (run != running) { running = run; Log(run ? "run on" : "run off"); }
            stamina = Mathf.Clamp01(stamina + (running ? -0.1f : 0.2f) * Time.deltaTime);
            if (Hub.s.uiman.inGame != null) Hub.s.uiman.inGame.staminaFill.fillAmount = stamina;

            Vector3 v = transform.rotation * new Vector3(mv.x, 0f, mv.y) * (running ? runSpeed : walkSpeed);
            if (IsMoving)
            {
                GetComponent<CharacterController>().Move(v * Time.deltaTime);
                puppet.Move(v, walkSpeed, runSpeed, false);
            }
            else
            {
                puppet.Stop();
            }
            SendTransform();

            // The hazard takes a tenth of the health every half second while the avatar stands in it.
            if (Hazard.Contains(new Vector2(transform.position.x, transform.position.z)) && Time.time >= nextHurt)
            {
                nextHurt = Time.time + 0.5f;
                Hurt(0.1f);
            }

            float yaw = transform.eulerAngles.y;
            if (Time.frameCount - loggedFrame >= 30 &&
                ((transform.position - loggedPos).magnitude > 0.01f || Mathf.Abs(Mathf.DeltaAngle(yaw, loggedYaw)) > 0.5f))
            {
                loggedFrame = Time.frameCount;
                loggedPos = transform.position;
                loggedYaw = yaw;
                Log("avatar at " + V(loggedPos) + " yaw " + F(yaw));
            }
        }

        /// <summary>Mouse look; no mouse in the stand-in, so the look input stays zero.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RotateByInput()
        {
            Vector2 look = Vector2.zero;
            transform.rotation = Quaternion.Euler(0f, transform.eulerAngles.y + look.x, 0f);
        }

        /// <summary>WASD as a stick (x right, y forward); nothing while a menu is open.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 GetMovementInput()
        {
            InputManager im = Hub.s.inputman;
            if (Hub.s.uiman.OpenMenu != null) return Vector2.zero;
            float x = (im.Held(InputAction.MoveRight) ? 1f : 0f) - (im.Held(InputAction.MoveLeft) ? 1f : 0f);
            float y = (im.Held(InputAction.MoveForward) ? 1f : 0f) - (im.Held(InputAction.MoveBackward) ? 1f : 0f);
            return new Vector2(x, y).normalized;
        }

        /// <summary>Would send the pose to the other players; counts sends.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendTransform() { TransformsSent++; }
        public int TransformsSent;

        /// <summary>The origin and direction the game takes for item actions: the camera.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PosWithAngle MyPosWithAngle() =>
            new PosWithAngle { pos = cameraTransform.position, angle = cameraTransform.rotation.eulerAngles };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResolvePacket_HitTargetSig(HitTargetSig sig)
        {
            Log("hit result for actor " + sig.actorID + ": " + sig.targetHitInfos.Count + " target(s)");
        }

        public void PlayEmote(string emote) => emotePlayer.Play(emote);

        /// <summary>Takes health, shows it and the blood effect; at no health the avatar dies.</summary>
        public void Hurt(float amount)
        {
            health = Mathf.Max(0f, health - amount);
            Log("hurt, health " + F(health));
            Hub.s.uiman.inGame.SetHp(health);
            Hub.s.uiman.PlayScreenEffect("Blood");
            if (health > 0f) return;
            dead = true;
            IsMoving = false;
            puppet.Stop();
            Log("avatar died");
            Hub.s.uiman.ShowDeath();
        }

        // ---- item actions (the Hub calls these on the local avatar's input)

        public void UseItem()
        {
            InventoryItem it = GetHandheldItem();
            if (it == null) { Log("fire: hands empty"); return; }
            if (IsInputBlocked(InputBlockReason.TemporaryAllAction)) { Log("fire: still swinging"); return; }
            it.TryCastMasterInfo(out ItemEquipmentInfo eq);
            if (eq != null && eq.WeaponType == WeaponType.Blunt)
            {
                PosWithAngle pa = MyPosWithAngle();
                Vector3 dir = Quaternion.Euler(pa.angle) * Vector3.forward;
                blockedUntil = Time.time + 0.6f;
                var sig = new HitTargetSig { actorID = ActorID };
                foreach (GameObject t in LevelObjectUtility.HitTest(pa.pos, dir, 2.2f))
                    sig.targetHitInfos.Add(new TargetHitInfo { targetName = t.name });
                pendingHit = sig;
                pendingHitFrame = Time.frameCount;
                Log("swing " + it.name + " from " + V(pa.pos) + " toward " + V(dir));
            }
            else if (eq != null)
            {
                it.switchedOn = !it.switchedOn;
                Log(it.name + (it.switchedOn ? " on" : " off"));
            }
            else
            {
                Log("fire: " + it.name + " has no use");
            }
        }

        public void SecondaryUse()
        {
            InventoryItem it = GetHandheldItem();
            Log("secondary action: " + (it != null ? it.name : "hands empty"));
        }

        public void Interact()
        {
            if (!LevelObjectUtility.TryPick4(cameraTransform.position, cameraTransform.forward, out GameObject picked))
            {
                Log("interact: nothing in reach");
                return;
            }
            LootingObject loot = picked.GetComponent<LootingObject>();
            int free = System.Array.IndexOf(inventory, null);
            if (loot == null || free < 0) { Log("interact: " + picked.name + (loot != null ? " (inventory full)" : "")); return; }
            LevelObjectUtility.Pickables.Remove(picked);
            inventory[free] = loot.item;
            loot.item.Transform.SetParent(weaponSocket, false);
            loot.item.Transform.localPosition = Vector3.zero;
            Log("picked up " + loot.item.name + " into slot " + (free + 1));
            SelectSlot(CurrentSlot);
        }

        public void DropItem()
        {
            InventoryItem it = GetHandheldItem();
            if (it == null) { Log("drop: hands empty"); return; }
            inventory[CurrentSlot] = null;
            it.Transform.SetParent(null, false);
            it.Transform.position = transform.position + transform.rotation * new Vector3(0f, 0.1f, 0.6f);
            it.gameObject.SetActive(true);
            if (it.gameObject.GetComponent<LootingObject>() == null) it.gameObject.AddComponent<LootingObject>().item = it;
            LevelObjectUtility.Pickables.Add(it.gameObject);
            Log("dropped " + it.name + " at " + V(it.Transform.position));
            SelectSlot(CurrentSlot);
        }

        /// <summary>Mouse wheel: the next (step 1) or previous (step -1) inventory slot.</summary>
        public void SwitchSlot(int step)
        {
            List<int> vis = GetVisibleInventorySlotIndices();
            int at = Mathf.Max(0, vis.IndexOf(CurrentSlot));
            SelectSlot(vis[(at + step + vis.Count) % vis.Count]);
        }

        public void SelectSlot(int index)
        {
            bool changed = index != CurrentSlot;
            CurrentSlot = index;
            for (int i = 0; i < inventory.Length; i++)
                if (inventory[i] != null) inventory[i].gameObject.SetActive(i == index);
            if (changed) Log("slot " + (index + 1) + ": " + (inventory[index] != null ? inventory[index].name : "empty"));
            Hub.s.uiman.inventoryUi?.Refresh(this);
        }
    }
}

namespace Mimic.Animation
{
    /// <summary>Animates the model: walk/run while moving, idle when stopped.</summary>
    public partial class PuppetScript : MonoBehaviour
    {
        private string anim = "idle";

        public void Move(Vector3 velocity, float walkSpeed, float runSpeed, bool immediate)
        {
            SetAnim(velocity.magnitude > walkSpeed * 1.1f ? "run" : "walk");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop() => SetAnim("idle");

        private void SetAnim(string a)
        {
            if (a == anim) return;
            anim = a;
            Log("puppet: " + a);
        }
    }

    public partial class EmotePlayer
    {
        private string playing;
        private float until;

        public void Play(string emote)
        {
            playing = emote;
            until = Time.time + 3f;
            Log("emote " + emote + " plays");
        }

        public bool IsEmotePlaying() => playing != null && Time.time < until;

        public void StopEmote()
        {
            if (playing != null) Log("emote " + playing + " stopped");
            playing = null;
        }
    }
}

namespace Mimic
{
    public partial class InventoryItem
    {
        public readonly string name;
        public readonly GameObject gameObject;
        private readonly ItemMasterInfo masterInfo;
        public bool switchedOn;

        public InventoryItem(string name, ItemMasterInfo info, GameObject go)
        {
            this.name = name;
            masterInfo = info;
            gameObject = go;
        }

        public Transform Transform => gameObject.transform;

        public bool TryCastMasterInfo<T>(out T info) where T : ItemMasterInfo
        {
            info = masterInfo as T;
            return info != null;
        }
    }
}

namespace Mimic.Objects.Items
{
    /// <summary>An item lying in the level, which the player can pick up.</summary>
    public partial class LootingObject : MonoBehaviour
    {
        public InventoryItem item;
    }
}

namespace Bifrost.ConstEnum
{
    public enum WeaponType { None, Blunt }
}

namespace Bifrost.Cooked
{
    public partial class ItemMasterInfo
    {
        public int id;
    }

    public partial class ItemEquipmentInfo : ItemMasterInfo
    {
        public WeaponType WeaponType;
    }
}

namespace ReluProtocol
{
    public interface IActorMsg
    {
        int actorID { get; }
    }
}

public partial class HitTargetSig : ReluProtocol.IActorMsg
{
    public int actorID { get; set; }
    public List<TargetHitInfo> targetHitInfos = new List<TargetHitInfo>();
}

public partial class TargetHitInfo
{
    public string targetName;
}
