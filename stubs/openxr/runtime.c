/* Stand-in for an OpenXR runtime and its headset, for running the mod without a headset; plain C.
 * One HMD system (PRIMARY_STEREO, 2 views) with two touch controllers, XR_KHR_D3D11_enable with
 * fake texture pointers, a steady 90 Hz frame loop that never sleeps, and head/controller state
 * set from the input script through xrstub_input(). The OpenXR loader finds it through the
 * xrstub.json manifest (XR_RUNTIME_JSON). Logs "[xr] ..." lines on stdout. Not thread-safe
 * beyond what the mod does: one frame loop, input set between frames. */
#define XR_NO_PROTOTYPES
#include <openxr/openxr.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
#define FRAME_NS 11111111
#define TOUCH_PROFILE "/interaction_profiles/oculus/touch_controller"

/* Loader <-> runtime negotiation structs (Debian's 1.0.20 headers do not ship
 * openxr_loader_negotiation.h). */
typedef struct {
    int structType; uint32_t structVersion; size_t structSize;
    uint32_t minInterfaceVersion, maxInterfaceVersion; XrVersion minApiVersion, maxApiVersion;
} NegotiateLoaderInfo;
typedef struct {
    int structType; uint32_t structVersion; size_t structSize;
    uint32_t runtimeInterfaceVersion; XrVersion runtimeApiVersion; PFN_xrGetInstanceProcAddr getInstanceProcAddr;
} NegotiateRuntimeRequest;

/* XR_KHR_D3D11_enable structs (no d3d11.h on Linux). */
typedef struct { XrStructureType type; const void* next; void* device; } GraphicsBindingD3D11;
typedef struct { XrStructureType type; void* next; void* texture; } SwapchainImageD3D11;
typedef struct { XrStructureType type; void* next; uint8_t adapterLuid[8]; int minFeatureLevel; } GraphicsRequirementsD3D11;
#define TYPE_BINDING_D3D11 1000027000
#define TYPE_IMAGE_D3D11 1000027001
#define TYPE_REQS_D3D11 1000027002

static void logf_(const char* fmt, ...) {
    va_list a; va_start(a, fmt);
    fputs("[xr] ", stdout); vprintf(fmt, a); fputc('\n', stdout); fflush(stdout);
    va_end(a);
}

/* ---- math (own sin/cos/sqrt: the library is built without -lm) ---- */
static double sq(double x) { double r = x > 1 ? x : 1; if (x <= 0) return 0; for (int i = 0; i < 40; i++) r = 0.5 * (r + x / r); return r; }
static double sn(double x) {
    while (x > 3.14159265358979) x -= 6.28318530717959;
    while (x < -3.14159265358979) x += 6.28318530717959;
    double t = x, s = x;
    for (int i = 1; i < 12; i++) { t *= -x * x / ((2 * i) * (2 * i + 1)); s += t; }
    return s;
}
static double cs(double x) { return sn(x + 1.5707963267949); }
static XrQuaternionf qmul(XrQuaternionf a, XrQuaternionf b) {
    XrQuaternionf r = { a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z };
    return r;
}
static XrVector3f qrot(XrQuaternionf q, XrVector3f v) {
    XrQuaternionf p = { v.x, v.y, v.z, 0 }, c = { -q.x, -q.y, -q.z, q.w }, r = qmul(qmul(q, p), c);
    return (XrVector3f){ r.x, r.y, r.z };
}
static XrPosef pmul(XrPosef a, XrPosef b) { /* b expressed in a's frame -> parent frame */
    XrPosef r; XrVector3f t = qrot(a.orientation, b.position);
    r.orientation = qmul(a.orientation, b.orientation);
    r.position.x = a.position.x + t.x; r.position.y = a.position.y + t.y; r.position.z = a.position.z + t.z;
    return r;
}
static XrPosef pinv(XrPosef a) {
    XrQuaternionf c = { -a.orientation.x, -a.orientation.y, -a.orientation.z, a.orientation.w };
    XrVector3f t = qrot(c, a.position);
    return (XrPosef){ c, { -t.x, -t.y, -t.z } };
}
static XrPosef ypr(float x, float y, float z, float yaw, float pitch, float roll) {
    const double d = 3.14159265358979 / 360; /* half angle in radians per degree */
    XrQuaternionf qy = { 0, sn(yaw * d), 0, cs(yaw * d) }, qx = { sn(pitch * d), 0, 0, cs(pitch * d) },
                  qz = { 0, 0, sn(roll * d), cs(roll * d) };
    return (XrPosef){ qmul(qmul(qy, qx), qz), { x, y, z } };
}
static int pose_ok(const XrPosef* p) { /* the orientation must be a unit quaternion */
    const XrQuaternionf* q = &p->orientation;
    float n = q->x * q->x + q->y * q->y + q->z * q->z + q->w * q->w;
    return n > 0.98f && n < 1.02f;
}

/* ---- headset and controller state (set by xrstub_input) ---- */
enum { IN_TRIGGER, IN_SQUEEZE, IN_STICK, IN_STICK_CLICK, IN_STICK_TOUCH, IN_TRIGGER_TOUCH, IN_A, IN_B, IN_X, IN_Y,
       IN_MENU, IN_GRIP, IN_AIM, IN_HAPTIC, IN_COUNT };
static const char* in_names[IN_COUNT] = { "trigger/value", "squeeze/value", "thumbstick", "thumbstick/click",
    "thumbstick/touch", "trigger/touch", "a/click", "b/click", "x/click", "y/click", "menu/click", "grip/pose",
    "aim/pose", "haptic" };
static const char* hand_names[2] = { "left", "right" };
static XrPosef head_pose = { { 0, 0, 0, 1 }, { 0, 1.6f, 0 } };
static XrPosef hand_pose[2][2] = { { { { 0, 0, 0, 1 }, { -0.2f, 1.3f, -0.3f } }, { { 0, 0, 0, 1 }, { -0.2f, 1.3f, -0.3f } } },
                                   { { { 0, 0, 0, 1 }, { 0.2f, 1.3f, -0.3f } }, { { 0, 0, 0, 1 }, { 0.2f, 1.3f, -0.3f } } } };
static float in_val[2][IN_COUNT][2];

static int side_has(int hand, int in) { /* a/b on the right controller, x/y/menu on the left */
    return (in == IN_A || in == IN_B) ? hand == 1 : (in == IN_X || in == IN_Y || in == IN_MENU) ? hand == 0 : 1;
}

/* "/user/hand/<side>/input/<sub>" or ".../output/haptic" -> hand, input index, component
 * (-1 whole, 0 x, 1 y). Parent paths ("trigger", "a", "grip") resolve to their component. */
