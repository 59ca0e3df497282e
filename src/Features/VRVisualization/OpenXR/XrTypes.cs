/*
 * Declares the OpenXR enums, constants and structs that the mod passes to or reads from the
 * runtime through the delegates in OpenXRAPI. Every struct uses sequential layout, so field order
 * and field types fix the byte offsets the runtime reads, and the marshaler inserts the same
 * alignment padding a C compiler would. Handles and paths are ulong, times and durations are long
 * nanoseconds, XrBool32 values are uint (nonzero means true), and pointers are IntPtr. Callers set
 * type on each struct before a call and leave next zero unless they chain another struct behind
 * it.
 */
using System;
using System.Runtime.InteropServices;

namespace UnityVRMod.Features.VRVisualization.OpenXR
{
    // Values and layouts follow the OpenXR 1.0 headers (x64). Only what the mod passes or reads
    // is declared; every struct starts with type/next, so the runtime can tell them apart.

    public enum XrStructureType
    {
        /// <summary>
        /// The runtime reads type to tell which struct it was handed, so each number must equal the
        /// header's constant exactly.
        /// </summary>
        XR_TYPE_INSTANCE_CREATE_INFO = 3,
        XR_TYPE_SYSTEM_GET_INFO = 4,
        XR_TYPE_VIEW_LOCATE_INFO = 6,
        XR_TYPE_VIEW = 7,
        XR_TYPE_SESSION_CREATE_INFO = 8,
        XR_TYPE_SWAPCHAIN_CREATE_INFO = 9,
        XR_TYPE_SESSION_BEGIN_INFO = 10,
        XR_TYPE_VIEW_STATE = 11,
        XR_TYPE_FRAME_END_INFO = 12,
        XR_TYPE_HAPTIC_VIBRATION = 13,
        XR_TYPE_EVENT_DATA_BUFFER = 16,
        XR_TYPE_EVENT_DATA_INSTANCE_LOSS_PENDING = 17,
        XR_TYPE_EVENT_DATA_SESSION_STATE_CHANGED = 18,
        XR_TYPE_ACTION_STATE_BOOLEAN = 23,
        XR_TYPE_ACTION_STATE_FLOAT = 24,
        XR_TYPE_ACTION_STATE_VECTOR2F = 25,
        XR_TYPE_ACTION_SET_CREATE_INFO = 28,
        XR_TYPE_ACTION_CREATE_INFO = 29,
        XR_TYPE_INSTANCE_PROPERTIES = 32,
        XR_TYPE_FRAME_WAIT_INFO = 33,
        XR_TYPE_COMPOSITION_LAYER_PROJECTION = 35,
        XR_TYPE_COMPOSITION_LAYER_QUAD = 36,
        XR_TYPE_REFERENCE_SPACE_CREATE_INFO = 37,
        XR_TYPE_ACTION_SPACE_CREATE_INFO = 38,
        XR_TYPE_VIEW_CONFIGURATION_VIEW = 41,
        XR_TYPE_SPACE_LOCATION = 42,
        XR_TYPE_FRAME_STATE = 44,
        XR_TYPE_FRAME_BEGIN_INFO = 46,
        XR_TYPE_COMPOSITION_LAYER_PROJECTION_VIEW = 48,
        XR_TYPE_INTERACTION_PROFILE_SUGGESTED_BINDING = 51,
        XR_TYPE_SWAPCHAIN_IMAGE_ACQUIRE_INFO = 55,
        XR_TYPE_SWAPCHAIN_IMAGE_WAIT_INFO = 56,
        XR_TYPE_SWAPCHAIN_IMAGE_RELEASE_INFO = 57,
        XR_TYPE_ACTION_STATE_GET_INFO = 58,
        XR_TYPE_HAPTIC_ACTION_INFO = 59,
        XR_TYPE_SESSION_ACTION_SETS_ATTACH_INFO = 60,
        XR_TYPE_ACTIONS_SYNC_INFO = 61,
        /// <summary>
        /// These three belong to the D3D11 graphics extension rather than the core, which is why
        /// they sit far above the core values.
        /// </summary>
        XR_TYPE_GRAPHICS_BINDING_D3D11_KHR = 1000027000,
        XR_TYPE_SWAPCHAIN_IMAGE_D3D11_KHR = 1000027001,
        XR_TYPE_GRAPHICS_REQUIREMENTS_D3D11_KHR = 1000027002,
    }

