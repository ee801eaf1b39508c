// Stand-in for MoreMountains.NiceVibrations: haptics are felt, not seen, so asking for one does nothing here.
namespace MoreMountains.NiceVibrations {
    public enum HapticTypes { Selection, Failure }

    public static class MMVibrationManager {
        public static void Haptic(HapticTypes type) { }
    }
}
