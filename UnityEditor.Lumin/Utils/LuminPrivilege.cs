/*
 * Lists the privileges an app can request, each paired with a DescriptionAttribute holding
 * human-readable text that reflection can read from the member's field. The enum has no state and
 * no methods; its names and implicit integer values are all it carries.
 */
namespace UnityEditor.Lumin.Utils
{
    /// <summary>
    /// Members take implicit values from zero in declaration order, so AudioCaptureMic is 0,
    /// WorldReconstruction is 14 and VoiceInput is 23; inserting or reordering a member shifts
    /// every later value and changes what any stored integer means.
    /// </summary>
    public enum LuminPrivilege
    {
        [System.ComponentModel.Description("For recording audio.")]
        AudioCaptureMic,
        [System.ComponentModel.Description("For recording pictures or video.")]
        CameraCapture,
        [System.ComponentModel.Description("For background music services.")]
        ConnectBackgroundMusicService,
        [System.ComponentModel.Description("For Control pose data.")]
        ControllerPose,
        /// <summary>
        /// GesturesConfig and GesturesSubscribe carry identical descriptions, so the text alone
        /// cannot tell them apart or map back to one member.
        /// </summary>
        [System.ComponentModel.Description("For hand tracking.")]
        GesturesConfig,
        [System.ComponentModel.Description("For hand tracking.")]
        GesturesSubscribe,
        [System.ComponentModel.Description("For accessing user profile data.")]
        IdentityRead,
        [System.ComponentModel.Description("For Magic Leap World in-app purchases.")]
        InAppPurchase,
        [System.ComponentModel.Description("For Internet access and access to nodes in other subnets or to the gateway.")]
        Internet,
        [System.ComponentModel.Description("For LAN access to nodes in same subnet.")]
        LocalAreaNetwork,
        [System.ComponentModel.Description("For basic functionality. Required.")]
        LowLatencyLightwear,
        [System.ComponentModel.Description("For music services.")]
        MusicService,
        [System.ComponentModel.Description("For object persistence.")]
        PwFoundObjRead,
        [System.ComponentModel.Description("For the Screens framework.")]
        ScreensProvider,
        [System.ComponentModel.Description("For meshing and interacting with the space around the user.")]
        WorldReconstruction,
        /// <summary>
        /// The remaining nine members, values 15 to 23, form a second alphabetically ordered group
        /// after the first fifteen.
        /// </summary>
        [System.ComponentModel.Description("For voice recognition. Not used in Unity.")]
        AudioRecognizer,
        [System.ComponentModel.Description("For background downloading. Not used in Unity.")]
        BackgroundDownload,
        [System.ComponentModel.Description("For background uploading. Not used in Unity.")]
        BackgroundUpload,
        [System.ComponentModel.Description("For battery status queries. Not used in Unity.")]
        BatteryInfo,
        [System.ComponentModel.Description("For generating DRM signatures. Not used in Unity.")]
        DrmCertificates,
        [System.ComponentModel.Description("For sending and listening to notification events. Not used in Unity.")]
        NormalNotificationsUsage,
        [System.ComponentModel.Description("For power status queries. Not used in Unity.")]
        PowerInfo,
        [System.ComponentModel.Description("For registering with Background Music Services. Not used in Unity.")]
        RegisterBackgroundMusicService,
        [System.ComponentModel.Description("For receiving voice input. Not used in Unity.")]
        VoiceInput,
    }
}