    /// <summary>The full core list, so a failing call logs its name rather than a number.</summary>
    public enum XrResult
    {
        /// <summary>
        /// Successes are zero or positive and errors are negative; XrControllerInput.Sync relies on
        /// this when it logs only results below 0. A value missing from this enum still converts,
        /// and ToString then prints the bare number.
        /// </summary>
        XR_SUCCESS = 0,
        XR_TIMEOUT_EXPIRED = 1,
        XR_SESSION_LOSS_PENDING = 3,
        XR_EVENT_UNAVAILABLE = 4,
        XR_SPACE_BOUNDS_UNAVAILABLE = 7,
        /// <summary>
        /// This value is positive, so Sync treats it as a frame without input: it clears buttons,
        /// axes and sticks but writes no warning, since its check is r &lt; 0.
        /// </summary>
        XR_SESSION_NOT_FOCUSED = 8,
        XR_FRAME_DISCARDED = 9,
        XR_ERROR_VALIDATION_FAILURE = -1,
        XR_ERROR_RUNTIME_FAILURE = -2,
        XR_ERROR_OUT_OF_MEMORY = -3,
        XR_ERROR_API_VERSION_UNSUPPORTED = -4,
        XR_ERROR_INITIALIZATION_FAILED = -6,
        XR_ERROR_FUNCTION_UNSUPPORTED = -7,
        XR_ERROR_FEATURE_UNSUPPORTED = -8,
        XR_ERROR_EXTENSION_NOT_PRESENT = -9,
        XR_ERROR_LIMIT_REACHED = -10,
        XR_ERROR_SIZE_INSUFFICIENT = -11,
        XR_ERROR_HANDLE_INVALID = -12,
        XR_ERROR_INSTANCE_LOST = -13,
        XR_ERROR_SESSION_RUNNING = -14,
        XR_ERROR_SESSION_NOT_RUNNING = -16,
        XR_ERROR_SESSION_LOST = -17,
        XR_ERROR_SYSTEM_INVALID = -18,
        XR_ERROR_PATH_INVALID = -19,
        XR_ERROR_PATH_COUNT_EXCEEDED = -20,
        XR_ERROR_PATH_FORMAT_INVALID = -21,
        XR_ERROR_PATH_UNSUPPORTED = -22,
        XR_ERROR_LAYER_INVALID = -23,
        XR_ERROR_LAYER_LIMIT_EXCEEDED = -24,
        XR_ERROR_SWAPCHAIN_RECT_INVALID = -25,
        XR_ERROR_SWAPCHAIN_FORMAT_UNSUPPORTED = -26,
        XR_ERROR_ACTION_TYPE_MISMATCH = -27,
        XR_ERROR_SESSION_NOT_READY = -28,
        XR_ERROR_SESSION_NOT_STOPPING = -29,
        XR_ERROR_TIME_INVALID = -30,
        XR_ERROR_REFERENCE_SPACE_UNSUPPORTED = -31,
        XR_ERROR_FILE_ACCESS_ERROR = -32,
        XR_ERROR_FILE_CONTENTS_INVALID = -33,
        XR_ERROR_FORM_FACTOR_UNSUPPORTED = -34,
        XR_ERROR_FORM_FACTOR_UNAVAILABLE = -35,
        XR_ERROR_API_LAYER_NOT_PRESENT = -36,
        XR_ERROR_CALL_ORDER_INVALID = -37,
        XR_ERROR_GRAPHICS_DEVICE_INVALID = -38,
        XR_ERROR_POSE_INVALID = -39,
        XR_ERROR_INDEX_OUT_OF_RANGE = -40,
        XR_ERROR_VIEW_CONFIGURATION_TYPE_UNSUPPORTED = -41,
        XR_ERROR_ENVIRONMENT_BLEND_MODE_UNSUPPORTED = -42,
        XR_ERROR_NAME_DUPLICATED = -44,
        XR_ERROR_NAME_INVALID = -45,
        XR_ERROR_ACTIONSET_NOT_ATTACHED = -46,
        XR_ERROR_ACTIONSETS_ALREADY_ATTACHED = -47,
        XR_ERROR_LOCALIZED_NAME_DUPLICATED = -48,
        XR_ERROR_LOCALIZED_NAME_INVALID = -49,
        XR_ERROR_GRAPHICS_REQUIREMENTS_CALL_MISSING = -50,
        XR_ERROR_RUNTIME_UNAVAILABLE = -51,
    }

