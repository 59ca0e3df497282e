/*
 * Gives the mod every OpenXR entry point it calls as a static delegate field, bound at run time
 * rather than through DllImport. Load walks this class's public static fields by reflection. For
 * each one it asks xrGetInstanceProcAddr, which OpenXRNativeLoader.Load stores first, using the
 * field's own name, and wraps the returned pointer in a delegate of the field's type.
 * OpenXRNativeLoader.Load makes the instance-0 call, and callers such as XrControllerInput then
 * invoke the fields directly, so a field that was never filled throws NullReferenceException at
 * its first call.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityVRMod.Core;

namespace UnityVRMod.Features.VRVisualization.OpenXR
{
    /// <summary>
    /// The xr* functions, each a delegate field named as the function, so callers write
    /// OpenXRAPI.xrEndFrame(session, in info) as if it were a plain import. The fields are filled
    /// through xrGetInstanceProcAddr: the runtime can only be reached that way, since the loader
    /// decides at run time which runtime answers.
    /// </summary>
    internal static class OpenXRAPI
    {
        /// <summary>
        /// Each delegate mirrors one C signature. Handles are 64-bit, so they are ulong; an input
        /// struct goes as in, which passes it by reference like the C const pointer; a handle the
        /// runtime creates comes back through out. GetDelegateForFunctionPointer uses the StdCall
        /// attribute when calling through the pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult CreateInstanceFn(in XrInstanceCreateInfo info, out ulong instance);
        /// <summary>
        /// Shared by every call whose only argument is a handle: destroying an instance, session,
        /// space, swapchain or action set, ending a session and asking it to exit.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult HandleFn(ulong handle);
        /// <summary>
        /// ref rather than out, because the caller has to set the struct's type before the call and
        /// the runtime fills in the rest.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult GetInstancePropertiesFn(ulong instance, ref XrInstanceProperties props);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult GetSystemFn(ulong instance, in XrSystemGetInfo info, out ulong systemId);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult GetD3D11RequirementsFn(ulong instance, ulong systemId, ref XrGraphicsRequirementsD3D11KHR req);
        /// <summary>
        /// [In, Out] has the marshaler copy the array both ways: the type fields the caller set
        /// reach the runtime, and the filled views come back. capacity is how many elements the
        /// runtime may write, and count reports how many it has.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult EnumerateViewsFn(ulong instance, ulong systemId, int viewConfigurationType, uint capacity, out uint count, [In, Out] XrViewConfigurationView[] views);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult CreateSessionFn(ulong instance, in XrSessionCreateInfo info, out ulong session);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult BeginSessionFn(ulong session, in XrSessionBeginInfo info);
        /// <summary>
        /// The event buffer is a raw pointer: the caller owns that memory and reads whichever event
        /// struct the runtime wrote into it by its type field.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult PollEventFn(ulong instance, IntPtr eventBuffer);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult CreateReferenceSpaceFn(ulong session, in XrReferenceSpaceCreateInfo info, out ulong space);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult CreateSwapchainFn(ulong session, in XrSwapchainCreateInfo info, out ulong swapchain);
        /// <summary>
        /// images is untyped because the element struct depends on the graphics API; here it points
        /// to XrSwapchainImageD3D11KHR elements.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult EnumerateSwapchainImagesFn(ulong swapchain, uint capacity, out uint count, IntPtr images);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult AcquireSwapchainImageFn(ulong swapchain, in XrSwapchainImageAcquireInfo info, out uint index);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult WaitSwapchainImageFn(ulong swapchain, in XrSwapchainImageWaitInfo info);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult ReleaseSwapchainImageFn(ulong swapchain, in XrSwapchainImageReleaseInfo info);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult WaitFrameFn(ulong session, in XrFrameWaitInfo info, ref XrFrameState state);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult BeginFrameFn(ulong session, in XrFrameBeginInfo info);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult EndFrameFn(ulong session, in XrFrameEndInfo info);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult LocateViewsFn(ulong session, in XrViewLocateInfo info, ref XrViewState state, uint capacity, out uint count, [In, Out] XrView[] views);
        /// <summary>
        /// time is an XrTime in nanoseconds, hence long; location is ref so its type goes in and
        /// the pose and flags come out.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult LocateSpaceFn(ulong space, ulong baseSpace, long time, ref XrSpaceLocation location);
        /// <summary>
        /// LPStr marshals the path as a null-terminated ANSI string, as the C const char* expects.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult StringToPathFn(ulong instance, [MarshalAs(UnmanagedType.LPStr)] string path, out ulong result);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult CreateActionSetFn(ulong instance, in XrActionSetCreateInfo info, out ulong actionSet);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult CreateActionFn(ulong actionSet, in XrActionCreateInfo info, out ulong action);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult SuggestBindingsFn(ulong instance, in XrInteractionProfileSuggestedBinding bindings);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult AttachActionSetsFn(ulong session, in XrSessionActionSetsAttachInfo info);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult SyncActionsFn(ulong session, in XrActionsSyncInfo info);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult GetBooleanFn(ulong session, in XrActionStateGetInfo info, ref XrActionStateBoolean state);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult GetFloatFn(ulong session, in XrActionStateGetInfo info, ref XrActionStateFloat state);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult GetVector2fFn(ulong session, in XrActionStateGetInfo info, ref XrActionStateVector2f state);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult CreateActionSpaceFn(ulong session, in XrActionSpaceCreateInfo info, out ulong space);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)] public delegate XrResult ApplyHapticFn(ulong session, in XrHapticActionInfo info, in XrHapticVibration vibration);

        /// <summary>
        /// Each field's name must equal the OpenXR function name exactly, since Load passes f.Name
        /// to xrGetInstanceProcAddr; a renamed field is not found and is logged as missing.
        /// </summary>
        public static CreateInstanceFn xrCreateInstance;
        public static HandleFn xrDestroyInstance;
        public static GetInstancePropertiesFn xrGetInstanceProperties;
        public static GetSystemFn xrGetSystem;
        /// <summary>
        /// An extension function, fetched the same way as the core ones; if the runtime does not
        /// hand it out, Load logs it as missing and leaves the field as it was.
        /// </summary>
        public static GetD3D11RequirementsFn xrGetD3D11GraphicsRequirementsKHR;
        public static EnumerateViewsFn xrEnumerateViewConfigurationViews;
        public static CreateSessionFn xrCreateSession;
        public static HandleFn xrDestroySession;
        public static BeginSessionFn xrBeginSession;
        public static HandleFn xrEndSession;
        public static HandleFn xrRequestExitSession;
        public static PollEventFn xrPollEvent;
        public static CreateReferenceSpaceFn xrCreateReferenceSpace;
        public static HandleFn xrDestroySpace;
        public static CreateSwapchainFn xrCreateSwapchain;
        public static HandleFn xrDestroySwapchain;
        public static EnumerateSwapchainImagesFn xrEnumerateSwapchainImages;
        public static AcquireSwapchainImageFn xrAcquireSwapchainImage;
        public static WaitSwapchainImageFn xrWaitSwapchainImage;
        public static ReleaseSwapchainImageFn xrReleaseSwapchainImage;
        public static WaitFrameFn xrWaitFrame;
        public static BeginFrameFn xrBeginFrame;
        public static EndFrameFn xrEndFrame;
        public static LocateViewsFn xrLocateViews;
        public static LocateSpaceFn xrLocateSpace;
        public static StringToPathFn xrStringToPath;
        public static CreateActionSetFn xrCreateActionSet;
        public static HandleFn xrDestroyActionSet;
        public static CreateActionFn xrCreateAction;
        public static SuggestBindingsFn xrSuggestInteractionProfileBindings;
        public static AttachActionSetsFn xrAttachSessionActionSets;
        public static SyncActionsFn xrSyncActions;
        public static GetBooleanFn xrGetActionStateBoolean;
        public static GetFloatFn xrGetActionStateFloat;
        public static GetVector2fFn xrGetActionStateVector2f;
        public static CreateActionSpaceFn xrCreateActionSpace;
        public static ApplyHapticFn xrApplyHapticFeedback;

        /// <summary>
        /// Fills the fields from the runtime. Called with 0 before the instance exists, when only
        /// xrCreateInstance may be asked for (the loader rejects the rest), and again after it.
        /// A function the runtime lacks stays null and is logged.
        /// </summary>
        public static void Load(ulong instance)
        {
            // Read once before the loop; it is null until OpenXRNativeLoader.Load has set it, and
            // in that case the first lookup below throws.
            var gipa = OpenXRNativeLoader.xrGetInstanceProcAddr_ptr_delegate;
            foreach (var f in typeof(OpenXRAPI).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (!typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                // With instance 0 every other field is skipped and keeps its current value.
                if (instance == 0 && f.Name != nameof(xrCreateInstance)) continue;
                // Success is judged by the returned pointer alone; the XrResult is not read.
                gipa(instance, f.Name, out IntPtr fn);
                // The delegate takes the field's own type, so that type's StdCall convention and
                // parameter marshaling apply. When the pointer is zero the field is not touched,
                // so a value set by an earlier Load stays.
                if (fn != IntPtr.Zero) f.SetValue(null, Marshal.GetDelegateForFunctionPointer(fn, f.FieldType));
                else VRModCore.LogWarning("[MimesisVR] OpenXR function missing: " + f.Name);
            }
        }
    }
}
