// Stand-in for Unity's Input System (UnityEngine.InputSystem), plain: the project's actions by
// name (any name asked for exists), read the way the game reads them, and a device side
// (Press, Release, Set) for the start and the tests. Written for this project.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        public static InputActionAsset actions { get; private set; } = new InputActionAsset();
        internal static void Reset() => actions = new InputActionAsset();
    }

    public class InputActionAsset
    {
        readonly Dictionary<string, InputAction> byName = new();

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (!byName.TryGetValue(actionNameOrId, out var action))
                byName[actionNameOrId] = action = new InputAction(actionNameOrId);
            return action;
        }

        public IEnumerable<InputAction> All => byName.Values;
    }

    public class InputAction
    {
        public readonly string name;
        bool pressed;
        int pressFrame = -1;
        Vector2 value;

        public InputAction(string name) => this.name = name;

        // Device side: a press made between frames begins in the next frame.
        public void Press()
        {
            if (pressed) return;
            pressed = true;
            pressFrame = Time.frameCount + 1;
        }
        public void Release() => pressed = false;
        public void Set(Vector2 v) => value = v;

        public bool IsPressed() => pressed || value != Vector2.zero;
        public bool WasPressedThisFrame() => pressed && pressFrame == Time.frameCount;
        public bool triggered => WasPressedThisFrame();

        public T ReadValue<T>() where T : struct
        {
            object v = typeof(T) == typeof(float) ? (pressed ? 1f : value.magnitude) : value;
            return (T)v;
        }
    }
}
