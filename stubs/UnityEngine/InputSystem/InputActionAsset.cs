// Stand-in for the Input System's action collections: InputActionMap, InputActionAsset (read from .inputactions JSON), control schemes and the collection interfaces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        ReadOnlyArray<InputControlScheme> controlSchemes { get; }
        bool Contains(InputAction action);
        void Enable();
        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        IEnumerable<InputBinding> bindings { get; }
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
    }

    public struct InputControlScheme
    {
        public string name { get; }
        public string bindingGroup { get; }

        public InputControlScheme(string name, string bindingGroup = null)
        {
            this.name = name;
            this.bindingGroup = bindingGroup ?? name;
        }
    }

    public sealed class InputActionMap : IInputActionCollection2
    {
        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public ReadOnlyArray<InputAction> actions => actionList.ToArray();
        public bool enabled => actionList.Any(a => a.enabled);
        public IEnumerable<InputBinding> bindings => actionList.SelectMany(a => a.bindingList);
        public ReadOnlyArray<InputControlScheme> controlSchemes => asset == null ? default : asset.controlSchemes;

        private readonly List<InputAction> actionList = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var action = new InputAction(name, type, binding) { actionMap = this };
            actionList.Add(action);
            return action;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Only names are matched in this stub, whereas the package also accepts an action's
            // ID.
            var action = actionList.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (action == null && throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'");
            return action;
        }

        public bool Contains(InputAction action) => action?.actionMap == this;

        public void Enable()
        {
            actionList.ForEach(a => a.Enable());
        }

        public void Disable()
        {
            actionList.ForEach(a => a.Disable());
        }

        public IEnumerator<InputAction> GetEnumerator() => actionList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        public ReadOnlyArray<InputActionMap> actionMaps => maps.ToArray();
        public ReadOnlyArray<InputControlScheme> controlSchemes => schemes.ToArray();
        public IEnumerable<InputBinding> bindings => maps.SelectMany(m => m.bindings);

        private readonly List<InputActionMap> maps = new List<InputActionMap>();
        private readonly List<InputControlScheme> schemes = new List<InputControlScheme>();

        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            var root = doc.RootElement;
            asset.name = Text(root, "name");
            foreach (var m in Items(root, "maps"))
            {
                var map = new InputActionMap(Text(m, "name")) { asset = asset };
                foreach (var a in Items(m, "actions"))
                    map.AddAction(Text(a, "name"), Enum.TryParse(Text(a, "type"), out InputActionType type) ? type : InputActionType.Value);
                foreach (var b in Items(m, "bindings"))
                {
                    map.FindAction(Text(b, "action"))?.AddBinding(new InputBinding(Text(b, "path"), Text(b, "action"), Text(b, "groups"), Text(b, "name"))
                    {
                        isComposite = Flag(b, "isComposite"),
                        isPartOfComposite = Flag(b, "isPartOfComposite")
                    });
                }
                asset.maps.Add(map);
            }
            foreach (var s in Items(root, "controlSchemes"))
                asset.schemes.Add(new InputControlScheme(Text(s, "name"), Text(s, "bindingGroup")));
            return asset;
        }

        private static IEnumerable<JsonElement> Items(JsonElement e, string key) =>
            e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().ToList() : new List<JsonElement>();

        // Empty strings read as null, as the package leaves unset binding fields.
        private static string Text(JsonElement e, string key) =>
            e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String && v.GetString() != "" ? v.GetString() : null;

        private static bool Flag(JsonElement e, string key) => e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.True;

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Only names are matched in this stub, whereas the package also accepts a map's ID.
            var map = maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound)
                throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'");
            return map;
        }

        // "map/action", or the first action of that name in any map.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var slash = actionNameOrId.IndexOf('/');
            var action = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (action == null && throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'");
            return action;
        }

        public int FindControlSchemeIndex(string name) => schemes.FindIndex(s => string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase));

        public bool Contains(InputAction action) => action?.actionMap != null && action.actionMap.asset == this;

        public void Enable()
        {
            maps.ForEach(m => m.Enable());
        }

        public void Disable()
        {
            maps.ForEach(m => m.Disable());
        }

        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
