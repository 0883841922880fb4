namespace Cyvarix.Crafting.Services;

//LEAVE THIS FILE WITHOUT EXTRA "USING" dependencies. It is used by the UWP app.
public static class MachineInfo
{
#if __ANDROID__
        public const string cutterAP_Prefix = "crafting_android_";
#else
        public const string cutterAP_Prefix = "momento_";
#endif
}
