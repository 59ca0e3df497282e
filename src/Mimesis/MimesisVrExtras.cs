/*
 * Adds VR-only helpers on top of the game's rendering: hand bars, a menu panel, a menu laser, a
 * gameplay pointer beam with an end dot, and a pose for the held item. Setup creates the objects
 * under the rig and Teardown destroys them with their materials and textures. Once the rig is set,
 * each frame BeforeEyeRender handles hotkeys, the hand bars and UpdatePanel, which in turn runs
 * the gameplay pointer. It then publishes the panel and laser layer fields for other code to read.
 * Around every pair of eye renders, PreEyes turns off the recorded URP camera overrides, hides the
 * player's own renderers and moves the held item to the controller. PostEyes undoes each of these,
 * so the two calls must always come in pairs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Mimic.Actors;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityVRMod.Core;
using UnityVRMod.Features.VrVisualization;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// VR extras for the game: controller pointer ray, menu panel, VR-only hand models,
    /// and URP camera-override disabling.
    /// </summary>
    internal static class MimesisVrExtras
    {
        /// <summary>
        /// Layer for every helper object made here. The pointer raycast leaves this layer out, so
        /// the ray never hits the mod's own primitives. The mask below works out to 1 &lt;&lt; 30.
        /// </summary>
        public const int VrOnlyLayer = 30;
        /// <summary>
        /// F5 switches this between 1 and 4. While it is above 1 and LegacyFlip is off, PreEyes
        /// turns off post-process antialiasing on both eye cameras.
        /// </summary>
        public static int MsaaSamples = 4;
        /// <summary>
        /// PreEyes moves the held item to the controller only while this is true and the character
        /// arms are off. F3 toggles it.
        /// </summary>
        public static bool ItemFollowsController = true;
        public static bool ShowControllers = true;
        /// <summary>
        /// Toggled by F8. While it is true, PreEyes leaves the eye cameras' antialiasing setting as
        /// it is.
        /// </summary>
        public static bool LegacyFlip;
        /// <summary>
        /// While false, and the character arms are off, PreEyes disables the puppet's enabled
        /// renderers for the eye renders. The held item's renderers are left alone.
        /// </summary>
        public static bool ShowBody;

        // --- Pointer -----------------------------------------------------------

        /// <summary>Bit mask of the VR-only layer.</summary>
        public static int VrOnlyLayerMask => 1 << VrOnlyLayer;

        /// <summary>
        /// The end dot is made on first use by UpdateDot, and the beam stub by
        /// UpdateGameplayPointer in short-beam mode. Teardown destroys both together with their
        /// materials.
        /// </summary>
        private static GameObject _dot;
        private static GameObject _stub;
        private static Material _dotMat;
        private static Material _stubMat;
        /// <summary>
        /// Beam alpha while nothing is targeted. It also decides whether a plain hit shows the dot,
        /// and, times 4 and clamped to .05–.35, the idle dot alpha. For example, .12 gives .48,
        /// which is clamped to .35.
        /// </summary>
        public static float BeamIdleAlpha = .12f;
        /// <summary>
        /// True draws the fading stub mesh, capped at StubLength. False stretches the cube pointer
        /// over the whole ray distance.
        /// </summary>
        public static bool BeamShort = true;
        /// <summary>
        /// Longest the stub may be, in world metres. A closer hit shortens it.
        /// </summary>
        public static float StubLength = .30f;
        /// <summary>
        /// Share of the stub's length that keeps full vertex alpha before the fade to the tip.
        /// </summary>
        private const float StubSolidShare = .80f;

        /// <summary>Short beam mesh along +Z (length 1), scaled to the beam length at use.</summary>
        private static Mesh MakeStubMesh()
        {
            // Two strips crossing in a + along the beam, each in two segments:
            // solid up to f, then fading out toward the tip.
            var m = new Mesh { name = "MimesisVR_BeamStub" };
            // Each strip gets vertex pairs at z = 0, f and 1, so the mesh spans z 0..1 and the
            // transform scale sets its real length.
            var f = StubSolidShare;                      // length of the bright segment
            var v = new System.Collections.Generic.List<Vector3>();
            var c = new System.Collections.Generic.List<Color>();
            var t = new System.Collections.Generic.List<int>();
            // Adds six vertices, two at each z and half a unit to either side along `side`, plus
            // the two quads that join them.
            void Strip(Vector3 side)
            {
                var b = v.Count;
                foreach (var s in new[] { 0f, f, 1f })
                {
                    // Only the tip pair at z = 1 gets alpha 0, so the vertex alpha stays 1 up to f
                    // and then falls to 0 across the last 20%.
                    var a = s < .999f ? 1f : 0f;
                    v.Add(-side * .5f + new Vector3(0, 0, s)); c.Add(new Color(1, 1, 1, a));
                    v.Add(side * .5f + new Vector3(0, 0, s)); c.Add(new Color(1, 1, 1, a));
                }
                // Quad i joins the pairs at rows i and i+1. With b = 0 this gives triangles
                // (0,1,3), (0,3,2), then (2,3,5), (2,5,4).
                for (var i = 0; i < 2; i++)
                {
                    var k = b + i * 2;
                    t.AddRange(new[] { k, k + 1, k + 3, k, k + 3, k + 2 });
                }
            }
            // Two strips at right angles make a cross section shaped like +, so the beam keeps
            // some width when seen from any side around its axis. That makes 12 vertices and 8
            // triangles.
            Strip(Vector3.right); Strip(Vector3.up);
            // The vertices are set by hand, so the bounds must be recomputed or culling would use
            // empty bounds.
            m.SetVertices(v); m.SetColors(c); m.SetTriangles(t, 0); m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// PageDown cycles this through the three modes. Aim takes the aim pose instead of the grip
        /// pose, and only AutoAlign turns the long axis forward. Grip keeps the item's current
        /// rotation relative to the camera.
        /// </summary>
        public static HoldMode ItemHold = HoldMode.AutoAlign;

        /// <summary>Cached per item instance: its local long axis, or zero when the item
        /// is not elongated.</summary>
        private static readonly Dictionary<int, Vector3> _itemAxis = new Dictionary<int, Vector3>();

        /// <summary>
        /// Builds one box, in the item's own space, around the mesh bounds of every MeshFilter and
        /// SkinnedMeshRenderer below it. It returns the unit axis of the box's longest side,
        /// pointing toward the box centre, or zero when the item is not elongated. The result is
        /// cached per instance id for good. Zero results and failed scans are cached too.
        /// </summary>
        private static Vector3 GetItemAxis(Transform itemT)
        {
            // A cache hit skips the GetComponentsInChildren walk and the corner transforms
            // entirely.
            var id = itemT.GetInstanceID();
            if (_itemAxis.TryGetValue(id, out var cached)) return cached;

            var axis = Vector3.zero;
            try
            {
                // The first corner seeds the box. Starting from a default Bounds would wrongly
                // include the item's origin.
                var any = false;
                var b = new Bounds();
                void Add(Transform t, Bounds lb)
                {
                    var c = lb.center; var e = lb.extents;
                    // Bits 0, 1 and 2 of k choose the sign on x, y and z, so k = 0..7 reaches
                    // every corner once.
                    for (var k = 0; k < 8; k++)      // corners of this piece's box, in item space
                    {
                        var lp = c + Vector3.Scale(e,
                            new Vector3((k & 1) == 0 ? -1 : 1, (k & 2) == 0 ? -1 : 1, (k & 4) == 0 ? -1 : 1));
                        // Each corner goes from the piece's local space to world space and then
                        // into the item's space, so rotated or scaled children add their true
                        // extent.
                        var p = itemT.InverseTransformPoint(t.TransformPoint(lp));
                        if (!any) { b = new Bounds(p, Vector3.zero); any = true; }
                        else b.Encapsulate(p);
                    }
                }
                foreach (var mf in itemT.GetComponentsInChildren<MeshFilter>())
                    if (mf.sharedMesh != null) Add(mf.transform, mf.sharedMesh.bounds);
                // Skinned meshes add their shared mesh bounds, not the current animated pose.
                foreach (var sk in itemT.GetComponentsInChildren<SkinnedMeshRenderer>())
                    if (sk.sharedMesh != null) Add(sk.transform, sk.sharedMesh.bounds);
                if (any)
                {
                    var s = b.size;
                    var big = Mathf.Max(s.x, Mathf.Max(s.y, s.z));
                    // The middle side length is the sum minus the largest and the smallest. For
                    // sizes (.1, .8, .2): big = .8, small = 1.1 − .8 − .1 = .2. Since .8 > .25 and
                    // .8 > .44, the item counts as elongated along y.
                    var small = s.x + s.y + s.z - big - Mathf.Min(s.x, Mathf.Min(s.y, s.z));
                    // "Elongated": the long axis is over 2.2x the medium one.
                    if (big > 0.25f && big > small * 2.2f)   // and not a small item
                    {
                        // When sides are equal, x wins over y and y wins over z.
                        var d = s.x == big ? Vector3.right : (s.y == big ? Vector3.up : Vector3.forward);
                        // For example, a box centre of (0, .3, 0) with d = up gives +up, which
                        // points the axis to the end of the item away from its pivot.
                        axis = Vector3.Dot(b.center, d) >= 0 ? d : -d; // which side the mass is on
                    }
                    VRModCore.Log($"[MimesisVR] Item '{itemT.name}': local bounds center {b.center} size {s} -> axis {axis}");
                }
            }
            catch (Exception e) { VRModCore.LogError("[MimesisVR] GetItemAxis failed:", e); }

            // Zero is stored too, so items that are not elongated, and scans that failed, are not
            // scanned again.
            _itemAxis[id] = axis;
            return axis;
        }
        /// <summary>
        /// The item's rotation relative to the game camera, taken at the start of a hold (and
        /// turned by AutoAlign), then laid onto the grip rotation every frame.
        /// </summary>
        private static Quaternion _heldRel = Quaternion.identity;
        /// <summary>
        /// Instance ids of the item and its parent from the last capture. A change in either one
        /// counts as a new hold, and 0 for no parent is a value of its own.
        /// </summary>
        private static int _heldId, _heldParent;
        // On a fresh hold, wait half a second for the draw animation, then take the
        // relative rotation once more and keep it.
        private static float _heldAt;
        /// <summary>
        /// Becomes true after the recapture half a second into a hold. From then on the rotation is
        /// not taken again until the hold changes.
        /// </summary>
        private static bool _heldSettled;

        /// <summary>
        /// Set by Setup and cleared by Teardown. While it is null, most per-frame work here returns
        /// early.
        /// </summary>
        private static Transform _rig;
        /// <summary>Target pose for a held prop (a child of the character's hand): in
        /// front of the controller grip that is holding it on the real body.
        /// false = leave it alone (no controllers, not held, or not in VR session).</summary>
        public static bool ComputeItemTarget(Transform itemT, out Vector3 pos, out Quaternion rot)
        {
            // The outputs are set before any early return, so callers that get false still see an
            // identity rotation.
            pos = default; rot = Quaternion.identity;
            var c = MimesisInput.Controllers;
            // Needs the item, the rig, ready controllers with a valid right pose, and the game
            // camera. Without any one of them it returns false and the item is not moved.
            if (itemT == null || _rig == null || c == null || !c.Ready || !c.RightPoseValid
                || MimesisInput.GameCamera == null) return false;

            // Grip (or aim) pose in world space, adjusted like the hands.
            var rGrip = _rig.rotation * (ItemHold == HoldMode.Aim ? c.RightAimRot : c.RightRot);
            var hand = _rig.TransformPoint(c.RightPos);
            MimesisHands.AdjustGrip(ref hand, ref rGrip, true);
            var id = itemT.GetInstanceID();
            // A new parent, such as the item moving to another hand socket, restarts the capture
            // as well.
            var pid = itemT.parent != null ? itemT.parent.GetInstanceID() : 0;

            // On a fresh hold the item may play a draw animation that changes its
            // rotation: record at once, then after half a second take the relative
            // rotation again and keep it fixed.
            var settling = id == _heldId && !_heldSettled && Time.unscaledTime - _heldAt > .5f;
            if (id != _heldId || pid != _heldParent || settling)
            {
                if (id != _heldId || pid != _heldParent) { _heldAt = Time.unscaledTime; _heldSettled = false; }
                else _heldSettled = true;
                _heldId = id; _heldParent = pid;
                // Expresses the item's world rotation relative to the game camera, so the grip
                // takes over whatever orientation the game shows toward the view.
                var cur = Quaternion.Inverse(MimesisInput.GameCamera.rotation) * itemT.rotation;
                if (ItemHold == HoldMode.AutoAlign)
                {
                    // Turn the item's long axis to point forward from the grip.
                    var boxAxis = GetItemAxis(itemT);
                    if (boxAxis != Vector3.zero)
                    {
                        // a is the long axis in that camera-relative frame. It is flipped only
                        // when it points more than 60° backward (d < −.5), then rotated onto
                        // forward. For example, d = −.8 is flipped to .8, so only a small turn is
                        // needed.
                        var a = cur * boxAxis;
                        var d = Vector3.Dot(a, Vector3.forward);
                        if (Mathf.Abs(d) > .5f && d < 0) a = -a;   // mostly backward: use the other end
                        cur = Quaternion.FromToRotation(a, Vector3.forward) * cur;
                    }
                }
                _heldRel = cur;
                VRModCore.Log($"[MimesisVR] Holding '{itemT.name}' (in '{itemT.parent?.name}'): grip orientation fixed ({ItemHold}{(settling ? ", after draw animation" : "")}).");
            }

            // Position is 3 cm forward from the adjusted hand along the grip's forward axis.
            rot = rGrip * _heldRel;
            pos = hand + rGrip * new Vector3(0f, 0f, .03f);
            return true;
        }

        /// <summary>Forces the grip orientation to be taken again.</summary>
        public static void ResetHeldItem() => _heldId = 0;

        // --- Setup -------------------------------------------------------------

        private static GameObject _leftHand, _rightHand, _panel, _laser;
        /// <summary>
        /// Overlay materials made for the panel quad and the mesh laser. Teardown destroys them
        /// through each object's shared material.
        /// </summary>
        private static Material _panelMat, _laserMat;
        /// <summary>
        /// Target of the screen capture. It is rebuilt when the screen size or the mip setting
        /// changes, and released in Teardown.
        /// </summary>
        private static RenderTexture _panelRT;
        /// <summary>
        /// Panel visibility in the last UpdatePanel call. The panel is anchored only when this goes
        /// from false to true, and hidden only when it goes back.
        /// </summary>
        private static bool _panelWasVisible;
        private static Vector3 _panelAnchorLocal;
        /// <summary>
        /// The anchor and direction are fixed in rig space when the panel opens. Each frame the
        /// panel is placed PanelDistance along this direction.
        /// </summary>
        private static Vector3 _panelDirLocal = Vector3.forward;

        /// <summary>
        /// Calls Teardown first, so a second Setup replaces the objects instead of leaking them.
        /// The hands, panel and laser start hidden. The pointer, stub and dot are made later, when
        /// first needed.
        /// </summary>
        public static void Setup(Transform rig)
        {
            Teardown();
            _rig = rig;
            try
            {
                _leftHand = MakeHand("MimesisVR_LeftHand");
                _rightHand = MakeHand("MimesisVR_RightHand");

                _panel = GameObject.CreatePrimitive(PrimitiveType.Quad);
                _panel.name = "MimesisVR_Panel";
                StripCollider(_panel);
                _panel.layer = VrOnlyLayer;
                // worldPositionStays is false, so every pose later set through localPosition is in
                // rig space.
                _panel.transform.SetParent(rig, false);
                _panelMat = MakeOverlayMaterial(Color.white);
                _panel.GetComponent<Renderer>().sharedMaterial = _panelMat;
                _panel.GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
                _panel.SetActive(false);

                _laser = GameObject.CreatePrimitive(PrimitiveType.Cube);
                _laser.name = "MimesisVR_Laser";
                StripCollider(_laser);
                _laser.layer = VrOnlyLayer;
                _laser.transform.SetParent(rig, false);
                _laserMat = MakeOverlayMaterial(new Color(.3f, .80f, 1f));
                _laser.GetComponent<Renderer>().sharedMaterial = _laserMat;
                _laser.GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
                _laser.SetActive(false);

                // The URP renderer features are scanned only once per process: the flag is never
                // reset, not even by Teardown.
                if (!_overridesScanned) ScanRendererFeatures();
                VRModCore.Log("[MimesisVR] Extras ready (hands, panel, laser).");
            }
            catch (Exception e) { VRModCore.LogError("[MimesisVR] Extras setup failed:", e); }
        }

        /// <summary>
        /// Frees everything Setup and the pointer code made, along with the capture textures and
        /// the HUD. It also clears the layer flags so the composition code stops showing the panel
        /// and the laser.
        /// </summary>
        public static void Teardown()
        {
            // The list includes the lazily made pointer, dot and stub, and skips any that were
            // never created.
            foreach (var g in new[] { _leftHand, _rightHand, _panel, _laser, _pointer, _dot, _stub })
                if (g != null)
                {
                    // Each has a material of its own, and the beam stub a mesh of its own: they go
                    // with it.
                    UnityEngine.Object.Destroy(g.GetComponent<Renderer>().sharedMaterial);
                    if (g == _stub) UnityEngine.Object.Destroy(g.GetComponent<MeshFilter>().sharedMesh);
                    UnityEngine.Object.Destroy(g);
                }
            _stub = null; _dot = null;
            _pointer = null; _laser = null; _panel = null; _rightHand = null; _leftHand = null;
            // Render textures are released before they are destroyed, which frees their GPU
            // memory.
            if (_captureOut != null) { _captureOut.Release(); UnityEngine.Object.Destroy(_captureOut); _captureOut = null; }
            LaserLayerActive = false;
            if (_panelRT != null) { _panelRT.Release(); UnityEngine.Object.Destroy(_panelRT); _panelRT = null; }
            PanelOutput = null; PanelLayerActive = false;
            MimesisHud.Shutdown();
            _rig = null;
            _panelWasVisible = false;
        }

        /// <summary>
        /// Primitives come with a collider. Removing it keeps these objects out of physics and
        /// raycasts, on top of the pointer's layer mask.
        /// </summary>
        private static void StripCollider(GameObject go)
        {
            var c = go.GetComponent<Collider>();
            if (c != null) UnityEngine.Object.Destroy(c);
        }

        /// <summary>
        /// A 3.5 × 3.5 × 10 cm bar with its own opaque material. It needs _rig to be set first,
        /// which Setup does before calling it.
        /// </summary>
        private static GameObject MakeHand(string name)
        {
            // Small opaque bar on the VR-only layer, parented to the rig.
            var g = GameObject.CreatePrimitive(PrimitiveType.Cube);
            g.name = name;
            StripCollider(g);
            g.layer = VrOnlyLayer;
            g.transform.SetParent(_rig, false);
            g.transform.localScale = new Vector3(.035f, .035f, .10f);
            var r = g.GetComponent<Renderer>();
            r.shadowCastingMode = ShadowCastingMode.Off;
            r.sharedMaterial = MakeOpaqueMaterial(new Color(.55f, .60f, .70f, 1f));
            return g;
        }

        /// <summary>
        /// Internal-Colored set up as opaque: blend One/Zero, back faces culled, depth written,
        /// LessEqual test, queue 2000. If that shader is missing, it falls back to a depth-tested
        /// overlay material.
        /// </summary>
        private static Material MakeOpaqueMaterial(Color c)
        {
            var sh = Shader.Find("Hidden/Internal-Colored");
            if (sh == null) return MakeOverlayMaterial(c, true);
            var m = new Material(sh) { color = c, renderQueue = 2000 };
            m.SetInt("_SrcBlend", 1); m.SetInt("_DstBlend", 0); m.SetInt("_Cull", 2);
            m.SetInt("_ZWrite", 1); m.SetInt("_ZTest", 4);
            return m;
        }

        /// <summary>
        /// Takes the first of four shaders that exists and logs which one. Queue 4000 draws after
        /// most of the scene. A depth-tested material is moved to 2450 instead.
        /// </summary>
        private static Material MakeOverlayMaterial(Color c, bool depthTest = false)
        {
            var sh = Shader.Find("UI/Default")
                     ?? Shader.Find("Universal Render Pipeline/Unlit")
                     ?? Shader.Find("Unlit/Texture")
                     ?? Shader.Find("Sprites/Default");
            VRModCore.Log("[MimesisVR] Overlay shader: " + (sh != null ? sh.name : "NONE"));
            var m = new Material(sh) { color = c, renderQueue = 4000 };
            // UI/Default: depth-tested against geometry (LessEqual) or drawn always.
            if (m.HasProperty("unity_GUIZTestMode")) m.SetInt("unity_GUIZTestMode", depthTest ? 4 : 8);
            if (depthTest)
            {
                m.renderQueue = 2450; // after opaque geometry
            }
            return m;
        }

        // --- Per-eye update ----------------------------------------------------

        public static bool Mirror = false;
        public static bool MirrorRightEye = true;
        /// <summary>
        /// Made on first use by MirrorToScreen and shared by the settings overlay and the HUD
        /// overlay.
        /// </summary>
        private static Material _mirrorUiMat;
        /// <summary>
        /// Texture for the panel composition layer: either _captureOut from the screen capture, or
        /// MimesisHud.Output when the HUD supplies the image.
        /// </summary>
        public static RenderTexture PanelOutput;
        public static bool PanelLayerActive;
        /// <summary>
        /// True puts an in-world mesh panel and a mesh laser in place of the composition layers. It
        /// also switches mipmaps on for the panel capture. F2 toggles it.
        /// </summary>
        public static bool QuadLayerUnavailable;
        /// <summary>
        /// Set each UpdatePanel call to whether there is no local actor.
        /// </summary>
        public static bool MenuBackdrop;
        public static Vector3 PanelLocalPos;
        public static Quaternion PanelLocalRot = Quaternion.identity;
        /// <summary>
        /// Panel pose in rig space and its size in metres, published every frame the panel is
        /// visible.
        /// </summary>
        public static Vector2 PanelSize;
        /// <summary>
        /// Set by RequestPanelReplace and cleared once the panel has been anchored again.
        /// </summary>
        private static bool _replacePanel;
        private static bool _panelUvFlip = true;
        /// <summary>
        /// _panelUvFlip starts true and _quadFlip false. They are only ever toggled together, by
        /// F6, so they always hold opposite values.
        /// </summary>
        private static bool _quadFlip;
        private static Material _cursorMat;
        /// <summary>
        /// Cleared at the start of each UpdatePanel call and set again only when a menu aim gets a
        /// beam this frame. ShowLaser sets it directly.
        /// </summary>
        public static bool LaserLayerActive;
        public static RenderTexture LaserTex;
        public static Vector3 LaserLocalPos;
        public static Quaternion LaserLocalRot = Quaternion.identity;
        public static Vector2 LaserSize;
        /// <summary>
        /// Set to 2 when the HUD supplies the panel image and to 0 when the screen capture does.
        /// </summary>
        public static ulong PanelLayerFlags;

        /// <summary>
        /// Screen capture copied, flipped or not, with the cursor drawn in, for the quad layer.
        /// </summary>
        private static RenderTexture _captureOut;

        private static GameObject _pointer;
        /// <summary>World endpoint of the gameplay ray this frame.</summary>
        public static Vector3 PointerEndWorld;

        /// <summary>Per-frame update before the eyes render: hotkeys, helper modules,
        /// hand bars, panel, HUD and settings UI.</summary>
        public static void BeforeEyeRender(VrCameraSetup_CoreOpenXR setup)
        {
            // The laps measure three stretches: hand bars, then panel/HUD/watches, then the
            // settings UI.
            MimesisPerf.LapStart();
            HandleHotkeys();
            // Both handlers are bound to this setup's methods only when still unset.
            if (MimesisSettings.RecenterHandler == null) MimesisSettings.RecenterHandler = setup.RequestRecenter;
            MimesisImage.Update();
            MimesisMonitor.Ensure();
            MimesisHands.Ensure();
            MimesisHands.Rig = _rig;
            if (MimesisHands.Refollow == null) MimesisHands.Refollow = setup.RefollowNow;
            // The helper modules update even without a rig. Nothing after this runs until Setup
            // has given a rig.
            if (_rig == null) return;

            var c = MimesisInput.Controllers;
            // Without ready controllers, the panel, HUD and settings UI still update so menus keep
            // working. The hand bars keep their last state.
            if (c == null || !c.Ready)
            {
                UpdatePanel();
                MimesisHud.Update(_rig);
                AfterHud();
                MimesisWatches.Frame(_rig);
                MimesisSettingsUI.Update(_rig);
                return;
            }

            if (_leftHand != null)
            {
                // A bar shows only with a valid pose, ShowControllers on and the bar hand mode.
                _leftHand.SetActive(c.LeftPoseValid && ShowControllers && MimesisHands.HandMode == MimesisHands.Mode.Bars);
                if (c.LeftPoseValid)
                    _leftHand.transform.SetLocalPositionAndRotation(c.LeftPos + c.LeftRot * new Vector3(0f, 0f, .02f), c.LeftRot);
            }
            if (_rightHand != null)
            {
                _rightHand.SetActive(c.RightPoseValid && ShowControllers && MimesisHands.HandMode == MimesisHands.Mode.Bars);
                if (c.RightPoseValid)
                    _rightHand.transform.SetLocalPositionAndRotation(c.RightPos + c.RightRot * new Vector3(0f, 0f, .02f), c.RightRot);
            }
            MimesisPerf.Lap(0);
            UpdatePanel();
            MimesisHud.Update(_rig);
            AfterHud();
            MimesisWatches.Frame(_rig);
            MimesisPerf.Lap(1);
            MimesisSettingsUI.Update(_rig);
            MimesisPerf.Lap(2);
        }

        /// <summary>Shows an eye image on the desktop window, letterboxed, with the
        /// settings panel and the HUD drawn on top.</summary>
        public static void MirrorToScreen(RenderTexture eye, Camera eyeCam = null, Transform rig = null)
        {
            // Does nothing unless mirroring is on and the eye texture exists on the GPU.
            if (!Mirror || eye == null || !eye.IsCreated()) return;
            try
            {
                var srcAspect = (float)eye.width / eye.height;
                // Max(1, …) avoids dividing by zero when the window has no height.
                var dstAspect = (float)Screen.width / Mathf.Max(1, Screen.height);
                var scale = Vector2.one;
                var offset = Vector2.zero;
                if (srcAspect < dstAspect)   // eye texture is narrower
                {
                    // Samples a centred window of the eye texture with the screen's aspect, across
                    // the full screen. Example: a square eye on a 1920×1080 screen gives scale.y =
                    // 1/1.778 = .5625 and offset.y = .219, so rows v = .219–.781 are shown.
                    scale.y = srcAspect / dstAspect;
                    offset.y = (1f - scale.y) * .5f;
                }
                else
                {
                    scale.x = dstAspect / srcAspect;
                    offset.x = (1f - scale.x) * .5f;
                }
                // A null target blits to the screen.
                Graphics.Blit(eye, null, scale, offset);

                // Settings panel on top, centred (only when open).
                var settingsRaw = MimesisSettingsUI.RawTex;
                // Skipped while MimesisStream.Mode is 2.
                if (MimesisSettingsUI.Open && settingsRaw != null && settingsRaw.IsCreated()
                    && MimesisStream.Mode != 2)
                {
                    if (_mirrorUiMat == null)
                        _mirrorUiMat = new Material(Shader.Find("UI/Default"));
                    // Draws go to the screen again, with a pixel matrix whose origin is at the top
                    // left to match the Rect.
                    RenderTexture.active = null;
                    GL.PushMatrix();
                    GL.LoadPixelMatrix(0, Screen.width, Screen.height, 0);
                    const float s = .60f;
                    var pw = Screen.width * s;
                    // 60% of the screen width, with the height from the texture's aspect. For
                    // example, 1920 gives 1152 wide, and a 1024×768 texture then gives 864 high.
                    var ph = pw * settingsRaw.height / settingsRaw.width;
                    Graphics.DrawTexture(
                        new Rect((Screen.width - pw) * .5f, (Screen.height - ph) * .5f, pw, ph),
                        settingsRaw, _mirrorUiMat);
                    GL.PopMatrix();
                }

                // Font-rendered HUD overlay (MimesisHud).
                var hudTex = MimesisHud.Raw;
                // The HUD covers the whole screen while it is active or the panel is visible.
                if (hudTex != null && hudTex.IsCreated() && (MimesisHud.Active || MimesisInput.PanelVisible))
                {
                    if (_mirrorUiMat == null)
                        _mirrorUiMat = new Material(Shader.Find("UI/Default"));
                    RenderTexture.active = null;
                    GL.PushMatrix();
                    GL.LoadPixelMatrix(0, Screen.width, Screen.height, 0);
                    Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), hudTex, _mirrorUiMat);
                    GL.PopMatrix();
                }

                MimesisStream.Draw(eyeCam, rig, scale);
            }
            catch (Exception e) { VRModCore.LogError("[MimesisVR] Mirror failed, disabling:", e); Mirror = false; }
        }

        /// <summary>
        /// F1 always works. The other keys are read only while MimesisSettings.DebugTools is on.
        /// </summary>
        private static void HandleHotkeys()
        {
            if (UniverseLib.Input.InputManager.GetKeyDown(KeyCode.F1)) { Mirror = !Mirror; VRModCore.Log($"[MimesisVR] Mirror to monitor: {Mirror}"); }
            // The rest are debugging aids. A shipped build must not respond to stray keypresses.
            if (!MimesisSettings.DebugTools) return;
            if (UniverseLib.Input.InputManager.GetKeyDown(KeyCode.F8)) { LegacyFlip = !LegacyFlip; VRModCore.Log("[MimesisVR] Flip mode: " + (LegacyFlip ? "legacy (projection)" : "blit")); }
            if (UniverseLib.Input.InputManager.GetKeyDown(KeyCode.F7)) { MimesisInput.ForcePanel = !MimesisInput.ForcePanel; VRModCore.Log($"[MimesisVR] Force panel: {MimesisInput.ForcePanel}"); }
            // Modulo 3 cycles 0 → 1 → 2 → 0. The reset makes the new mode apply to the item
            // already in hand.
            if (UniverseLib.Input.InputManager.GetKeyDown(KeyCode.PageDown)) { ItemHold = (HoldMode)(((int)ItemHold + 1) % 3); ResetHeldItem(); VRModCore.Log($"[MimesisVR] Item hold mode: {ItemHold}"); }
            if (UniverseLib.Input.InputManager.GetKeyDown(KeyCode.End)) { MimesisInput.InteractByHand = !MimesisInput.InteractByHand; VRModCore.Log($"[MimesisVR] Interact by hand: {MimesisInput.InteractByHand}"); }
            if (UniverseLib.Input.InputManager.GetKeyDown(KeyCode.F5)) { MsaaSamples = MsaaSamples > 1 ? 1 : 4; VRModCore.Log($"[MimesisVR] MSAA: x{MsaaSamples}"); }
            if (UniverseLib.Input.InputManager.GetKeyDown(KeyCode.F4)) { ShowBody = !ShowBody; VRModCore.Log($"[MimesisVR] Show body: {ShowBody}"); }
            if (UniverseLib.Input.InputManager.GetKeyDown(KeyCode.F3)) { ItemFollowsController = !ItemFollowsController; VRModCore.Log($"[MimesisVR] Item follows controller: {ItemFollowsController}"); }
            if (UniverseLib.Input.InputManager.GetKeyDown(KeyCode.F6)) { _panelUvFlip = !_panelUvFlip; _quadFlip = !_quadFlip; VRModCore.Log($"[MimesisVR] Panel flip: uv={_panelUvFlip} quad={_quadFlip}"); }
            if (UniverseLib.Input.InputManager.GetKeyDown(KeyCode.F2)) { QuadLayerUnavailable = !QuadLayerUnavailable; VRModCore.Log("[MimesisVR] Panel mode: " + (QuadLayerUnavailable ? "in-world mesh" : "quad layer")); }
        }

        /// <summary>Re-anchors the panel in front of the player on the next
        /// UpdatePanel call.</summary>
        public static void RequestPanelReplace() => _replacePanel = true;

        /// <summary>
        /// Builds an 8×2 beam texture once, and again if its GPU copy is lost. U runs across the
        /// beam, V along it.
        /// </summary>
        internal static void EnsureLaserTex()
        {
            if (LaserTex != null && LaserTex.IsCreated()) return;
            var g = new Texture2D(8, 2, TextureFormat.RGBA32, false);
            g.filterMode = FilterMode.Bilinear;
            g.wrapMode = TextureWrapMode.Clamp;
            // ACROSS the beam (U): alpha follows the profile — transparent edges,
            // solid core, whiter toward the centre. Constant along the beam (V).
            var prof = new[] { 0f, .25f, .85f, 1f, 1f, .85f, .25f, 0f };
            for (var u = 0; u < 8; u++)
                for (var v = 0; v < 2; v++)
                {
                    var w = prof[u];
                    // RGB scaled by its own alpha.
                    var cCol = new Color(Mathf.Lerp(.15f, .80f, w * w) * w, 1f * w,
                        Mathf.Lerp(.15f, .7f, w * w) * w, w);
                    g.SetPixel(u, v, cCol);
                }
            g.Apply();
            // The pixels reach an sRGB render texture through a blit, and the temporary Texture2D
            // is then destroyed.
            LaserTex = new RenderTexture(8, 2, 0, UnityEngine.Experimental.Rendering.GraphicsFormat.B8G8R8A8_SRGB);
            LaserTex.Create();
            Graphics.Blit(g, LaserTex);
            UnityEngine.Object.Destroy(g);
        }

        /// <summary>Gameplay pointer: ray from the right controller's aim pose, shown as a
        /// short fading beam or a full beam, with a dot at its end.</summary>
        private static void UpdateGameplayPointer(bool menuOpen)
        {
            var c = MimesisInput.Controllers;
            // The gameplay ray is off while a menu or the settings UI is open, while hand
            // interaction is off, or without a right pose and a rig.
            var valid = !menuOpen && !MimesisSettingsUI.Open && MimesisInput.InteractByHand
                        && c != null && c.Ready && c.RightPoseValid
                        && _rig != null;
            // AimValid, AimOrigin and AimDir are published in world space for the input code.
            MimesisInput.AimValid = valid;
            if (!valid)
            {
                if (_pointer != null) _pointer.SetActive(false);
                if (_dot != null) _dot.SetActive(false);
                if (_stub != null) _stub.SetActive(false);
                return;
            }

            var origin = _rig.TransformPoint(c.RightAimPos);
            // Normalized so the distances below are in world metres even when the rig is scaled.
            var dir = _rig.TransformDirection(c.RightAimRot * Vector3.forward).normalized;
            MimesisInput.AimOrigin = origin;
            MimesisInput.AimDir = dir;

            if (_pointer == null)
            {
                _pointer = GameObject.CreatePrimitive(PrimitiveType.Cube);
                _pointer.name = "MimesisVR_Pointer";
                StripCollider(_pointer);
                _pointer.layer = VrOnlyLayer;
                _pointer.transform.SetParent(_rig, false);
                var pr = _pointer.GetComponent<Renderer>();
                pr.shadowCastingMode = ShadowCastingMode.Off;
                _pointerMat = MakeOverlayMaterial(new Color(.35f, 1f, .45f, .55f), depthTest: true);
                // Queue 3500 overrides the 2450 that a depth-tested overlay material gets.
                _pointerMat.renderQueue = 3500;
                pr.sharedMaterial = _pointerMat;
            }

            var onTarget = MimesisInput.HasPickTarget;
            // 2.5 m is both the ray's range and the beam length when nothing is hit.
            var dist = 2.5f; var hit = false;
            // Skip Ignore Raycast, layers 20 and 21 and the VR-only layer (our own
            // hand/pointer/panel primitives) — the ray must reach the real world.
            const int mask = ~(1 << 2 | 1 << 20 | 1 << 21 | 1 << VrOnlyLayer);
            if (Physics.Raycast(origin, dir, out var hitInfo, 2.5f, mask,
                    QueryTriggerInteraction.Ignore))
            { hit = true; dist = Mathf.Max(.05f, hitInfo.distance); }
            // Settings UI ray hit, scaled to world distance.
            var uiDist = MimesisSettingsUI.UiRayHit * _rig.lossyScale.x;
            // A UI hit closer than the world hit wins, and it counts as a target.
            if (uiDist > 0 && uiDist < dist) { dist = uiDist; hit = true; onTarget = true; }
            PointerEndWorld = origin + dir * dist;

            // These objects are children of the rig, so local scale times inv gives world size.
            // For example, at rig scale 2 a .30 m stub needs local z .15. The floor avoids
            // dividing by zero.
            var inv = 1f / Mathf.Max(.0001f, _rig.lossyScale.x);
            const float thick = .0025f;

            var r = _pointer.GetComponent<Renderer>();
            if (BeamShort)
            {
                if (_stub == null)
                {
                    _stub = new GameObject("MimesisVR_BeamStub") { layer = VrOnlyLayer };
                    _stub.transform.SetParent(_rig, false);
                    _stub.AddComponent<MeshFilter>().sharedMesh = MakeStubMesh();
                    var stubRenderer = _stub.AddComponent<MeshRenderer>();
                    stubRenderer.shadowCastingMode = ShadowCastingMode.Off;
                    _stubMat = MakeOverlayMaterial(new Color(.35f, 1f, .45f, .10f), true);
                    _stubMat.renderQueue = 3500;
                    stubRenderer.sharedMaterial = _stubMat;
                }
                // Example: a wall at .12 m shortens the stub to .12 m. With nothing hit, it is
                // StubLength.
                var len = Mathf.Min(dist, StubLength);
                _stubMat.color = new Color(.35f, 1f, .45f, onTarget ? .5f : BeamIdleAlpha);
                _stub.SetActive(true);
                // The stub mesh starts at z = 0, so it goes at the ray origin, not at the
                // midpoint.
                _stub.transform.SetPositionAndRotation(origin, Quaternion.LookRotation(dir));
                // The stub is 3.5 mm wide in world terms.
                _stub.transform.localScale = new Vector3(thick * 1.4f * inv, thick * 1.4f * inv, len * inv);
                _pointer.SetActive(false);
                // End dot on a target, or on any hit while the idle beam is visible.
                UpdateDot((onTarget || (hit && BeamIdleAlpha > 0)), onTarget,
                    PointerEndWorld - dir * .010f,
                    Vector3.Distance(origin, PointerEndWorld), inv);
            }
            else
            {
                if (_stub != null) _stub.SetActive(false);

                var len = dist;
                if (_pointerMat != null)
                    _pointerMat.color = onTarget
                        ? new Color(.35f, 1f, .45f, .6f)
                        : new Color(.35f, 1f, .45f, BeamIdleAlpha);
                // The renderer is turned off when there is no target and the idle alpha is about
                // zero, so the beam is not drawn at all.
                if (r != null) r.enabled = onTarget || BeamIdleAlpha > .001f;
                _pointer.SetActive(true);
                // The unit cube is centred, so it goes at the midpoint and is scaled over the full
                // length.
                _pointer.transform.position = origin + dir * (len * .5f);
                _pointer.transform.rotation = Quaternion.LookRotation(dir);
                _pointer.transform.localScale = new Vector3(thick, thick, len * inv);
                // The full beam shows the dot on any hit, whatever the idle alpha.
                UpdateDot(onTarget || hit, onTarget,
                    PointerEndWorld - dir * .010f,
                    Vector3.Distance(origin, PointerEndWorld), inv);
            }
        }

        private static Material _pointerMat;
        /// <summary>
        /// Hides the dot when show is false. Otherwise it makes the dot on first use and places it.
        /// Size is dist × .012 on a target or × .007 otherwise, clamped to 4 mm–3 cm. For example,
        /// 2 m idle gives 14 mm, and .2 m gives .0014, which is raised to 4 mm.
        /// </summary>
        private static void UpdateDot(bool show, bool target, Vector3 pos, float dist, float inv)
        {
            if (!show)
            {
                if (_dot != null) _dot.SetActive(false);
                return;
            }
            if (_dot == null)
            {
                _dot = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                _dot.name = "MimesisVR_PointerDot";
                StripCollider(_dot);
                _dot.layer = VrOnlyLayer;
                _dot.transform.SetParent(_rig, false);
                var r = _dot.GetComponent<Renderer>();
                r.shadowCastingMode = ShadowCastingMode.Off;
                _dotMat = MakeOverlayMaterial(new Color(.35f, 1f, .45f, .9f));
                _dotMat.renderQueue = 3600;
                r.sharedMaterial = _dotMat;
            }
            _dot.SetActive(true);
            _dotMat.color = target ? new Color(.45f, 1f, .55f, .95f) : new Color(.35f, 1f, .45f, Mathf.Clamp(BeamIdleAlpha * 4f, .05f, .35f));
            var size = Mathf.Clamp(dist * (target ? .012f : .007f), .004f, .03f);
            _dot.transform.position = pos;
            _dot.transform.localScale = Vector3.one * size * inv;
        }

        // ---- Hotkeys: F1=mirror; with MimesisSettings.DebugTools also F2=panel mode
        //      F3=item follows F4=body F5=MSAA F6=panel flip F7=panel F8=flip
        //      End=interact PageDown=hold

        public static void ShowLaser(Vector3 o, Vector3 d, float len)
        {
            // Laser as a composition layer: a thin quad centred on the beam, its long
            // side along d, turned to face the head.
            EnsureLaserTex();
            var mid = o + d * (len * .5f);
            var toHead = MimesisInput.HeadLocalPos - mid;
            // The part of the head direction that is perpendicular to the beam. The quad faces
            // along it, so its flat side turns toward the viewer.
            var along = toHead - Vector3.Project(toHead, d);               // view ⟂ beam
            // Used when the head lies on the beam's line and no perpendicular exists.
            if (along.sqrMagnitude < 1e-6f) along = Vector3.Cross(d, Vector3.right);
            // Forward points away from the head and up runs along the beam, so the quad's long
            // side, len, lies along d.
            LaserLocalRot = Quaternion.LookRotation(-along.normalized, d);
            LaserLocalPos = mid;
            // 6 mm wide, over the full beam length.
            LaserSize = new Vector2(.006f, len);
            LaserLayerActive = true;
            // The layer replaces the mesh pointer.
            if (_pointer != null) _pointer.SetActive(false);
        }

        /// <summary>
        /// Clears LaserLayerActive first, so only a frame that computes an aim shows the laser
        /// layer. It also runs the gameplay pointer, telling it whether the menu panel is up.
        /// </summary>
        private static void UpdatePanel()
        {
            MenuBackdrop = MimesisInput.LocalActor == null;
            var visible = MimesisInput.PanelVisible;
            LaserLayerActive = false;
            // Without Setup there is no panel, so the gameplay pointer and AimValid are not
            // updated either.
            if (_panel == null) return;

            UpdateGameplayPointer(visible);
            if (_laser != null) _laser.SetActive(false);

            if (!visible)
            {
                // The panel is hidden only on the frame it goes from visible to hidden.
                if (_panelWasVisible)
                {
                    _panel.SetActive(false);
                    MimesisInput.LaserOnPanel = false;
                }
                _panelWasVisible = false;
                PanelLayerActive = false;
                return;
            }

            // 1.25 m wide, straight ahead, fixed once shown (re-anchored on request).
            var wQuad = Mathf.Max(64, Screen.width);
            var hQuad = Mathf.Max(64, Screen.height);
            var qHud = MimesisHud.Enabled && !QuadLayerUnavailable;
            const float W = 1.25f;
            // For example, 1920×1080 gives H = 1.25 × 1080 / 1920 = .703 m.
            var H = W * hQuad / wQuad;           // keep the captured image's aspect (not square)
            if (!_panelWasVisible || _replacePanel)
            {
                var look = MimesisInput.HeadLocalRot * Vector3.forward;
                // Only yaw counts, so the panel stands upright whatever the head pitch.
                look.y = 0f;
                // Looking straight up or down leaves no horizontal direction, so plain forward is
                // used.
                if (look.sqrMagnitude < .0001f) look = Vector3.forward;
                look.Normalize();
                // The anchor is 8 cm below head height.
                _panelAnchorLocal = MimesisInput.HeadLocalPos + new Vector3(0f, -0.08f, 0f);
                _panelDirLocal = look;
                _panel.transform.localRotation = Quaternion.LookRotation(look, Vector3.up);
                _panel.transform.localScale = new Vector3(W, H, 1f);
                _panel.SetActive(true);
                _panelWasVisible = true;
                _replacePanel = false;
            }
            // Distance is applied every frame, so changing PanelDistance slides the panel along
            // its fixed direction.
            _panel.transform.localPosition = _panelAnchorLocal + _panelDirLocal * MimesisInput.PanelDistance;
            PanelLocalPos = _panel.transform.localPosition;
            PanelLocalRot = _panel.transform.localRotation;
            PanelSize = new Vector2(W, H);

            var c = MimesisInput.Controllers;
            MimesisInput.LaserOnPanel = false;
            var gotAim = false;
            Vector3 aimOrigin = default;
            Quaternion aimRot = Quaternion.identity;
            // The aim is compared with the rig-space panel pose below, so it is handled as rig
            // space.
            if (c != null && c.Ready) MimesisInput.MenuAim(c, out gotAim, out aimOrigin, out aimRot);

            if (gotAim)
            {
                var origin = aimOrigin;
                var dir = (aimRot * Vector3.forward).normalized;
                // The beam length when the panel is missed.
                var len = 2f;
                var toPlane = PanelLocalRot * Vector3.forward;
                var denom = Vector3.Dot(toPlane, dir);
                // denom is the cosine between the panel normal and the ray. The division below
                // needs it clearly away from zero.
                if (Mathf.Abs(denom) > .0001f)      // ray parallel to the panel
                {
                    // t is the distance along the ray to the panel plane. Only t > 0, meaning in
                    // front of the controller, counts.
                    var t = Vector3.Dot(PanelLocalPos - origin, toPlane) / denom;
                    if (t > 0f)
                    {
                        var hit = origin + dir * t;
                        var local = Quaternion.Inverse(PanelLocalRot) * (hit - PanelLocalPos);
                        // The quad mesh is 1×1 and scaled to W×H, so dividing the local hit by W
                        // and H gives −.5..+.5 inside the panel.
                        var nx = local.x / W;
                        var ny = local.y / H;
                        if (Mathf.Abs(nx) <= .5f && Mathf.Abs(ny) <= .5f)
                        {
                            len = t;
                            MimesisInput.LaserOnPanel = true;
                            // Pixels with the origin at the bottom left. For example, nx = .25 and
                            // ny = −.1 on 1920×1080 give (1440, 432).
                            MimesisInput.LaserScreenPos = new Vector2((nx + .5f) * Screen.width, (ny + .5f) * Screen.height);
                        }
                    }
                }

                // The settings UI owns the cursor while it is open.
                if (MimesisSettingsUI.Open) MimesisInput.LaserOnPanel = false;

                // Beam as a composition layer (or the mesh laser without one).
                EnsureLaserTex();
                var mid = origin + dir * (len * .5f);
                var toHead = MimesisInput.HeadLocalPos - mid;
                var along = toHead - Vector3.Project(toHead, dir);      // face the viewer
                if (along.sqrMagnitude < 1e-6f) along = Vector3.Cross(dir, Vector3.right);
                LaserLocalRot = Quaternion.LookRotation(-along.normalized, dir);
                LaserLocalPos = mid;
                LaserSize = new Vector2(.006f, len);
                // The composition-layer laser is used when available. Otherwise the mesh laser is
                // drawn, 4 mm thick.
                LaserLayerActive = !QuadLayerUnavailable;
                if (QuadLayerUnavailable && _laser != null)
                {
                    _laser.SetActive(true);
                    _laser.transform.localPosition = mid;
                    _laser.transform.localRotation = Quaternion.LookRotation(dir);
                    _laser.transform.localScale = new Vector3(.004f, .004f, len);
                }
            }

            // The HUD supplies the panel image itself (see AfterHud): hide the mesh
            // and skip the screen capture.
            if (qHud)
            {
                // The mesh is hidden and the capture skipped. AfterHud then sets PanelOutput from
                // the HUD.
                _panel.GetComponent<Renderer>().enabled = false;
                PanelLayerFlags = 2;
                return;
            }

            // Capture the screen into a render texture, recreated when the size or
            // the mip setting changes.
            if (_panelRT == null || _panelRT.width != wQuad || _panelRT.height != hQuad ||
                _panelRT.useMipMap != QuadLayerUnavailable)
            {
                if (_panelRT != null) { _panelRT.Release(); UnityEngine.Object.Destroy(_panelRT); }
                _panelRT = new RenderTexture(wQuad, hQuad, 0, RenderTextureFormat.ARGB32)
                {
                    // Mipmaps only for the in-world mesh.
                    useMipMap     = QuadLayerUnavailable,
                    autoGenerateMips = false
                };
                // Trilinear filtering and aniso 8 are for the in-world mesh, which is seen at an
                // angle and from a distance.
                _panelRT.filterMode = FilterMode.Trilinear;
                _panelRT.anisoLevel = 8;
                _panelRT.Create();
                _panelMat.mainTexture = _panelRT;
            }
            // Copies the current game screen into _panelRT every frame the panel is visible.
            ScreenCapture.CaptureScreenshotIntoRenderTexture(_panelRT);
            PanelLayerFlags = 0;
            if (!QuadLayerUnavailable)
            {
                // Quad layer: copy (optionally flipped) into the layer's texture and
                // draw the cursor on it.
                if (_captureOut == null || _captureOut.width != wQuad
                    || _captureOut.height != hQuad)
                {
                    if (_captureOut != null) { _captureOut.Release(); UnityEngine.Object.Destroy(_captureOut); }
                    _captureOut = new RenderTexture(wQuad, hQuad, 0, UnityEngine.Experimental.Rendering.GraphicsFormat.B8G8R8A8_UNorm);
                    _captureOut.Create();
                }
                // uv=(1,-1): vertical flip.
                if (_quadFlip)
                    Graphics.Blit(_panelRT, _captureOut, new Vector2(1f, -1f), new Vector2(0f, 1f));
                else
                    Graphics.Blit(_panelRT, _captureOut);
                // The cursor is drawn only when the laser hits the panel this frame and the
                // settings UI is closed.
                if (MimesisInput.LaserOnPanel)
                    DrawCursor(_captureOut, MimesisInput.LaserScreenPos);
                _panel.GetComponent<Renderer>().enabled = false;
                PanelOutput = _captureOut;
                PanelLayerActive = true;
            }
            else
            {
                // Mips are built by hand each frame because autoGenerateMips is false.
                _panelRT.GenerateMips();
                // The flip is done through material tiling, without a second copy.
                _panelMat.mainTextureScale = new Vector2(1f, _panelUvFlip ? -1f : 1f);
                _panelMat.mainTextureOffset = new Vector2(0f, _panelUvFlip ? 1f : 0f);
                _panel.GetComponent<Renderer>().enabled = true;
                PanelLayerActive = false;
            }
        }

        /// <summary>With the HUD enabled, its output is the panel layer's image.</summary>
        private static void AfterHud()
        {
            // Does nothing unless the panel is visible, the HUD is enabled and the quad layer is
            // in use.
            if (!MimesisInput.PanelVisible || !MimesisHud.Enabled || QuadLayerUnavailable) return;
            PanelOutput = MimesisHud.Output;
            // The layer is shown only once the HUD has output ready.
            PanelLayerActive = MimesisHud.OutputReady && PanelOutput != null;
            if (!PanelLayerActive)
            {
                QuadLayerUnavailableThisFrame();
            }
        }

        private static void QuadLayerUnavailableThisFrame() { }

        /// <summary>Draws a cursor dot into the panel capture at a screen position.</summary>
        public static void DrawCursor(RenderTexture rt, Vector2 screenPos)
        {
            if (_cursorMat == null)
            {
                var sh = Shader.Find("Hidden/Internal-Colored");
                if (sh == null) return;
                // ZTest Always and no culling, so the GL triangles draw whatever their depth or
                // winding.
                _cursorMat = new Material(sh); _cursorMat.SetInt("_ZTest", 8); _cursorMat.SetInt("_Cull", 0);
            }
            // Maps screen pixels onto the texture's size.
            var x = screenPos.x / Screen.width * rt.width;
            var y = screenPos.y / Screen.height * rt.height;   // screenPos is bottom-left
            // The cursor's y follows the same flip choice as the copy into _captureOut.
            if (!_quadFlip) y = rt.height - y;
            // For example, a height of 1080 gives a radius of 9.8 px and an outer rim of 13.3 px.
            // The radius never drops below 6 px.
            var r = Mathf.Max(6f, rt.height / 110f);
            // The previous active target is put back afterwards, so later rendering is not
            // redirected.
            var prev = RenderTexture.active;
            RenderTexture.active = rt;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, rt.width, 0, rt.height);
            _cursorMat.SetPass(0);
            GL.Begin(GL.TRIANGLES);
            Disc(x, y, r * 1.35f, new Color(.05f, .35f, .1f, 1f));
            Disc(x, y, r, new Color(.35f, 1f, .45f, 1f));
            Disc(x, y, r * .45f, new Color(.85f, 1f, .88f, 1f));
            GL.End(); GL.PopMatrix();
            RenderTexture.active = prev;
        }

        /// <summary>
        /// A fan of 20 wedges around (x, y), with radius r in pixels.
        /// </summary>
        private static void Disc(float x, float y, float r, Color col)
        {
            GL.Color(col);
            const int n = 20;
            for (var i = 0; i < n; i++)
            {
                var a0 = i * Mathf.PI * 2f / n;
                var a1 = (i + 1) * Mathf.PI * 2f / n;
                GL.Vertex3(x, y, 0); GL.Vertex3(x + Mathf.Cos(a0) * r, y + Mathf.Sin(a0) * r, 0); GL.Vertex3(x + Mathf.Cos(a1) * r, y + Mathf.Sin(a1) * r, 0);
            }
        }

        private static void Quad(float x, float y, float r, Color col)
        {
            GL.Color(col);
            GL.Vertex3(x - r, y - r, 0); GL.Vertex3(x - r, y + r, 0); GL.Vertex3(x + r, y + r, 0); GL.Vertex3(x + r, y - r, 0);
        }

        /// <summary>
        /// Local position of the left eye camera under the rig. If that child is missing, it falls
        /// back to 1.6 m up.
        /// </summary>
        private static Vector3 HeadLocal()
        {
            var cam = _rig.Find("XrVrCamera_Left");
            return cam != null ? cam.localPosition : new Vector3(0f, 1.6f, 0f);
        }

        // --- Camera utils ------------------------------------------------------

        private class Override { public object camSettings; public FieldInfo field; public bool original; public string name; }
        /// <summary>
        /// Camera settings of renderer features whose overrideCamera was true at scan time. They
        /// are turned off for the eye renders and restored afterwards.
        /// </summary>
        private static readonly List<Override> _overrides = new List<Override>();
        private static bool _overridesScanned;

        /// <summary>
        /// Reads the URP asset's private renderer list by reflection. It logs every feature with
        /// its settings and records those that override the camera. The flag is set first, so a
        /// scan that fails is not retried.
        /// </summary>
        private static void ScanRendererFeatures()
        {
            _overridesScanned = true;
            var sb = new StringBuilder("[MimesisVR] ===== RENDERER FEATURES =====\n");
            try
            {
                var asset = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
                if (asset == null) { sb.AppendLine("No URP asset"); VRModCore.Log(sb.ToString()); return; }
                // A missing field, or a non-URP pipeline, ends the scan with a log line instead of
                // an exception.
                var list = typeof(UniversalRenderPipelineAsset).GetField("m_RendererDataList",
                               BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(asset)
                           as ScriptableRendererData[];
                if (list == null) { sb.AppendLine("No renderer data list"); VRModCore.Log(sb.ToString()); return; }

                for (var ri = 0; ri < list.Length; ri++)
                {
                    var rd = list[ri];
                    if (rd == null) continue;
                    sb.AppendLine($"Renderer[{ri}] {rd.name} ({rd.GetType().Name})");
                    foreach (var f in rd.rendererFeatures)
                    {
                        if (f == null) continue;
                        sb.AppendLine($"  - {f.name} : {f.GetType().FullName} active={f.isActive}");
                        var settings = f.GetType().GetField("settings",
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f);
                        if (settings != null)
                        {
                            DumpObject(sb, settings, "      ", 2);
                            // Camera overrides live in a .cameraSettings sub-object.
                            var camSet = settings.GetType().GetField("cameraSettings")?.GetValue(settings);
                            var ovr = camSet?.GetType().GetField("overrideCamera");
                            // Only bool fields that are currently true are recorded.
                            if (ovr != null && ovr.FieldType == typeof(bool) && (bool)ovr.GetValue(camSet))
                            {
                                _overrides.Add(new Override { camSettings = camSet, field = ovr, name = f.name });
                                sb.AppendLine("      >> camera override will be disabled for VR eyes");
                            }
                        }
                    }
                }
            }
            catch (Exception e) { sb.AppendLine("Scan failed: " + e); }
            sb.Append("[MimesisVR] ===== END FEATURES =====");
            VRModCore.Log(sb.ToString());
        }

        /// <summary>
        /// Logs public instance fields. Simple values are printed, Unity objects by name, and other
        /// objects recursively until depth runs out. Collections are not expanded.
        /// </summary>
        private static void DumpObject(StringBuilder sb, object o, string indent, int depth)
        {
            if (o == null || depth < 0) return;
            foreach (var f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object val;
                // A field whose value cannot be read is skipped.
                try { val = f.GetValue(o); } catch { continue; }
                if (val == null) { sb.AppendLine(indent + f.Name + " = null"); continue; }
                var t = val.GetType();
                // A LayerMask is printed as its integer value.
                if (t.IsPrimitive || t.IsEnum || val is string || val is Vector3 || val is LayerMask || val is Color)
                    sb.AppendLine(indent + f.Name + " = " + (val is LayerMask lm ? lm.value.ToString() : val.ToString()));
                else if (val is UnityEngine.Object uo)
                    sb.AppendLine(indent + f.Name + " = [" + t.Name + "] " + uo.name);
                else if (depth > 0 && !(val is System.Collections.IEnumerable))
                {
                    sb.AppendLine(indent + f.Name + ":");
                    DumpObject(sb, val, indent + "  ", depth - 1);
                }
            }
        }

        /// <summary>
        /// Saved world pose of the item PreEyes moved, put back by PostEyes.
        /// </summary>
        private static Transform _movedItem;
        private static Vector3 _itemPos;
        private static Quaternion _itemRot;
        /// <summary>
        /// Reflection handle for ProtoActor's private puppet field, cached by whichever of PreEyes
        /// or DumpBody runs first.
        /// </summary>
        private static FieldInfo _puppetField;

        /// <summary>
        /// Must be followed by PostEyes after the eye renders. Both the camera overrides and the
        /// renderer and item changes stay in place until then.
        /// </summary>
        public static void PreEyes(Camera left, Camera right)
        {
            DisableCameraOverrides();
            // Post-process anti-aliasing off on the eye cameras while MSAA is on
            // (not in legacy flip mode).
            foreach (var cam in new[] { left, right })
            {
                if (cam == null) continue;
                var camData = cam.GetUniversalAdditionalCameraData();
                if (camData != null && !LegacyFlip && MsaaSamples > 1)
                {
                    camData.antialiasing = AntialiasingMode.None;
                }
            }
            // Cleared before the early return, so PostEyes never restores leftovers from an
            // earlier frame.
            _movedItem = null; _hiddenBody.Clear();
            var actor = MimesisInput.LocalActor;
            var ctrl = MimesisInput.Controllers;
            if (actor == null || _rig == null) return;
            // The player model is dumped to the log once per process.
            if (!_bodyDumped) { _bodyDumped = true; DumpBody(actor); }
            try
            {
                // Hide the player's own model (except the held item) unless the body
                // or the character arms are shown.
                Transform heldT = null;
                var held = actor.GetHandheldItem();
                if (held != null) heldT = held.Transform;
                if (!ShowBody && !MimesisHands.CharacterArms)
                {
                    if (_puppetField == null)
                        _puppetField = typeof(ProtoActor).GetField("puppet",
                            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    var pup = _puppetField?.GetValue(actor) as Component;
                    if (pup != null)
                        foreach (var r in pup.GetComponentsInChildren<Renderer>())
                            if (r != null && r.enabled && (heldT == null || !r.transform.IsChildOf(heldT)))
                            { r.enabled = false; _hiddenBody.Add(r); }
                }
                // With character arms, hide the held item while it does not follow
                // the hand yet.
                if (MimesisHands.CharacterArms && MimesisHands.HideItemInTransit && heldT != null
                    && !MimesisHands.ItemFollowsHand(heldT))
                    foreach (var r in heldT.GetComponentsInChildren<Renderer>())
                        if (r != null && r.enabled) { r.enabled = false; _hiddenBody.Add(r); }

                // Move the held item to the controller for the eye renders
                // (restored in PostEyes).
                if (!MimesisHands.CharacterArms && ItemFollowsController && heldT != null
                    && ComputeItemTarget(heldT, out var p, out var q))
                {
                    // The pose is saved before the move. _movedItem is set only after a successful
                    // move.
                    _itemPos = heldT.position; _itemRot = heldT.rotation;
                    heldT.SetPositionAndRotation(p, q);
                    _movedItem = heldT;
                }
            }
            catch (Exception e) { VRModCore.LogError("[MimesisVR] PreEyes error:", e); }
        }

        /// <summary>One-time log of the local actor's renderers, bones and animator.</summary>
        private static void DumpBody(ProtoActor actor)
        {
            // Any failure is logged as a warning and the dump is dropped.
            try
            {
                var sb = new StringBuilder("[MimesisVR] ===== PLAYER MODEL =====\n");
                if (_puppetField == null)
                    _puppetField = typeof(ProtoActor).GetField("puppet",
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                var pup = _puppetField?.GetValue(actor) as Component;
                sb.Append("actor '" + actor.name + "' puppet '" + (pup != null ? pup.name : "null") + "'\n");
                var root = pup != null ? pup.transform : actor.transform;
                foreach (var r in root.GetComponentsInChildren<Renderer>(true))
                {
                    var m = r.sharedMaterial;
                    sb.Append($"  renderer {r.transform.parent?.name}/{r.name} [{r.GetType().Name}] enabled={r.enabled} active={r.gameObject.activeInHierarchy} " +
                              $"layer={LayerMask.LayerToName(r.gameObject.layer)} shadow={r.shadowCastingMode} forceOff={r.forceRenderingOff} " +
                              $"mat={(m != null ? m.name : "-")} shader={(m != null && m.shader != null ? m.shader.name : "-")}");
                    var sk = r as SkinnedMeshRenderer;
                    if (sk != null) sb.Append($" bones={sk.bones?.Length} rootBone={(sk.rootBone != null ? sk.rootBone.name : "-")} updateOffscreen={sk.updateWhenOffscreen}");
                    sb.Append('\n');
                }
                // Bones named like arm, hand, shoulder, spine, neck, head or finger parts,
                // with their local transforms and up to three parents (at most 121).
                int n = 0;
                foreach (var t in root.GetComponentsInChildren<Transform>(true))
                {
                    var nm = t.name;
                    if (!(nm.IndexOf("Arm", StringComparison.OrdinalIgnoreCase) >= 0
                          || nm.IndexOf("Hand", StringComparison.OrdinalIgnoreCase) >= 0
                          || nm.IndexOf("Shoulder", StringComparison.OrdinalIgnoreCase) >= 0
                          || nm.IndexOf("Clavicle", StringComparison.OrdinalIgnoreCase) >= 0
                          || nm.IndexOf("Spine", StringComparison.OrdinalIgnoreCase) >= 0
                          || nm.IndexOf("Neck", StringComparison.OrdinalIgnoreCase) >= 0
                          || nm.IndexOf("Head", StringComparison.OrdinalIgnoreCase) >= 0
                          || nm.IndexOf("Finger", StringComparison.OrdinalIgnoreCase) >= 0
                          || nm.IndexOf("Thumb", StringComparison.OrdinalIgnoreCase) >= 0
                          || nm.IndexOf("Index", StringComparison.OrdinalIgnoreCase) >= 0
                          || nm.IndexOf("Socket", StringComparison.OrdinalIgnoreCase) >= 0))
                        continue;
                    var node = t;
                    var path = nm;
                    // The path shows at most three ancestors and stops below the dump root.
                    for (var d = 0; d < 3 && node.parent != null && node.parent != root; d++)
                    { node = node.parent; path = node.name + "/" + path; }
                    sb.Append($"  bone {path} localPos={t.localPosition} localRot={t.localRotation.eulerAngles} scale={t.localScale}\n");
                    if (++n > 120) break;
                }
                var an = root.GetComponentInChildren<Animator>(true);
                sb.Append("  animator: " + (an != null ? an.name + " humanoid=" + an.isHuman + " avatar=" + (an.avatar != null ? an.avatar.name : "-") : "none") + "\n");
                sb.Append("[MimesisVR] ===== END PLAYER MODEL =====");
                VRModCore.Log(sb.ToString());
            }
            catch (Exception e) { VRModCore.LogWarning("[MimesisVR] Player model dump failed: " + e.Message); }
        }

        /// <summary>
        /// Never reset, so DumpBody runs once for the first local actor only.
        /// </summary>
        private static bool _bodyDumped;

        /// <summary>
        /// Renderers turned off by PreEyes this frame and turned back on by PostEyes.
        /// </summary>
        private static readonly List<Renderer> _hiddenBody = new List<Renderer>();

        /// <summary>
        /// Undoes PreEyes. The lists are cleared even if restoring throws, so the next frame starts
        /// fresh.
        /// </summary>
        public static void PostEyes()
        {
            RestoreCameraOverrides();
            try
            {
                if (_movedItem != null) _movedItem.SetPositionAndRotation(_itemPos, _itemRot);
                foreach (var r in _hiddenBody) if (r != null) r.enabled = true;
            }
            catch (Exception e) { VRModCore.LogError("[MimesisVR] PostEyes error:", e); }
            _movedItem = null;
            _hiddenBody.Clear();
        }

        /// <summary>
        /// Records the current value, then sets it to false. The value is recorded again on every
        /// call, so each Disable must be followed by Restore before the next Disable. Otherwise
        /// false would be stored as the original.
        /// </summary>
        public static void DisableCameraOverrides()
        {
            foreach (var o in _overrides)
            {
                // A feature whose field cannot be read or written is skipped silently.
                try { o.original = (bool)o.field.GetValue(o.camSettings); o.field.SetValue(o.camSettings, false); }
                catch { }
            }
        }
        public static void RestoreCameraOverrides()
        {
            foreach (var o in _overrides)
            { try { o.field.SetValue(o.camSettings, o.original); } catch { } }
        }

        /// <summary>
        /// The numeric values matter: PageDown cycles through them with (int + 1) % 3.
        /// </summary>
        public enum HoldMode
        {
            AutoAlign = 0,
            Grip = 1,
            Aim = 2,
        }
    }
}