    /// <summary>
    /// Only the value the mod uses. It is int-sized like the C enum, which matters for the quad
    /// layer's layout.
    /// </summary>
    public enum XrEyeVisibility { XR_EYE_VISIBILITY_BOTH = 0 }

    /// <summary>
    /// Backed by ulong because the C type is a 64-bit flag set; bits combine with |, so
    /// COLOR_ATTACHMENT_BIT | SAMPLED_BIT is 0x21.
    /// </summary>
    [Flags]
    public enum XrSwapchainUsageFlags : ulong
    {
        XR_SWAPCHAIN_USAGE_COLOR_ATTACHMENT_BIT = 0x1,
        XR_SWAPCHAIN_USAGE_TRANSFER_DST_BIT = 0x10,
        XR_SWAPCHAIN_USAGE_SAMPLED_BIT = 0x20,
    }

    /// <summary>
    /// The values follow the lifecycle a session walks through in order, from IDLE through READY,
    /// SYNCHRONIZED, VISIBLE and FOCUSED, then STOPPING; LOSS_PENDING and EXITING end it.
    /// </summary>
    public enum XrSessionState
    {
        XR_SESSION_STATE_UNKNOWN = 0, XR_SESSION_STATE_IDLE = 1, XR_SESSION_STATE_READY = 2,
        XR_SESSION_STATE_SYNCHRONIZED = 3, XR_SESSION_STATE_VISIBLE = 4, XR_SESSION_STATE_FOCUSED = 5,
        XR_SESSION_STATE_STOPPING = 6, XR_SESSION_STATE_LOSS_PENDING = 7, XR_SESSION_STATE_EXITING = 8,
    }

    /// <summary>
    /// The action type given at creation has to match the getter used later; reading a float action
    /// with the boolean getter fails with XR_ERROR_ACTION_TYPE_MISMATCH.
    /// </summary>
    public enum XrActionType
    {
        XR_ACTION_TYPE_BOOLEAN_INPUT = 1, XR_ACTION_TYPE_FLOAT_INPUT = 2, XR_ACTION_TYPE_VECTOR2F_INPUT = 3,
        XR_ACTION_TYPE_POSE_INPUT = 4, XR_ACTION_TYPE_VIBRATION_OUTPUT = 100,
    }

    public static class XrConst
    {
        /// <summary>
        /// These go into int fields such as formFactor, viewConfigurationType and
        /// referenceSpaceType, so they are int, unlike the ulong flag bits below.
        /// </summary>
        public const int FORM_FACTOR_HEAD_MOUNTED_DISPLAY = 1;
        public const int VIEW_CONFIGURATION_TYPE_PRIMARY_STEREO = 2;
        public const int REFERENCE_SPACE_TYPE_LOCAL = 2;
        public const int ENVIRONMENT_BLEND_MODE_OPAQUE = 1;
        // Space and view location flags share these bits.
        public const ulong ORIENTATION_VALID = 0x1, POSITION_VALID = 0x2;
        /// <summary>
        /// long, so it fits XrHapticVibration.duration directly; XrControllerInput.Vibrate passes
        /// it for any negative seconds.
        /// </summary>
        public const long MIN_HAPTIC_DURATION = -1;
        /// <summary>
        /// The major version sits in the top 16 bits, the minor in the next 16 and the patch in the
        /// low 32, so a 1.0.0 request is 1 shifted left by 48.
        /// </summary>
        public const ulong CURRENT_API_VERSION = 1UL << 48;   // 1.0.0
    }

