// Stand-in for UnityEngine.Input (the legacy input manager) and KeyCode: reads the controls that InputControls keeps.
using UnityEngine.InputSystem;

namespace UnityEngine {
    public enum KeyCode { Tab = 9, Return = 13, H = 104, LeftShift = 304 }

    public static class Input {
        // The Input System control that a key code reads: "enter" for Return, else its name in lower camel case.
        public static string ControlOf(KeyCode key) {
            if (key == KeyCode.Return) return "enter";
            var n = key.ToString();
            return char.ToLowerInvariant(n[0]) + n.Substring(1);
        }

        public static bool GetKey(KeyCode key) => InputControls.IsPressed(ControlOf(key));
        public static bool GetKeyDown(KeyCode key) => InputControls.WasPressedThisFrame(ControlOf(key));
    }
}