static int resolve(const char* path, int* hand, int* in, int* comp) {
    const char* s;
    if (!strncmp(path, "/user/hand/left/", 16)) { *hand = 0; s = path + 16; }
    else if (!strncmp(path, "/user/hand/right/", 17)) { *hand = 1; s = path + 17; }
    else return 0;
    *comp = -1;
    if (!strcmp(s, "output/haptic")) { *in = IN_HAPTIC; return 1; }
    if (strncmp(s, "input/", 6)) return 0;
    s += 6;
    if (!strcmp(s, "thumbstick/x") || !strcmp(s, "thumbstick/y")) { *in = IN_STICK; *comp = s[11] == 'y'; return 1; }
    static const char* suffix[] = { "", "/value", "/click", "/pose" };
    char buf[96];
    for (int k = 0; k < 4; k++) {
        snprintf(buf, sizeof buf, "%s%s", s, suffix[k]);
        for (int i = 0; i < IN_HAPTIC; i++)
            if (!strcmp(buf, in_names[i])) { *in = i; return side_has(*hand, i); }
    }
    return 0;
}

EXPORT void xrstub_input(const char* line) {
    char side[16] = "", sub[64] = "";
    float v[6];
    int n;
    if (sscanf(line, " head %f %f %f%n", &v[0], &v[1], &v[2], &n) == 3) {
        float a[3] = { 0, 0, 0 };
        int m = sscanf(line + n, "%f %f %f", &a[0], &a[1], &a[2]);
        if (m == 3 || m <= 0) { head_pose = ypr(v[0], v[1], v[2], a[0], a[1], a[2]); return; }
    } else if (sscanf(line, " %15s %63s%n", side, sub, &n) == 2 && (!strcmp(side, "left") || !strcmp(side, "right"))) {
        int hand = side[0] == 'r', in = -1, k = sscanf(line + n, "%f %f %f %f %f %f", &v[0], &v[1], &v[2], &v[3], &v[4], &v[5]);
        for (int i = 0; i < IN_HAPTIC; i++)
            if (!strcmp(sub, in_names[i]) && side_has(hand, i)) in = i;
        if (!strcmp(sub, "pose") && k == 6) { hand_pose[hand][0] = hand_pose[hand][1] = ypr(v[0], v[1], v[2], v[3], v[4], v[5]); return; }
        if ((in == IN_GRIP || in == IN_AIM) && k == 6) { hand_pose[hand][in - IN_GRIP] = ypr(v[0], v[1], v[2], v[3], v[4], v[5]); return; }
        if (in == IN_STICK && k == 2) { in_val[hand][in][0] = v[0]; in_val[hand][in][1] = v[1]; return; }
        if (in >= 0 && in < IN_STICK_CLICK && in != IN_STICK && k == 1) { in_val[hand][in][0] = v[0]; return; }
        if (in >= IN_STICK_CLICK && in <= IN_MENU && k == 1 && (v[0] == 0 || v[0] == 1)) { in_val[hand][in][0] = v[0]; return; }
    }
    logf_("input ignored: %s", line);
}

/* ---- handles: heap objects whose first int says what they are; never freed, so a
 * destroyed handle is reported as invalid instead of crashing ---- */
enum { H_INSTANCE = 0x5a10, H_SESSION, H_SPACE, H_SWAPCHAIN, H_ACTIONSET, H_ACTION };
typedef struct { int kind; int d3d11, gotReqs; } Instance;
typedef struct {
    int kind; Instance* inst; XrSessionState state; int running, exitRequested, attached;
    int waited, begun, frames; XrTime time; char layers[256];
} Session;
typedef struct { int kind; Session* s; XrReferenceSpaceType ref; struct Action* action; XrPath sub; XrPosef offset; } Space;
typedef struct { int kind; Session* s; int w, h; int64_t format; int next, nacq, waited, released; char tex[3]; } Swapchain;
typedef struct { int kind; Session* attached; } ActionSet;
typedef struct { float v[2]; int active, changed; XrTime at; } State;
typedef struct Action {
    int kind; ActionSet* set; XrActionType type;
    int nsub; XrPath sub[2]; int nb; XrPath prof[16], bind[16]; State st[3]; /* slot 0 = all, 1 left, 2 right */
} Action;

static void* get(uint64_t h, int kind) { int* p = (int*)(uintptr_t)h; return (p && *p == kind) ? p : NULL; }
#define GET(T, var, h, kind) T* var = get((uint64_t)(uintptr_t)(h), kind); if (!var) return XR_ERROR_HANDLE_INVALID
#define NEED(cond) do { if (!(cond)) return XR_ERROR_VALIDATION_FAILURE; } while (0)
#define TWO_CALL(cap, out, arr, n) do { NEED(out); *(out) = (n); if ((cap) == 0) return XR_SUCCESS; \
    if ((cap) < (n)) return XR_ERROR_SIZE_INSUFFICIENT; else if (!(arr)) return XR_ERROR_VALIDATION_FAILURE; } while (0)

static Action* actions[256];
static int nactions;

/* ---- paths ---- */
static char* paths[1024];
static int npaths;
static XrPath path_of(const char* s) {
    for (int i = 0; i < npaths; i++) if (!strcmp(paths[i], s)) return i + 1;
    if (npaths == 1024) return XR_NULL_PATH;
    paths[npaths++] = strdup(s);
    return npaths;
}
static const char* path_str(XrPath p) { return (p >= 1 && p <= (XrPath)npaths) ? paths[p - 1] : NULL; }
static int slot_of(XrPath p) {
    const char* s = path_str(p);
    if (p == XR_NULL_PATH) return 0;
    return !s ? -1 : !strcmp(s, "/user/hand/left") ? 1 : !strcmp(s, "/user/hand/right") ? 2 : -1;
}

/* Slot of a subaction path the action was created with (XR_NULL_PATH = 0 = both hands), -1 if not. */
static int sub_slot(struct Action* a, XrPath p) {
    int found = p == XR_NULL_PATH;
    for (int i = 0; i < a->nsub; i++) found |= a->sub[i] == p;
    return found ? slot_of(p) : -1;
}

/* ---- events ---- */
static XrEventDataBuffer events[32];
static int ev_head, ev_count;
static void push_state(Session* s, XrSessionState st) {
    s->state = st;
    if (ev_count == 32) return;
    XrEventDataSessionStateChanged* e = (void*)&events[(ev_head + ev_count++) % 32];
    memset(e, 0, sizeof(XrEventDataBuffer));
    e->type = XR_TYPE_EVENT_DATA_SESSION_STATE_CHANGED; e->session = (XrSession)s; e->state = st; e->time = s->time;
}

/* ---- instance ---- */
static XrResult XRAPI_CALL xrGetInstanceProcAddr(XrInstance instance, const char* name, PFN_xrVoidFunction* fn);

