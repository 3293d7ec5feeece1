// Stand-in for the Unity player: runs frames and takes the user's actions as typed commands on
// standard input (read one byte at a time, so a dialog stand-in can read the next line itself).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        public static string clipboard = string.Empty;
        internal static GameObject pointerTarget;
        static GameObject hovered;
        public static TextWriter Out = Console.Out;
        /// <summary>What covers what (declared by the scene): while the cover is shown, the user reaches nothing it covers.</summary>
        public static readonly Dictionary<string, string> Covers = new Dictionary<string, string>();

        /// <summary>Runs the first frame, then one command at a time until quit or the end of input.</summary>
        public static void Run()
        {
            var stdin = Console.OpenStandardInput();
            Directory.CreateDirectory(Application.persistentDataPath);
            Engine.Frame();
            while (!Engine.quitRequested)
            {
                Engine.clock.Stop();
                string line = ReadLine(stdin);
                Engine.clock.Start();
                // End of input counts as a quit, so the loop stops after this pass.
                if (line == null) Application.Quit();
                else Execute(line);
            }
            Engine.DestroyAll();
        }

        static string ReadLine(Stream s)
        {
            var bytes = new List<byte>();
            var one = new byte[1];
            while (true)
            {
                if (s.Read(one, 0, 1) <= 0) return bytes.Count > 0 ? Encoding.UTF8.GetString(bytes.ToArray()) : null;
                if (one[0] == '\n') return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
                bytes.Add(one[0]);
            }
        }

        static Transform Find(string path)
        {
            var root = GameObject.FindGameObjectWithTag("UI");
            var t = root == null ? null : root.transform.Lookup(path);
            if (t == null) Out.WriteLine("no object " + path);
            return t;
        }

        /// <summary>Carries out one command, then runs a frame (a click runs two: press and release).</summary>
        public static void Execute(string line)
        {
            // A path with spaces is written in double quotes.
            line = line.Trim();
            int quote = line.IndexOf(' ');
            if (quote < 0 || !line.Substring(quote).StartsWith(" \"")) quote = -1;
            string[] words = quote < 0 ? line.Split(new[] { ' ' }, 3)
                : new[] { line.Substring(0, quote), line.Substring(quote + 2, line.IndexOf('"', quote + 2) - quote - 2), line.Substring(line.IndexOf('"', quote + 2) + 1).Trim() };
            string cmd = words[0], path = words.Length > 1 ? words[1] : string.Empty, rest = words.Length > 2 ? words[2] : string.Empty;
            Transform t = null;
            try
            {
                if ("click rightclick hover drag type call".Split(' ').Contains(cmd) && Covered(path, cmd == "call")) return;
                switch (cmd)
                {
                    case "": return;
                    case "quit": Application.Quit(); break;
                    case "wait":
                        var until = DateTime.UtcNow.AddSeconds(double.Parse(path, System.Globalization.CultureInfo.InvariantCulture));
                        while (DateTime.UtcNow < until && !Engine.quitRequested) { Engine.Frame(); Thread.Sleep(16); }
                        return;
                    case "clipboard": Out.WriteLine("clipboard: " + clipboard); break;
                    case "key": Input.keysDown.Add((KeyCode)Enum.Parse(typeof(KeyCode), path)); break;
                    case "show": if ((t = Find(path)) != null) Out.WriteLine(Describe(path, t.gameObject)); return;
                    case "type":
                        if ((t = Find(path)) != null) t.gameObject.GetComponent<InputField>().text = rest.Replace("\\n", "\n");
                        break;
                    case "call": if ((t = Find(path)) != null) Call(t.gameObject, rest); break;
                    case "click": case "rightclick":
                        if ((t = Find(path)) == null) break;
                        if (!t.gameObject.activeInHierarchy) { Out.WriteLine(path + " is not active"); break; }
                        Click(t.gameObject, cmd == "click" ? 0 : 1);
                        return;
                    case "hover":
                        if ((t = Find(path)) != null) Hover(t.gameObject);
                        break;
                    case "drag":
                        if ((t = Find(path)) == null) break;
                        var d = rest.Split(' ');
                        Drag(t.gameObject, new Vector2(float.Parse(d[0]), float.Parse(d[1])));
                        break;
                    default: Out.WriteLine("unknown command " + cmd); return;
                }
            }
            catch (Exception e) { Debug.LogException(e.InnerException ?? e); }
            Engine.Frame();
        }

        /// <summary>A user's action on what a shown cover covers, or a scene binding (the covered page's buttons) while it is shown.</summary>
        static bool Covered(string path, bool call)
        {
            Transform root = GameObject.FindGameObjectWithTag("UI").transform, t = root.Lookup(path);
            foreach (var c in Covers)
            {
                Transform cover = root.Lookup(c.Key);
                if (t == null || cover == null || !cover.gameObject.activeInHierarchy || Below(t, cover) || !call && !Below(t, root.Lookup(c.Value))) continue;
                Out.WriteLine(path + " is covered by " + c.Key);
                return true;
            }
            return false;
        }

        static bool Below(Transform t, Transform above)
        {
            for (; t != null; t = t.parent) if (t == above) return true;
            return false;
        }

        /// <summary>
        /// Unity fills a pointer's position with screen coordinates. Here it is the object's
        /// transform position, which RectTransformUtility in this stub treats as a world point.
        /// Button 0 maps to Left and 1 to Right.
        /// </summary>
        static PointerEventData Pointer(GameObject go, int button)
        {
            return new PointerEventData { position = go.transform.position, button = (PointerEventData.InputButton)button, pressEventCamera = Camera.main, enterEventCamera = Camera.main };
        }

        /// <summary>Sends an event to the first object up the hierarchy that handles it, as the event system does.</summary>
        static bool Send<T>(GameObject go, Action<T> act)
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                var handlers = t.gameObject.components.OfType<T>().Where(c => !(c is Behaviour b) || b.isActiveAndEnabled).ToList();
                if (handlers.Count == 0) continue;
                foreach (var h in handlers) Dispatch(() => act(h));
                return true;
            }
            return false;
        }

        /// <summary>The pointer leaves the object it was on and enters this one.</summary>
        static void Hover(GameObject go)
        {
            if (hovered == go) return;
            if (hovered) Send<IPointerExitHandler>(hovered, h => h.OnPointerExit(Pointer(hovered, 0)));
            hovered = go;
            Send<IPointerEnterHandler>(go, h => h.OnPointerEnter(Pointer(go, 0)));
        }

        /// <summary>An exception in an event handler is logged and the frame goes on, as in Unity.</summary>
        static void Dispatch(Action act)
        {
            try { act(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>
        /// A frame runs between press and release. During that frame pointerTarget is set, so
        /// Physics.Raycast hits the object, and Input.buttonsDown holds the button. pointerTarget
        /// is cleared only after the second frame.
        /// </summary>
        static void Click(GameObject go, int button)
        {
            Hover(go);
            pointerTarget = go;
            Input.mousePosition = go.transform.position;
            Input.buttonsDown.Add(button);
            var data = Pointer(go, button);
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            Engine.Frame();
            Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
            // Unity's Button and Toggle react through their own pointer-click handlers. These stub
            // classes have none, so a left click climbs to the nearest Button or Toggle and
            // invokes onClick or flips isOn itself, after the click handlers have run.
            if (button == 0)
                for (var t = go.transform; t != null; t = t.parent)
                {
                    var sel = t.gameObject.components.OfType<Selectable>().FirstOrDefault(s => s is Button || s is Toggle);
                    if (sel == null) continue;
                    if (!sel.interactable || !sel.isActiveAndEnabled) Out.WriteLine(t.name + " is not interactable");
                    else if (sel is Button b) Dispatch(b.onClick.Invoke);
                    else if (sel is Toggle tg && !(tg.isOn && tg.group != null && !tg.group.allowSwitchOff)) Dispatch(() => tg.isOn = !tg.isOn);
                    break;
                }
            Engine.Frame();
            pointerTarget = null;
        }

        /// <summary>
        /// In Unity a drag spans frames and starts only past a threshold. Here every event is sent
        /// within this one call, with no frame between them, and the end data carries the whole
        /// delta at once. Input is left untouched.
        /// </summary>
        static void Drag(GameObject go, Vector2 delta)
        {
            Vector2 from = go.transform.position;
            var start = new PointerEventData { position = from, pressEventCamera = Camera.main, enterEventCamera = Camera.main };
            var end = new PointerEventData { position = from + delta, delta = delta, pressEventCamera = Camera.main, enterEventCamera = Camera.main };
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(start));
            Send<IBeginDragHandler>(go, h => h.OnBeginDrag(start));
            Send<IDragHandler>(go, h => h.OnDrag(end));
            Send<IEndDragHandler>(go, h => h.OnEndDrag(end));
            Send<IPointerUpHandler>(go, h => h.OnPointerUp(end));
        }

        /// <summary>What a scene's OnClick binding does: a public method of a component, or of the GameObject.</summary>
        static void Call(GameObject go, string spec)
        {
            string[] parts = spec.Split(new[] { ' ' }, 2);
            string typeName = parts[0].Substring(0, parts[0].LastIndexOf('.')), method = parts[0].Substring(parts[0].LastIndexOf('.') + 1);
            object target = typeName == "GameObject" ? go : (object)go.components.FirstOrDefault(c => c.GetType().Name == typeName);
            if (target == null) { Out.WriteLine("no " + typeName + " on " + go.name); return; }
            var m = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .First(x => x.Name == method && x.GetParameters().Length == (parts.Length > 1 ? 1 : 0));
            var args = parts.Length > 1 ? new[] { Convert.ChangeType(parts[1], m.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) } : null;
            m.Invoke(target, args);
        }

        public static string Describe(string path, GameObject go)
        {
            var sb = new StringBuilder(path + ": active=" + go.activeInHierarchy.ToString().ToLower() + " children=" + go.transform.childCount);
            foreach (var c in go.components)
            {
                if (c is Text text) sb.Append(" text=\"" + text.text + "\"");
                else if (c is InputField input) sb.Append(" input=\"" + input.text + "\"");
                else if (c.GetType().Name == "TEXDraw") sb.Append(" tex=\"" + c.GetType().GetField("text").GetValue(c) + "\"");
                else if (c is Image image) sb.Append(" color=" + image.color + (image.sprite ? " sprite=" + image.sprite.rect.width + "x" + image.sprite.rect.height : ""));
                if (c is Slider slider) sb.Append(" value=" + slider.value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (c is Toggle toggle) sb.Append(" isOn=" + toggle.isOn.ToString().ToLower());
                if (c is Selectable s) sb.Append(" interactable=" + s.interactable.ToString().ToLower());
            }
            if (go.transform.localPosition.x != 0 || go.transform.localPosition.y != 0) sb.Append(" pos=" + go.transform.localPosition);
            if (go.transform is RectTransform rt && (rt.sizeDelta.x != 0 || rt.sizeDelta.y != 0)) sb.Append(" size=" + rt.sizeDelta);
            return sb.ToString().Replace("\n", "\\n");
        }
    }
}
