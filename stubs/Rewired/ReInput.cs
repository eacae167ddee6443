// Stand-in for the Rewired input system: ReInput, Player, InputAction, ActionElementMap and their
// enums. Actions and their keyboard and mouse maps are declared by the host (DeclareAction), as a
// scene's input manager would hold them, and the host drives a stand-in device: Press, Hold and
// Release set an action's input, which takes effect in the next frame the engine runs. An input may
// name the element it comes from; a mouse axis gives relative values, as the input system's do.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum InputActionType { Axis, Button }
    public enum Pole { Positive, Negative }
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }
    public enum AxisCoordinateMode { Absolute, Relative }

    public class InputAction
    {
        public string name { get; internal set; }
        public string descriptiveName { get; internal set; }
        public InputActionType type { get; internal set; }
    }

    public class ControllerMap
    {
        public ControllerType controllerType { get; internal set; }
    }

    public class ActionElementMap
    {
        public string elementIdentifierName { get; internal set; }
        public Pole axisContribution { get; internal set; }
        public ControllerMap controllerMap { get; internal set; }
    }

    public struct InputActionSourceData
    {
    }

    public static class ReInput
    {
        internal class DeviceState
        {
            public float value;
            public bool held;
            public int pressFrame = -1;
            public float pressTime;
            public string element;
        }

        static readonly Dictionary<string, InputAction> actions = new Dictionary<string, InputAction>();
        static readonly Dictionary<string, List<ActionElementMap>> maps = new Dictionary<string, List<ActionElementMap>>();
        static readonly Dictionary<string, DeviceState> device = new Dictionary<string, DeviceState>();

        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly MappingHelper mapping = new MappingHelper();

        public class PlayerHelper
        {
            readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();

            public Player GetPlayer(int playerId)
            {
                Player player;
                if (!byId.TryGetValue(playerId, out player))
                {
                    player = new Player();
                    byId[playerId] = player;
                }
                return player;
            }
        }

        public class MappingHelper
        {
            public InputAction GetAction(string actionName)
            {
                InputAction action;
                return actions.TryGetValue(actionName, out action) ? action : null;
            }
        }

        /// <summary>
        /// Host: declares (or redeclares) an action and the device elements mapped to it.
        /// </summary>
        public static void DeclareAction(string name, string descriptiveName, InputActionType type,
            params (string element, Pole pole, ControllerType controller)[] elementMaps)
        {
            actions[name] = new InputAction { name = name, descriptiveName = descriptiveName, type = type };
            var list = new List<ActionElementMap>();
            foreach (var m in elementMaps)
            {
                list.Add(new ActionElementMap
                {
                    elementIdentifierName = m.element,
                    axisContribution = m.pole,
                    controllerMap = new ControllerMap { controllerType = m.controller }
                });
            }
            maps[name] = list;
        }

        /// <summary>
        /// Host: a press for the next frame only (unless Hold keeps it down).
        /// </summary>
        public static void Press(string action, string element = null)
        {
            var state = GetState(action);
            state.element = element;
            state.value = 1f;
            state.pressFrame = Time.frameCount + 1;
            state.pressTime = Time.time;
        }

        /// <summary>
        /// Host: holds a button or axis at value from the next frame until Release.
        /// </summary>
        public static void Hold(string action, float value = 1f, string element = null)
        {
            var state = GetState(action);
            state.element = element;
            if (Value(action) == 0f && !(state.held && state.pressFrame > Time.frameCount))
            {
                state.pressFrame = Time.frameCount + 1;
                state.pressTime = Time.time;
            }
            state.value = value;
            state.held = true;
        }

        /// <summary>
        /// Host: lets go of the action; a Press still pending keeps its one frame.
        /// </summary>
        public static void Release(string action)
        {
            GetState(action).held = false;
        }

        static DeviceState GetState(string action)
        {
            DeviceState state;
            if (!device.TryGetValue(action, out state))
            {
                state = new DeviceState();
                device[action] = state;
            }
            return state;
        }

        internal static DeviceState FindState(string action)
        {
            DeviceState state;
            device.TryGetValue(action, out state);
            return state;
        }

        /// <summary>
        /// The action's input in the current frame.
        /// </summary>
        internal static float Value(string action)
        {
            var state = FindState(action);
            if (state == null || state.pressFrame < 0)
                return 0f;
            int frame = Time.frameCount;
            if (state.held ? frame >= state.pressFrame : frame == state.pressFrame)
                return state.value;
            return 0f;
        }

        internal static List<ActionElementMap> MapsOf(string action)
        {
            List<ActionElementMap> list;
            return maps.TryGetValue(action, out list) ? list : new List<ActionElementMap>();
        }
    }

    public class Player
    {
        public readonly ControllerHelper controllers = new ControllerHelper();

        public class ControllerHelper
        {
            public readonly MapHelper maps = new MapHelper();

            public class MapHelper
            {
                /// <summary>
                /// Clears results and fills it with the element maps bound to the action.
                /// </summary>
                public int GetElementMapsWithAction(string actionName, bool skipDisabledMaps, List<ActionElementMap> results)
                {
                    results.Clear();
                    results.AddRange(ReInput.MapsOf(actionName));
                    return results.Count;
                }
            }
        }

        public bool GetButton(string actionName)
        {
            return ReInput.Value(actionName) != 0f;
        }

        /// <summary>
        /// True in the first frame the action is down.
        /// </summary>
        public bool GetButtonDown(string actionName)
        {
            var state = ReInput.FindState(actionName);
            return ReInput.Value(actionName) != 0f && state.pressFrame == Time.frameCount;
        }

        public float GetAxis(string actionName)
        {
            return ReInput.Value(actionName);
        }

        public float GetAxisRaw(string actionName)
        {
            return ReInput.Value(actionName);
        }

        /// <summary>
        /// Seconds the axis has been non-zero: zero in its first frame, then the time since the
        /// host pressed it.
        /// </summary>
        public double GetAxisRawTimeActive(string actionName)
        {
            var state = ReInput.FindState(actionName);
            if (ReInput.Value(actionName) == 0f || Time.frameCount == state.pressFrame)
                return 0d;
            return Time.time - state.pressTime;
        }

        /// <summary>
        /// Relative while the axis's input comes from a mouse axis; keys and sticks are absolute.
        /// </summary>
        public AxisCoordinateMode GetAxisCoordinateMode(string actionName)
        {
            var state = ReInput.FindState(actionName);
            bool fromMouse = state != null && ReInput.MapsOf(actionName)
                .Any(m => string.Equals(m.elementIdentifierName, state.element, System.StringComparison.OrdinalIgnoreCase)
                    && m.controllerMap.controllerType == ControllerType.Mouse);
            return fromMouse ? AxisCoordinateMode.Relative : AxisCoordinateMode.Absolute;
        }

        /// <summary>
        /// One source while the action has input this frame, none otherwise.
        /// </summary>
        public IList<InputActionSourceData> GetCurrentInputSources(string actionName)
        {
            var sources = new List<InputActionSourceData>();
            if (ReInput.Value(actionName) != 0f)
                sources.Add(new InputActionSourceData());
            return sources;
        }
    }
}