static XrResult XRAPI_CALL xrEnumerateInstanceExtensionProperties(const char* layer, uint32_t cap, uint32_t* count, XrExtensionProperties* props) {
    if (layer && *layer) return XR_ERROR_API_LAYER_NOT_PRESENT;
    TWO_CALL(cap, count, props, 1);
    NEED(props[0].type == XR_TYPE_EXTENSION_PROPERTIES);
    strcpy(props[0].extensionName, "XR_KHR_D3D11_enable");
    props[0].extensionVersion = 5;
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrCreateInstance(const XrInstanceCreateInfo* ci, XrInstance* out) {
    NEED(ci && out && ci->type == XR_TYPE_INSTANCE_CREATE_INFO);
    if (XR_VERSION_MAJOR(ci->applicationInfo.apiVersion) != 1) return XR_ERROR_API_VERSION_UNSUPPORTED;
    if (!ci->applicationInfo.applicationName[0]) return XR_ERROR_NAME_INVALID;
    Instance* inst = calloc(1, sizeof *inst);
    char ext[256] = "";
    for (uint32_t i = 0; i < ci->enabledExtensionCount; i++) {
        if (strcmp(ci->enabledExtensionNames[i], "XR_KHR_D3D11_enable")) { free(inst); return XR_ERROR_EXTENSION_NOT_PRESENT; }
        inst->d3d11 = 1;
        snprintf(ext + strlen(ext), sizeof ext - strlen(ext), "%s%s", i ? ", " : "", ci->enabledExtensionNames[i]);
    }
    inst->kind = H_INSTANCE;
    *out = (XrInstance)inst;
    logf_("instance created: app '%s' %u, engine '%s', extensions: %s", ci->applicationInfo.applicationName,
          ci->applicationInfo.applicationVersion, ci->applicationInfo.engineName, ext[0] ? ext : "none");
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrDestroyInstance(XrInstance instance) {
    GET(Instance, inst, instance, H_INSTANCE);
    inst->kind = 0;
    logf_("instance destroyed");
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrGetInstanceProperties(XrInstance instance, XrInstanceProperties* p) {
    GET(Instance, inst, instance, H_INSTANCE); (void)inst;
    NEED(p && p->type == XR_TYPE_INSTANCE_PROPERTIES);
    p->runtimeVersion = XR_MAKE_VERSION(0, 1, 0);
    snprintf(p->runtimeName, XR_MAX_RUNTIME_NAME_SIZE, "MimesisVR stand-in runtime");
    return XR_SUCCESS;
}


static XrResult XRAPI_CALL xrPollEvent(XrInstance instance, XrEventDataBuffer* ev) {
    GET(Instance, inst, instance, H_INSTANCE); (void)inst;
    NEED(ev && ev->type == XR_TYPE_EVENT_DATA_BUFFER);
    if (!ev_count) return XR_EVENT_UNAVAILABLE;
    *ev = events[ev_head];
    ev_head = (ev_head + 1) % 32; ev_count--;
    return XR_SUCCESS;
}

/* ---- system ---- */
#define SYSTEM_ID 1
static XrResult XRAPI_CALL xrGetSystem(XrInstance instance, const XrSystemGetInfo* gi, XrSystemId* id) {
    GET(Instance, inst, instance, H_INSTANCE); (void)inst;
    NEED(gi && id && gi->type == XR_TYPE_SYSTEM_GET_INFO);
    if (gi->formFactor != XR_FORM_FACTOR_HEAD_MOUNTED_DISPLAY) return XR_ERROR_FORM_FACTOR_UNSUPPORTED;
    *id = SYSTEM_ID;
    return XR_SUCCESS;
}


static XrResult XRAPI_CALL xrEnumerateViewConfigurationViews(XrInstance instance, XrSystemId id, XrViewConfigurationType vt,
                                                             uint32_t cap, uint32_t* count, XrViewConfigurationView* views) {
    GET(Instance, inst, instance, H_INSTANCE); (void)inst;
    if (id != SYSTEM_ID) return XR_ERROR_SYSTEM_INVALID;
    if (vt != XR_VIEW_CONFIGURATION_TYPE_PRIMARY_STEREO) return XR_ERROR_VIEW_CONFIGURATION_TYPE_UNSUPPORTED;
    TWO_CALL(cap, count, views, 2);
    for (int i = 0; i < 2; i++) {
        NEED(views[i].type == XR_TYPE_VIEW_CONFIGURATION_VIEW);
        views[i].recommendedImageRectWidth = 1440; views[i].recommendedImageRectHeight = 1584;
        views[i].maxImageRectWidth = views[i].maxImageRectHeight = 4096;
        views[i].recommendedSwapchainSampleCount = 1; views[i].maxSwapchainSampleCount = 4;
    }
    return XR_SUCCESS;
}


static XrResult XRAPI_CALL xrGetD3D11GraphicsRequirementsKHR(XrInstance instance, XrSystemId id, GraphicsRequirementsD3D11* r) {
    GET(Instance, inst, instance, H_INSTANCE);
    if (id != SYSTEM_ID) return XR_ERROR_SYSTEM_INVALID;
    NEED(r && r->type == TYPE_REQS_D3D11);
    memset(r->adapterLuid, 0, 8); r->adapterLuid[0] = 1;
    r->minFeatureLevel = 0xb000; /* D3D_FEATURE_LEVEL_11_0 */
    inst->gotReqs = 1;
    return XR_SUCCESS;
}

/* ---- session ---- */
static XrResult XRAPI_CALL xrCreateSession(XrInstance instance, const XrSessionCreateInfo* ci, XrSession* out) {
    GET(Instance, inst, instance, H_INSTANCE);
    NEED(ci && out && ci->type == XR_TYPE_SESSION_CREATE_INFO);
    if (ci->systemId != SYSTEM_ID) return XR_ERROR_SYSTEM_INVALID;
    const XrBaseInStructure* b = ci->next;
    while (b && b->type != TYPE_BINDING_D3D11) b = b->next;
    if (!inst->d3d11 || !b || !((const GraphicsBindingD3D11*)b)->device) return XR_ERROR_GRAPHICS_DEVICE_INVALID;
    if (!inst->gotReqs) return XR_ERROR_GRAPHICS_REQUIREMENTS_CALL_MISSING;
    Session* s = calloc(1, sizeof *s);
    s->kind = H_SESSION; s->inst = inst;
    *out = (XrSession)s;
    logf_("session created (D3D11)");
    push_state(s, XR_SESSION_STATE_IDLE); push_state(s, XR_SESSION_STATE_READY);
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrDestroySession(XrSession session) {
    GET(Session, s, session, H_SESSION);
    if (s->running) logf_("session destroyed while running, after %d frames", s->frames);
    else logf_("session destroyed");
    s->kind = 0;
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrBeginSession(XrSession session, const XrSessionBeginInfo* bi) {
    GET(Session, s, session, H_SESSION);
    NEED(bi && bi->type == XR_TYPE_SESSION_BEGIN_INFO);
    if (bi->primaryViewConfigurationType != XR_VIEW_CONFIGURATION_TYPE_PRIMARY_STEREO) return XR_ERROR_VIEW_CONFIGURATION_TYPE_UNSUPPORTED;
    if (s->running) return XR_ERROR_SESSION_RUNNING;
    if (s->state != XR_SESSION_STATE_READY) return XR_ERROR_SESSION_NOT_READY;
    s->running = 1; s->frames = 0; s->waited = s->begun = 0; s->layers[0] = 0;
    logf_("session begun (PRIMARY_STEREO)");
    push_state(s, XR_SESSION_STATE_SYNCHRONIZED); push_state(s, XR_SESSION_STATE_VISIBLE); push_state(s, XR_SESSION_STATE_FOCUSED);
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrRequestExitSession(XrSession session) {
    GET(Session, s, session, H_SESSION);
    if (!s->running) return XR_ERROR_SESSION_NOT_RUNNING;
    if (!s->exitRequested) {
        s->exitRequested = 1;
        logf_("session exit requested");
        if (s->state == XR_SESSION_STATE_FOCUSED) push_state(s, XR_SESSION_STATE_VISIBLE);
        if (s->state == XR_SESSION_STATE_VISIBLE) push_state(s, XR_SESSION_STATE_SYNCHRONIZED);
        push_state(s, XR_SESSION_STATE_STOPPING);
    }
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrEndSession(XrSession session) {
    GET(Session, s, session, H_SESSION);
    if (!s->running) return XR_ERROR_SESSION_NOT_RUNNING;
    if (s->state != XR_SESSION_STATE_STOPPING) return XR_ERROR_SESSION_NOT_STOPPING;
    s->running = 0;
    logf_("session ended after %d frames", s->frames);
    push_state(s, XR_SESSION_STATE_IDLE);
    if (s->exitRequested) push_state(s, XR_SESSION_STATE_EXITING);
    return XR_SUCCESS;
}

/* ---- spaces ---- */
static XrResult XRAPI_CALL xrCreateReferenceSpace(XrSession session, const XrReferenceSpaceCreateInfo* ci, XrSpace* out) {
    GET(Session, s, session, H_SESSION);
    NEED(ci && out && ci->type == XR_TYPE_REFERENCE_SPACE_CREATE_INFO);
    if (ci->referenceSpaceType < XR_REFERENCE_SPACE_TYPE_VIEW || ci->referenceSpaceType > XR_REFERENCE_SPACE_TYPE_STAGE)
        return XR_ERROR_REFERENCE_SPACE_UNSUPPORTED;
    if (!pose_ok(&ci->poseInReferenceSpace)) return XR_ERROR_POSE_INVALID;
    Space* sp = calloc(1, sizeof *sp);
    sp->kind = H_SPACE; sp->s = s; sp->ref = ci->referenceSpaceType; sp->offset = ci->poseInReferenceSpace;
    *out = (XrSpace)sp;
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrCreateActionSpace(XrSession session, const XrActionSpaceCreateInfo* ci, XrSpace* out) {
    GET(Session, s, session, H_SESSION);
    NEED(ci && out && ci->type == XR_TYPE_ACTION_SPACE_CREATE_INFO);
    GET(struct Action, a, ci->action, H_ACTION);
    if (a->type != XR_ACTION_TYPE_POSE_INPUT) return XR_ERROR_ACTION_TYPE_MISMATCH;
    int slot = sub_slot(a, ci->subactionPath);
    if (slot < 0) return XR_ERROR_PATH_UNSUPPORTED;
    if (!pose_ok(&ci->poseInActionSpace)) return XR_ERROR_POSE_INVALID;
    Space* sp = calloc(1, sizeof *sp);
    sp->kind = H_SPACE; sp->s = s; sp->action = a; sp->sub = ci->subactionPath; sp->offset = ci->poseInActionSpace;
    *out = (XrSpace)sp;
    return XR_SUCCESS;
}

static XrResult destroy(uint64_t h, int kind) {
    int* p = get(h, kind);
    if (!p) return XR_ERROR_HANDLE_INVALID;
    *p = 0;
    return XR_SUCCESS;
}
static XrResult XRAPI_CALL xrDestroySpace(XrSpace space) { return destroy((uintptr_t)space, H_SPACE); }

/* Pose of a space in the tracking space (LOCAL = STAGE = tracking origin, VIEW = head).
 * Action spaces follow the grip/aim pose their action was active on at the last xrSyncActions. */
static int space_pose(Space* sp, XrPosef* out) {
    static const XrPosef id = { { 0, 0, 0, 1 }, { 0, 0, 0 } };
    XrPosef base = id;
    if (sp->ref == XR_REFERENCE_SPACE_TYPE_VIEW) base = head_pose;
    if (sp->action) {
        struct Action* a = sp->action;
        int slot = slot_of(sp->sub), ok = 0;
        if (!a->set->attached || !a->st[slot].active) return 0;
        for (int i = 0; i < a->nb && !ok; i++) {
            int hand, in, comp;
            if (strcmp(path_str(a->prof[i]), TOUCH_PROFILE) || !resolve(path_str(a->bind[i]), &hand, &in, &comp)) continue;
            if ((slot && hand != slot - 1) || (in != IN_GRIP && in != IN_AIM)) continue;
            base = hand_pose[hand][in - IN_GRIP]; ok = 1;
        }
        if (!ok) return 0;
    }
    *out = pmul(base, sp->offset);
    return 1;
}

static XrResult XRAPI_CALL xrLocateSpace(XrSpace space, XrSpace baseSpace, XrTime time, XrSpaceLocation* loc) {
    GET(Space, sp, space, H_SPACE);
    GET(Space, bs, baseSpace, H_SPACE);
    NEED(loc && loc->type == XR_TYPE_SPACE_LOCATION);
    if (time <= 0) return XR_ERROR_TIME_INVALID;
    XrPosef a, b;
    loc->locationFlags = 0;
    if (!space_pose(sp, &a) || !space_pose(bs, &b)) return XR_SUCCESS;
    loc->pose = pmul(pinv(b), a);
    loc->locationFlags = XR_SPACE_LOCATION_ORIENTATION_VALID_BIT | XR_SPACE_LOCATION_POSITION_VALID_BIT |
                         XR_SPACE_LOCATION_ORIENTATION_TRACKED_BIT | XR_SPACE_LOCATION_POSITION_TRACKED_BIT;
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrLocateViews(XrSession session, const XrViewLocateInfo* li, XrViewState* vs, uint32_t cap, uint32_t* count, XrView* views) {
    GET(Session, s, session, H_SESSION); (void)s;
    NEED(li && vs && li->type == XR_TYPE_VIEW_LOCATE_INFO && vs->type == XR_TYPE_VIEW_STATE);
    GET(Space, sp, li->space, H_SPACE);
    if (li->viewConfigurationType != XR_VIEW_CONFIGURATION_TYPE_PRIMARY_STEREO) return XR_ERROR_VIEW_CONFIGURATION_TYPE_UNSUPPORTED;
    if (li->displayTime <= 0) return XR_ERROR_TIME_INVALID;
    TWO_CALL(cap, count, views, 2);
    XrPosef base; int ok = space_pose(sp, &base);
    vs->viewStateFlags = ok ? XR_VIEW_STATE_ORIENTATION_VALID_BIT | XR_VIEW_STATE_POSITION_VALID_BIT |
                              XR_VIEW_STATE_ORIENTATION_TRACKED_BIT | XR_VIEW_STATE_POSITION_TRACKED_BIT : 0;
    for (int i = 0; i < 2; i++) {
        NEED(views[i].type == XR_TYPE_VIEW);
        XrPosef eye = { { 0, 0, 0, 1 }, { i ? 0.032f : -0.032f, 0, 0 } };
        XrFovf fov = { -0.8f, 0.8f, 0.85f, -0.85f };
        views[i].pose = ok ? pmul(pinv(base), pmul(head_pose, eye)) : eye;
        views[i].fov = fov;
    }
    return XR_SUCCESS;
}

/* ---- swapchains ---- */
static const int64_t formats[4] = { 29, 91, 28, 87 }; /* DXGI R8G8B8A8_UNORM_SRGB, B8G8R8A8_UNORM_SRGB, R8G8B8A8_UNORM, B8G8R8A8_UNORM */


static XrResult XRAPI_CALL xrCreateSwapchain(XrSession session, const XrSwapchainCreateInfo* ci, XrSwapchain* out) {
    GET(Session, s, session, H_SESSION);
    NEED(ci && out && ci->type == XR_TYPE_SWAPCHAIN_CREATE_INFO);
    int known = 0;
    for (int i = 0; i < 4; i++) known |= formats[i] == ci->format;
    if (!known) return XR_ERROR_SWAPCHAIN_FORMAT_UNSUPPORTED;
    NEED(ci->width > 0 && ci->height > 0 && ci->width <= 4096 && ci->height <= 4096);
    NEED(ci->sampleCount >= 1 && ci->sampleCount <= 4 && ci->arraySize >= 1 && ci->mipCount >= 1);
    NEED(ci->faceCount == 1 || ci->faceCount == 6);
    Swapchain* sc = calloc(1, sizeof *sc);
    sc->kind = H_SWAPCHAIN; sc->s = s; sc->w = ci->width; sc->h = ci->height; sc->format = ci->format;
    *out = (XrSwapchain)sc;
    logf_("swapchain created: %ux%u format %lld, %u sample(s), 3 images", ci->width, ci->height, (long long)ci->format, ci->sampleCount);
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrDestroySwapchain(XrSwapchain swapchain) { return destroy((uintptr_t)swapchain, H_SWAPCHAIN); }

static XrResult XRAPI_CALL xrEnumerateSwapchainImages(XrSwapchain swapchain, uint32_t cap, uint32_t* count, XrSwapchainImageBaseHeader* images) {
    GET(Swapchain, sc, swapchain, H_SWAPCHAIN);
    TWO_CALL(cap, count, images, 3);
    SwapchainImageD3D11* img = (SwapchainImageD3D11*)images;
    for (int i = 0; i < 3; i++) NEED(img[i].type == TYPE_IMAGE_D3D11);
    for (int i = 0; i < 3; i++) img[i].texture = &sc->tex[i]; /* placeholder ID3D11Texture2D*, distinct per image */
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrAcquireSwapchainImage(XrSwapchain swapchain, const XrSwapchainImageAcquireInfo* ai, uint32_t* index) {
    GET(Swapchain, sc, swapchain, H_SWAPCHAIN);
    NEED(index && (!ai || ai->type == XR_TYPE_SWAPCHAIN_IMAGE_ACQUIRE_INFO));
    if (sc->nacq == 3) return XR_ERROR_CALL_ORDER_INVALID;
    *index = sc->next;
    sc->next = (sc->next + 1) % 3; sc->nacq++;
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrWaitSwapchainImage(XrSwapchain swapchain, const XrSwapchainImageWaitInfo* wi) {
    GET(Swapchain, sc, swapchain, H_SWAPCHAIN);
    NEED(wi && wi->type == XR_TYPE_SWAPCHAIN_IMAGE_WAIT_INFO);
    if (sc->nacq == 0 || sc->waited) return XR_ERROR_CALL_ORDER_INVALID;
    sc->waited = 1;
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrReleaseSwapchainImage(XrSwapchain swapchain, const XrSwapchainImageReleaseInfo* ri) {
    GET(Swapchain, sc, swapchain, H_SWAPCHAIN);
    NEED(!ri || ri->type == XR_TYPE_SWAPCHAIN_IMAGE_RELEASE_INFO);
    if (!sc->waited) return XR_ERROR_CALL_ORDER_INVALID;
    sc->waited = 0; sc->nacq--; sc->released = 1;
    return XR_SUCCESS;
}

/* ---- frame loop ---- */
static XrResult XRAPI_CALL xrWaitFrame(XrSession session, const XrFrameWaitInfo* wi, XrFrameState* fs) {
    GET(Session, s, session, H_SESSION);
    NEED(fs && fs->type == XR_TYPE_FRAME_STATE && (!wi || wi->type == XR_TYPE_FRAME_WAIT_INFO));
    if (!s->running) return XR_ERROR_SESSION_NOT_RUNNING;
    s->time += FRAME_NS; s->waited = 1;
    fs->predictedDisplayTime = s->time; fs->predictedDisplayPeriod = FRAME_NS; fs->shouldRender = XR_TRUE;
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrBeginFrame(XrSession session, const XrFrameBeginInfo* bi) {
    GET(Session, s, session, H_SESSION);
    NEED(!bi || bi->type == XR_TYPE_FRAME_BEGIN_INFO);
    if (!s->running) return XR_ERROR_SESSION_NOT_RUNNING;
    if (!s->waited) return XR_ERROR_CALL_ORDER_INVALID;
    s->waited = 0;
    if (s->begun) return XR_FRAME_DISCARDED;
    s->begun = 1;
    return XR_SUCCESS;
}

static XrResult check_sub(const XrSwapchainSubImage* si, char* desc, size_t n, const char* what) {
    Swapchain* sc = get((uint64_t)(uintptr_t)si->swapchain, H_SWAPCHAIN);
    if (!sc) return XR_ERROR_HANDLE_INVALID;
    if (!sc->released) return XR_ERROR_LAYER_INVALID;
    const XrRect2Di* r = &si->imageRect;
    if (r->offset.x < 0 || r->offset.y < 0 || r->extent.width <= 0 || r->extent.height <= 0 ||
        r->offset.x + r->extent.width > sc->w || r->offset.y + r->extent.height > sc->h)
        return XR_ERROR_SWAPCHAIN_RECT_INVALID;
    snprintf(desc, n, "%s %dx%d", what, r->extent.width, r->extent.height);
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrEndFrame(XrSession session, const XrFrameEndInfo* ei) {
    GET(Session, s, session, H_SESSION);
    NEED(ei && ei->type == XR_TYPE_FRAME_END_INFO);
    if (!s->running) return XR_ERROR_SESSION_NOT_RUNNING;
    if (!s->begun) return XR_ERROR_CALL_ORDER_INVALID;
    if (ei->displayTime <= 0) return XR_ERROR_TIME_INVALID;
    if (ei->environmentBlendMode != XR_ENVIRONMENT_BLEND_MODE_OPAQUE) return XR_ERROR_ENVIRONMENT_BLEND_MODE_UNSUPPORTED;
    if (ei->layerCount > XR_MIN_COMPOSITION_LAYERS_SUPPORTED) return XR_ERROR_LAYER_LIMIT_EXCEEDED;
    NEED(ei->layerCount == 0 || ei->layers);
    char sum[256], one[64];
    snprintf(sum, sizeof sum, "%u layers", ei->layerCount);
    for (uint32_t i = 0; i < ei->layerCount; i++) {
        const XrCompositionLayerBaseHeader* l = ei->layers[i];
        XrResult r = XR_SUCCESS;
        if (!l) return XR_ERROR_LAYER_INVALID;
        if (!get((uint64_t)(uintptr_t)l->space, H_SPACE)) return XR_ERROR_HANDLE_INVALID;
        if (l->type == XR_TYPE_COMPOSITION_LAYER_PROJECTION) {
            const XrCompositionLayerProjection* p = (const void*)l;
            if (p->viewCount != 2 || !p->views) return XR_ERROR_VALIDATION_FAILURE;
            for (int v = 0; v < 2 && r == XR_SUCCESS; v++) {
                if (p->views[v].type != XR_TYPE_COMPOSITION_LAYER_PROJECTION_VIEW || !pose_ok(&p->views[v].pose)) return XR_ERROR_VALIDATION_FAILURE;
                r = check_sub(&p->views[v].subImage, one, sizeof one, "");
            }
            snprintf(one, sizeof one, "projection 2 views");
        } else if (l->type == XR_TYPE_COMPOSITION_LAYER_QUAD) {
            const XrCompositionLayerQuad* q = (const void*)l;
            if (!pose_ok(&q->pose)) return XR_ERROR_POSE_INVALID;
            NEED(q->size.width > 0 && q->size.height > 0);
            r = check_sub(&q->subImage, one, sizeof one, "quad");
        } else {
            snprintf(one, sizeof one, "type %d", (int)l->type);
        }
        if (r != XR_SUCCESS) return r;
        snprintf(sum + strlen(sum), sizeof sum - strlen(sum), "%s%s", i ? ", " : " (", one);
    }
    if (ei->layerCount) snprintf(sum + strlen(sum), sizeof sum - strlen(sum), ")");
    s->begun = 0; s->frames++;
    if (s->frames == 1 || strcmp(sum, s->layers)) logf_("frame %d: %s", s->frames, sum);
    if (s->frames % 90 == 0) logf_("frame %d ended", s->frames);
    snprintf(s->layers, sizeof s->layers, "%s", sum);
    return XR_SUCCESS;
}

/* ---- actions ---- */
static XrResult XRAPI_CALL xrStringToPath(XrInstance instance, const char* str, XrPath* out) {
    GET(Instance, inst, instance, H_INSTANCE); (void)inst;
    NEED(str && out);
    size_t n = strlen(str);
    if (n == 0 || n >= XR_MAX_PATH_LENGTH || str[0] != '/' || str[n - 1] == '/' || strstr(str, "//")) return XR_ERROR_PATH_FORMAT_INVALID;
    for (const char* c = str; *c; c++)
        if (!((*c >= 'a' && *c <= 'z') || (*c >= '0' && *c <= '9') || strchr("/-_.", *c))) return XR_ERROR_PATH_FORMAT_INVALID;
    if (!(*out = path_of(str))) return XR_ERROR_PATH_COUNT_EXCEEDED;
    return XR_SUCCESS;
}


static XrResult XRAPI_CALL xrCreateActionSet(XrInstance instance, const XrActionSetCreateInfo* ci, XrActionSet* out) {
    GET(Instance, inst, instance, H_INSTANCE); (void)inst;
    NEED(ci && out && ci->type == XR_TYPE_ACTION_SET_CREATE_INFO);
    if (!ci->actionSetName[0]) return XR_ERROR_NAME_INVALID;
    if (!ci->localizedActionSetName[0]) return XR_ERROR_LOCALIZED_NAME_INVALID;
    ActionSet* as = calloc(1, sizeof *as);
    as->kind = H_ACTIONSET;
    *out = (XrActionSet)as;
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrDestroyActionSet(XrActionSet actionSet) {
    GET(ActionSet, as, actionSet, H_ACTIONSET);
    as->kind = 0;
    for (int i = 0; i < nactions; i++) if (actions[i]->set == as) actions[i]->kind = 0;
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrCreateAction(XrActionSet actionSet, const XrActionCreateInfo* ci, XrAction* out) {
    GET(ActionSet, as, actionSet, H_ACTIONSET);
    NEED(ci && out && ci->type == XR_TYPE_ACTION_CREATE_INFO);
    if (as->attached) return XR_ERROR_ACTIONSETS_ALREADY_ATTACHED;
    if (!ci->actionName[0]) return XR_ERROR_NAME_INVALID;
    if (!ci->localizedActionName[0]) return XR_ERROR_LOCALIZED_NAME_INVALID;
    NEED((ci->actionType >= XR_ACTION_TYPE_BOOLEAN_INPUT && ci->actionType <= XR_ACTION_TYPE_POSE_INPUT) ||
         ci->actionType == XR_ACTION_TYPE_VIBRATION_OUTPUT);
    if (ci->countSubactionPaths > 2 || nactions == 256) return XR_ERROR_LIMIT_REACHED;
    for (uint32_t i = 0; i < ci->countSubactionPaths; i++)
        if (slot_of(ci->subactionPaths[i]) <= 0) return XR_ERROR_PATH_UNSUPPORTED;
    struct Action* a = calloc(1, sizeof *a);
    a->kind = H_ACTION; a->set = as; a->type = ci->actionType; a->nsub = ci->countSubactionPaths;
    for (int i = 0; i < a->nsub; i++) a->sub[i] = ci->subactionPaths[i];
    actions[nactions++] = a;
    *out = (XrAction)a;
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrSuggestInteractionProfileBindings(XrInstance instance, const XrInteractionProfileSuggestedBinding* sb) {
    GET(Instance, inst, instance, H_INSTANCE); (void)inst;
    NEED(sb && sb->type == XR_TYPE_INTERACTION_PROFILE_SUGGESTED_BINDING && sb->countSuggestedBindings > 0 && sb->suggestedBindings);
    const char* prof = path_str(sb->interactionProfile);
    if (!prof) return XR_ERROR_PATH_INVALID;
    if (strncmp(prof, "/interaction_profiles/", 22)) return XR_ERROR_PATH_UNSUPPORTED;
    int touch = !strcmp(prof, TOUCH_PROFILE);
    for (uint32_t i = 0; i < sb->countSuggestedBindings; i++) {
        struct Action* a = get((uint64_t)(uintptr_t)sb->suggestedBindings[i].action, H_ACTION);
        const char* b = path_str(sb->suggestedBindings[i].binding);
        int hand, in, comp;
        if (!a) return XR_ERROR_HANDLE_INVALID;
        if (!b) return XR_ERROR_PATH_INVALID;
        if (a->set->attached) return XR_ERROR_ACTIONSETS_ALREADY_ATTACHED;
        if (touch && !resolve(b, &hand, &in, &comp)) return XR_ERROR_PATH_UNSUPPORTED;
    }
    /* A new suggestion for a profile replaces the previous one. */
    for (int k = 0, m = 0; k < nactions; k++, m = 0) {
        for (int j = 0; j < actions[k]->nb; j++)
            if (actions[k]->prof[j] != sb->interactionProfile) { actions[k]->prof[m] = actions[k]->prof[j]; actions[k]->bind[m++] = actions[k]->bind[j]; }
        actions[k]->nb = m;
    }
    for (uint32_t i = 0; i < sb->countSuggestedBindings; i++) {
        struct Action* a = (struct Action*)sb->suggestedBindings[i].action;
        if (a->nb == 16) return XR_ERROR_LIMIT_REACHED;
        a->prof[a->nb] = sb->interactionProfile; a->bind[a->nb++] = sb->suggestedBindings[i].binding;
    }
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrAttachSessionActionSets(XrSession session, const XrSessionActionSetsAttachInfo* ai) {
    GET(Session, s, session, H_SESSION);
    NEED(ai && ai->type == XR_TYPE_SESSION_ACTION_SETS_ATTACH_INFO && ai->countActionSets > 0 && ai->actionSets);
    if (s->attached) return XR_ERROR_ACTIONSETS_ALREADY_ATTACHED;
    for (uint32_t i = 0; i < ai->countActionSets; i++) { GET(ActionSet, as, ai->actionSets[i], H_ACTIONSET); (void)as; }
    for (uint32_t i = 0; i < ai->countActionSets; i++) ((ActionSet*)ai->actionSets[i])->attached = s;
    s->attached = 1;
    if (ev_count < 32) {
        XrEventDataInteractionProfileChanged* e = (void*)&events[(ev_head + ev_count++) % 32];
        memset(e, 0, sizeof(XrEventDataBuffer));
        e->type = XR_TYPE_EVENT_DATA_INTERACTION_PROFILE_CHANGED; e->session = session;
    }
    return XR_SUCCESS;
}

/* Current value of an action for a slot (0 = both hands, 1 left, 2 right) from its touch
 * bindings: booleans OR (inputs > 0.5), floats and vectors take the largest magnitude. */
static State compute(struct Action* a, int slot) {
    State st = { { 0, 0 }, 0, 0, 0 };
    for (int i = 0; i < a->nb; i++) {
        int hand, in, comp;
        if (strcmp(path_str(a->prof[i]), TOUCH_PROFILE) || !resolve(path_str(a->bind[i]), &hand, &in, &comp)) continue;
        if (slot && hand != slot - 1) continue;
        int pose = in == IN_GRIP || in == IN_AIM, hap = in == IN_HAPTIC;
        if ((a->type == XR_ACTION_TYPE_POSE_INPUT) != pose || (a->type == XR_ACTION_TYPE_VIBRATION_OUTPUT) != hap) continue;
        if (a->type == XR_ACTION_TYPE_VECTOR2F_INPUT && (in != IN_STICK || comp >= 0)) continue;
        st.active = 1;
        float x = in_val[hand][in][comp > 0], y = in_val[hand][in][1];
        if (a->type == XR_ACTION_TYPE_BOOLEAN_INPUT) {
            if (in == IN_STICK && comp < 0) x = (float)sq(x * x + y * y);
            if (x > 0.5f) st.v[0] = 1;
        } else if (a->type == XR_ACTION_TYPE_FLOAT_INPUT) {
            if (in == IN_STICK && comp < 0) continue;
            if ((x < 0 ? -x : x) > (st.v[0] < 0 ? -st.v[0] : st.v[0])) st.v[0] = x;
        } else if (a->type == XR_ACTION_TYPE_VECTOR2F_INPUT) {
            if (x * x + y * y > st.v[0] * st.v[0] + st.v[1] * st.v[1]) { st.v[0] = x; st.v[1] = y; }
        }
    }
    return st;
}

static XrResult XRAPI_CALL xrSyncActions(XrSession session, const XrActionsSyncInfo* si) {
    GET(Session, s, session, H_SESSION);
    NEED(si && si->type == XR_TYPE_ACTIONS_SYNC_INFO && (si->countActiveActionSets == 0 || si->activeActionSets));
    for (uint32_t i = 0; i < si->countActiveActionSets; i++) {
        GET(ActionSet, as, si->activeActionSets[i].actionSet, H_ACTIONSET);
        if (as->attached != s) return XR_ERROR_ACTIONSET_NOT_ATTACHED;
    }
    if (!s->running) return XR_ERROR_SESSION_NOT_RUNNING;
    int focused = s->state == XR_SESSION_STATE_FOCUSED;
    for (int k = 0; k < nactions; k++) {
        struct Action* a = actions[k];
        int on = 0;
        if (a->kind != H_ACTION || a->set->attached != s) continue;
        for (uint32_t i = 0; i < si->countActiveActionSets; i++) on |= (ActionSet*)si->activeActionSets[i].actionSet == a->set;
        for (int slot = 0; slot < 3; slot++) {
            State prev = a->st[slot], st = { { 0, 0 }, 0, 0, 0 };
            if (on && focused) st = compute(a, slot);
            st.changed = st.active && prev.active && (st.v[0] != prev.v[0] || st.v[1] != prev.v[1]);
            st.at = st.changed ? s->time : prev.at;
            a->st[slot] = st;
        }
    }
    return focused ? XR_SUCCESS : XR_SESSION_NOT_FOCUSED;
}

/* Validates a state query and returns the action's synced state for the requested subaction path. */
static XrResult get_state(XrSession session, const XrActionStateGetInfo* gi, XrActionType type, State** out) {
    GET(Session, s, session, H_SESSION);
    NEED(gi && gi->type == XR_TYPE_ACTION_STATE_GET_INFO);
    GET(struct Action, a, gi->action, H_ACTION);
    if (a->set->attached != s) return XR_ERROR_ACTIONSET_NOT_ATTACHED;
    if (a->type != type) return XR_ERROR_ACTION_TYPE_MISMATCH;
    int slot = sub_slot(a, gi->subactionPath);
    if (slot < 0) return XR_ERROR_PATH_UNSUPPORTED;
    *out = &a->st[slot];
    return XR_SUCCESS;
}

#define STATE_FN(name, T, stype, atype, fill) \
    static XrResult XRAPI_CALL name(XrSession session, const XrActionStateGetInfo* gi, T* st) { \
        State* s; XrResult r; \
        NEED(st && st->type == stype); \
        if ((r = get_state(session, gi, atype, &s)) != XR_SUCCESS) return r; \
        fill; st->isActive = s->active; \
        return XR_SUCCESS; \
    }
#define FILL(cur) cur; st->changedSinceLastSync = s->changed; st->lastChangeTime = s->at
STATE_FN(xrGetActionStateBoolean, XrActionStateBoolean, XR_TYPE_ACTION_STATE_BOOLEAN, XR_ACTION_TYPE_BOOLEAN_INPUT,
         FILL(st->currentState = s->v[0] != 0))
STATE_FN(xrGetActionStateFloat, XrActionStateFloat, XR_TYPE_ACTION_STATE_FLOAT, XR_ACTION_TYPE_FLOAT_INPUT,
         FILL(st->currentState = s->v[0]))
STATE_FN(xrGetActionStateVector2f, XrActionStateVector2f, XR_TYPE_ACTION_STATE_VECTOR2F, XR_ACTION_TYPE_VECTOR2F_INPUT,
         FILL(st->currentState.x = s->v[0]; st->currentState.y = s->v[1]))

/* Logs a vibration on every hand the action's touch bindings reach. */
static XrResult haptic(XrSession session, const XrHapticActionInfo* hi, const XrHapticVibration* vib) {
    GET(Session, s, session, H_SESSION);
    NEED(hi && hi->type == XR_TYPE_HAPTIC_ACTION_INFO);
    GET(struct Action, a, hi->action, H_ACTION);
    if (a->set->attached != s) return XR_ERROR_ACTIONSET_NOT_ATTACHED;
    if (a->type != XR_ACTION_TYPE_VIBRATION_OUTPUT) return XR_ERROR_ACTION_TYPE_MISMATCH;
    int slot = sub_slot(a, hi->subactionPath);
    if (slot < 0) return XR_ERROR_PATH_UNSUPPORTED;
    if (!s->running) return XR_ERROR_SESSION_NOT_RUNNING;
    if (s->state != XR_SESSION_STATE_FOCUSED) return XR_SESSION_NOT_FOCUSED;
    int done[2] = { 0, 0 };
    for (int i = 0; i < a->nb; i++) {
        int hand, in, comp;
        if (strcmp(path_str(a->prof[i]), TOUCH_PROFILE) || !resolve(path_str(a->bind[i]), &hand, &in, &comp)) continue;
        if (in != IN_HAPTIC || (slot && hand != slot - 1) || done[hand]) continue;
        done[hand] = 1;
        if (vib->duration <= 0) logf_("haptic %s min s amp %.2f freq %.0f Hz", hand_names[hand], vib->amplitude, vib->frequency);
        else logf_("haptic %s %.3f s amp %.2f freq %.0f Hz", hand_names[hand], vib->duration / 1e9, vib->amplitude, vib->frequency);
    }
    return XR_SUCCESS;
}

static XrResult XRAPI_CALL xrApplyHapticFeedback(XrSession session, const XrHapticActionInfo* hi, const XrHapticBaseHeader* h) {
    NEED(h && h->type == XR_TYPE_HAPTIC_VIBRATION);
    const XrHapticVibration* v = (const void*)h;
    NEED(v->amplitude >= 0 && v->amplitude <= 1 && v->frequency >= 0);
    return haptic(session, hi, v);
}



/* ---- dispatch ---- */
#define FN(name) { #name, (PFN_xrVoidFunction)name }
static const struct { const char* name; PFN_xrVoidFunction fn; } table[] = {
    FN(xrGetInstanceProcAddr), FN(xrEnumerateInstanceExtensionProperties),
    FN(xrCreateInstance), FN(xrDestroyInstance), FN(xrGetInstanceProperties),
    FN(xrPollEvent), FN(xrGetSystem),
    FN(xrEnumerateViewConfigurationViews),
    FN(xrCreateSession), FN(xrDestroySession), FN(xrBeginSession), FN(xrEndSession), FN(xrRequestExitSession),
    FN(xrCreateReferenceSpace), FN(xrCreateActionSpace), FN(xrDestroySpace),
    FN(xrLocateSpace), FN(xrLocateViews), FN(xrCreateSwapchain),
    FN(xrDestroySwapchain), FN(xrEnumerateSwapchainImages), FN(xrAcquireSwapchainImage), FN(xrWaitSwapchainImage),
    FN(xrReleaseSwapchainImage), FN(xrWaitFrame), FN(xrBeginFrame), FN(xrEndFrame), FN(xrStringToPath),
    FN(xrCreateActionSet), FN(xrDestroyActionSet), FN(xrCreateAction),
    FN(xrSuggestInteractionProfileBindings), FN(xrAttachSessionActionSets), FN(xrSyncActions),
    FN(xrGetActionStateBoolean), FN(xrGetActionStateFloat), FN(xrGetActionStateVector2f),
    FN(xrApplyHapticFeedback),
    FN(xrGetD3D11GraphicsRequirementsKHR),
};

static XrResult XRAPI_CALL xrGetInstanceProcAddr(XrInstance instance, const char* name, PFN_xrVoidFunction* fn) {
    NEED(name && fn);
    *fn = NULL;
    Instance* inst = get((uint64_t)(uintptr_t)instance, H_INSTANCE);
    int global = !strcmp(name, "xrEnumerateInstanceExtensionProperties") || !strcmp(name, "xrCreateInstance");
    if (!inst && !global && !strcmp(name, "xrGetInstanceProcAddr")) { *fn = (PFN_xrVoidFunction)xrGetInstanceProcAddr; return XR_SUCCESS; }
    if (!inst && !global) return XR_ERROR_HANDLE_INVALID;
    if (!strcmp(name, "xrGetD3D11GraphicsRequirementsKHR") && !(inst && inst->d3d11)) return XR_ERROR_FUNCTION_UNSUPPORTED;
    for (size_t i = 0; i < sizeof table / sizeof table[0]; i++)
        if (!strcmp(table[i].name, name)) { *fn = table[i].fn; return XR_SUCCESS; }
    return XR_ERROR_FUNCTION_UNSUPPORTED;
}

EXPORT XrResult xrNegotiateLoaderRuntimeInterface(const NegotiateLoaderInfo* li, NegotiateRuntimeRequest* rr) {
    if (!li || !rr || li->structType != 1 || rr->structType != 3 || li->minInterfaceVersion > 1 || li->maxInterfaceVersion < 1)
        return XR_ERROR_INITIALIZATION_FAILED;
    rr->runtimeInterfaceVersion = 1;
    rr->runtimeApiVersion = XR_CURRENT_API_VERSION;
    rr->getInstanceProcAddr = xrGetInstanceProcAddr;
    return XR_SUCCESS;
}
