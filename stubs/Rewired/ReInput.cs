// Stand-in for Rewired's input manager and players: actions are bound to keys and axes of the engine's Input by the InputManager component of the game's input prefab.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class InputManager : MonoBehaviour
    {
        [Serializable]
        public class ButtonMap
        {
            public string action;
            public KeyCode key;
        }

        [Serializable]
        public class AxisMap
        {
            public string action;
            public string axis;
        }

        public List<ButtonMap> buttons = new List<ButtonMap>();
        public List<AxisMap> axes = new List<AxisMap>();

        internal static InputManager current;

        void OnEnable() => current = this;
    }

    public static class ReInput
    {
        public static PlayerHelper players { get; } = new PlayerHelper();

        public sealed class PlayerHelper
        {
            readonly Dictionary<int, Player> m_players = new Dictionary<int, Player>();

            public Player GetPlayer(int playerId) =>
                m_players.TryGetValue(playerId, out var player) ? player : m_players[playerId] = new Player();
        }
    }

    public sealed class Player
    {
        static InputManager Map => InputManager.current != null ? InputManager.current : throw new InvalidOperationException("No Rewired InputManager is active.");

        /// <summary>True on the frame a key bound to the action goes down.</summary>
        public bool GetButtonDown(string actionName)
        {
            foreach (var b in Map.buttons)
                if (b.action == actionName && Input.GetKeyDown(b.key)) return true;
            return false;
        }

        public float GetAxis(string actionName)
        {
            foreach (var a in Map.axes)
                if (a.action == actionName) return Input.GetAxis(a.axis);
            return 0f;
        }

        public Vector2 GetAxis2D(string xAction, string yAction) => new Vector2(GetAxis(xAction), GetAxis(yAction));
    }
}