    /// <summary>
    /// Plain float and int vectors with the same field order and sizes as their C counterparts, so
    /// they can be embedded in the larger structs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] public struct XrVector2f { public float x, y; }
    [StructLayout(LayoutKind.Sequential)] public struct XrVector3f { public float x, y, z; }
    [StructLayout(LayoutKind.Sequential)] public struct XrQuaternionf { public float x, y, z, w; }
    /// <summary>Orientation comes first in the C layout, so the field order matters.</summary>
    [StructLayout(LayoutKind.Sequential)] public struct XrPosef { public XrQuaternionf orientation; public XrVector3f position; }
    /// <summary>
    /// Angles are in radians from the view direction; left and down are normally negative.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] public struct XrFovf { public float angleLeft, angleRight, angleUp, angleDown; }
    [StructLayout(LayoutKind.Sequential)] public struct XrOffset2Di { public int x, y; }
    [StructLayout(LayoutKind.Sequential)] public struct XrExtent2Di { public int width, height; }
    [StructLayout(LayoutKind.Sequential)] public struct XrExtent2Df { public float width, height; }
    [StructLayout(LayoutKind.Sequential)] public struct XrRect2Di { public XrOffset2Di offset; public XrExtent2Di extent; }

    /// <summary>
    /// ByValTStr embeds each name inside the struct as a fixed array of 128 bytes, as the C char
    /// arrays are. With CharSet.Ansi a character is one byte, and a longer string is cut to fit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct XrApplicationInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string applicationName;
        public uint applicationVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string engineName;
        public uint engineVersion;
        public ulong apiVersion;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct XrInstanceCreateInfo
    {
        public XrStructureType type; public IntPtr next;
        public ulong createFlags;
        public XrApplicationInfo applicationInfo;
        /// <summary>
        /// The layer and extension names are pointers to arrays of C string pointers, which the
        /// caller builds in unmanaged memory and keeps alive until the call returns.
        /// </summary>
        public uint enabledApiLayerCount; public IntPtr enabledApiLayerNames;
        public uint enabledExtensionCount; public IntPtr enabledExtensionNames;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct XrInstanceProperties
    {
        public XrStructureType type; public IntPtr next;
        public ulong runtimeVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string runtimeName;
    }

    [StructLayout(LayoutKind.Sequential)] public struct XrSystemGetInfo { public XrStructureType type; public IntPtr next; public int formFactor; }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrGraphicsRequirementsD3D11KHR
    {
        public XrStructureType type; public IntPtr next;
        /// <summary>
        /// The adapter LUID is 8 bytes, read here as one ulong; minFeatureLevel is a
        /// D3D_FEATURE_LEVEL value.
        /// </summary>
        public ulong adapterLuid; public int minFeatureLevel;
    }

    /// <summary>
    /// device holds Unity's ID3D11Device as NativeBridge.GetD3D11Device_Internal returns it. The
    /// session sees it only when this struct is chained through XrSessionCreateInfo.next.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] public struct XrGraphicsBindingD3D11KHR { public XrStructureType type; public IntPtr next; public IntPtr device; }
    [StructLayout(LayoutKind.Sequential)] public struct XrSessionCreateInfo { public XrStructureType type; public IntPtr next; public ulong createFlags; public ulong systemId; }
    [StructLayout(LayoutKind.Sequential)] public struct XrSessionBeginInfo { public XrStructureType type; public IntPtr next; public int primaryViewConfigurationType; }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrReferenceSpaceCreateInfo
    {
        public XrStructureType type; public IntPtr next;
        /// <summary>
        /// An identity pose needs orientation.w = 1, because an all-zero quaternion is not a valid
        /// rotation.
        /// </summary>
        public int referenceSpaceType; public XrPosef poseInReferenceSpace;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrViewConfigurationView
    {
        public XrStructureType type; public IntPtr next;
        /// <summary>
        /// Widths and heights are interleaved with their maxima exactly as in C; regrouping them
        /// would shift every offset.
        /// </summary>
        public uint recommendedImageRectWidth, maxImageRectWidth;
        public uint recommendedImageRectHeight, maxImageRectHeight;
        public uint recommendedSwapchainSampleCount, maxSwapchainSampleCount;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrSwapchainCreateInfo
    {
        public XrStructureType type; public IntPtr next;
        public ulong createFlags;
        public XrSwapchainUsageFlags usageFlags;
        /// <summary>
        /// For D3D11 the format is a DXGI_FORMAT value widened to 64 bits.
        /// </summary>
        public long format;
        /// <summary>
        /// A plain 2D image uses faceCount, arraySize and mipCount of 1, and sampleCount 1 means no
        /// multisampling.
        /// </summary>
        public uint sampleCount, width, height, faceCount, arraySize, mipCount;
    }

    /// <summary>
    /// This is the element type that EnumerateSwapchainImagesFn's images pointer refers to. Each
    /// element's type must be set before the call, and texture comes back as an ID3D11Texture2D
    /// pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] public struct XrSwapchainImageD3D11KHR { public XrStructureType type; public IntPtr next; public IntPtr texture; }
    [StructLayout(LayoutKind.Sequential)] public struct XrSwapchainImageAcquireInfo { public XrStructureType type; public IntPtr next; }
    [StructLayout(LayoutKind.Sequential)] public struct XrSwapchainImageWaitInfo { public XrStructureType type; public IntPtr next; public long timeout; }
    [StructLayout(LayoutKind.Sequential)] public struct XrSwapchainImageReleaseInfo { public XrStructureType type; public IntPtr next; }
    /// <summary>
    /// Embedded in layer structs rather than chained, so it has no type/next header; swapchain is
    /// the handle and imageRect is the pixel area to show.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] public struct XrSwapchainSubImage { public ulong swapchain; public XrRect2Di imageRect; public uint imageArrayIndex; }

    [StructLayout(LayoutKind.Sequential)] public struct XrFrameWaitInfo { public XrStructureType type; public IntPtr next; }
    [StructLayout(LayoutKind.Sequential)] public struct XrFrameBeginInfo { public XrStructureType type; public IntPtr next; }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrFrameState
    {
        public XrStructureType type; public IntPtr next;
        public long predictedDisplayTime, predictedDisplayPeriod;
        /// <summary>
        /// shouldRender is an XrBool32: zero means the runtime does not want this frame's images,
        /// though the frame must still be ended.
        /// </summary>
        public uint shouldRender;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrFrameEndInfo
    {
        public XrStructureType type; public IntPtr next;
        public long displayTime;
        public int environmentBlendMode;
        /// <summary>
        /// layers points to an array of pointers, each to a layer struct whose leading type field
        /// tells the runtime whether it is a projection layer or a quad layer.
        /// </summary>
        public uint layerCount;
        /// <summary>Array of layer pointers; unmanaged, because the render thread reads it later.</summary>
        public IntPtr layers;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrCompositionLayerProjectionView
    {
        public XrStructureType type; public IntPtr next;
        public XrPosef pose; public XrFovf fov; public XrSwapchainSubImage subImage;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrCompositionLayerProjection
    {
        public XrStructureType type; public IntPtr next;
        public ulong layerFlags; public ulong space;
        /// <summary>
        /// views points to viewCount XrCompositionLayerProjectionView structs, one per eye for
        /// primary stereo.
        /// </summary>
        public uint viewCount; public IntPtr views;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrCompositionLayerQuad
    {
        public XrStructureType type; public IntPtr next;
        public ulong layerFlags; public ulong space;
        /// <summary>
        /// This 4-byte enum is followed by 4 bytes of padding, because subImage begins with an
        /// 8-byte handle; sequential layout inserts the same gap C does.
        /// </summary>
        public XrEyeVisibility eyeVisibility;
        public XrSwapchainSubImage subImage;
        public XrPosef pose; public XrExtent2Df size;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrViewLocateInfo
    {
        public XrStructureType type; public IntPtr next;
        /// <summary>
        /// As above, 4 bytes of padding follow viewConfigurationType so that displayTime starts on
        /// an 8-byte boundary.
        /// </summary>
        public int viewConfigurationType; public long displayTime; public ulong space;
    }

    [StructLayout(LayoutKind.Sequential)] public struct XrViewState { public XrStructureType type; public IntPtr next; public ulong viewStateFlags; }
    [StructLayout(LayoutKind.Sequential)] public struct XrView { public XrStructureType type; public IntPtr next; public XrPosef pose; public XrFovf fov; }
    /// <summary>
    /// The runtime writes pose, and locationFlags tells which parts of it are valid; for example,
    /// 0x1 alone means the orientation can be used but not the position.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] public struct XrSpaceLocation { public XrStructureType type; public IntPtr next; public ulong locationFlags; public XrPosef pose; }

    /// <summary>
    /// Action set and action names hold at most 63 characters plus the terminator, and the
    /// localized names 127.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct XrActionSetCreateInfo
    {
        public XrStructureType type; public IntPtr next;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string actionSetName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string localizedActionSetName;
        public uint priority;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct XrActionCreateInfo
    {
        public XrStructureType type; public IntPtr next;
        /// <summary>
        /// The localized name comes last, after the subaction fields, as in the C struct; moving it
        /// next to actionName would misplace every later field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string actionName;
        public XrActionType actionType;
        /// <summary>
        /// subactionPaths points to countSubactionPaths path handles; XrControllerInput pins an
        /// array for the duration of the create call.
        /// </summary>
        public uint countSubactionPaths; public IntPtr subactionPaths;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string localizedActionName;
    }

    /// <summary>
    /// An array element rather than a chained struct, hence no header: it holds one action handle
    /// and one binding path.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] public struct XrActionSuggestedBinding { public ulong action, binding; }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrInteractionProfileSuggestedBinding
    {
        public XrStructureType type; public IntPtr next;
        public ulong interactionProfile; public uint countSuggestedBindings; public IntPtr suggestedBindings;
    }

    [StructLayout(LayoutKind.Sequential)] public struct XrSessionActionSetsAttachInfo { public XrStructureType type; public IntPtr next; public uint countActionSets; public IntPtr actionSets; }
    /// <summary>
    /// subactionPath 0 names no particular hand, so the set is synced for all of its subaction
    /// paths.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] public struct XrActiveActionSet { public ulong actionSet, subactionPath; }
    [StructLayout(LayoutKind.Sequential)] public struct XrActionsSyncInfo { public XrStructureType type; public IntPtr next; public uint countActiveActionSets; public IntPtr activeActionSets; }
    /// <summary>
    /// subactionPath 0 reads the action without choosing a hand, which is how GetBool reads the
    /// single-hand button actions.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)] public struct XrActionStateGetInfo { public XrStructureType type; public IntPtr next; public ulong action, subactionPath; }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrActionStateBoolean
    {
        public XrStructureType type; public IntPtr next;
        /// <summary>
        /// The two 4-byte fields put lastChangeTime on an 8-byte boundary; isActive follows, and
        /// tail padding rounds the struct to a multiple of 8.
        /// </summary>
        public uint currentState, changedSinceLastSync; public long lastChangeTime; public uint isActive;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrActionStateFloat
    {
        public XrStructureType type; public IntPtr next;
        public float currentState; public uint changedSinceLastSync; public long lastChangeTime; public uint isActive;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrActionStateVector2f
    {
        public XrStructureType type; public IntPtr next;
        public XrVector2f currentState; public uint changedSinceLastSync; public long lastChangeTime; public uint isActive;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrActionSpaceCreateInfo
    {
        public XrStructureType type; public IntPtr next;
        public ulong action, subactionPath; public XrPosef poseInActionSpace;
    }

    [StructLayout(LayoutKind.Sequential)] public struct XrHapticActionInfo { public XrStructureType type; public IntPtr next; public ulong action, subactionPath; }

    [StructLayout(LayoutKind.Sequential)]
    public struct XrHapticVibration
    {
        public XrStructureType type; public IntPtr next;
        /// <summary>
        /// duration is in nanoseconds, so Vibrate turns 0.05 s into 50,000,000; frequency is in Hz
        /// and amplitude runs from 0 to 1.
        /// </summary>
        public long duration; public float frequency, amplitude;
    }
}
