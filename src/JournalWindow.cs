/*
 * Keeps the journal window's state in static fields and draws it with Unity's immediate-mode GUI.
 * Tick handles the keys: the configured key toggles the window, Escape closes it, and while it is
 * open the cached lines are refreshed. OnGui draws only while the window is open. The lines come
 * from MuninControl and are fetched again only when MuninControl.Version differs from the version
 * last copied. Blocking stays true for one frame after closing, so the keypress that closed the
 * window is not also seen as input for the game.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;
using PeldeBex.Core;

namespace PeldeBex.Munin
{
    /// <summary>
    /// The journal's window and the text of it, purely procedural.
    /// </summary>
    public static class JournalWindow
    {
        /// <summary>
        /// A fixed id for GUI.Window, so the window keeps the same identity from frame to frame.
        /// </summary>
        private const int WindowId = 0x4D554E49;

        private static bool _open;
        private static Vector2 _scroll;
        /// <summary>
        /// Starts far enough back that Blocking is false before the window is ever opened.
        /// </summary>
        private static int _closedFrame = -10;
        private static bool _scrollToEnd;
        private static bool _loggedDrawError;

        private static GUIStyle _window;
        private static GUIStyle _title;
        private static GUIStyle _heading;
        private static GUIStyle _line;
        private static GUIStyle _note;
        private static GUIStyle _button;
        private static Texture2D _back;

        private static List<SagaLine> _lines = new List<SagaLine>();
        /// <summary>
        /// -1 makes the first Refresh fetch the lines, unless MuninControl.Version is itself -1.
        /// </summary>
        private static int _linesVersion = -1;

        public static bool IsOpen
        {
            get { return _open; }
        }

        /// <summary>The lines as the window shows them, heading lines flagged.</summary>
        public static string[] ShownLines
        {
            get
            {
                string[] lines = new string[_lines.Count];
                for (int i = 0; i < _lines.Count; i++)
                {
                    // A new array on each read, with "# " in front of heading lines so they can be
                    // told apart as plain strings.
                    lines[i] = (_lines[i].IsHeading ? "# " : "") + _lines[i].Text;
                }
                return lines;
            }
        }

        /// <summary>Where the last saved copy went, in the form the window shows. Empty until a copy is
        /// saved after the window opened.</summary>
        public static string LastSaved { get; private set; } = "";

        internal static bool Blocking
        {
            // True on the frame the window closed and on the next one: closed at frame 100, this
            // holds through frame 101.
            get { return _open || Time.frameCount <= _closedFrame + 1; }
        }

        public static void SetOpen(bool open)
        {
            if (open == _open)
            {
                return;
            }

            if (open)
            {
                // Opening is refused without a local player or an applied window, and nothing
                // changes, so a later call can try again.
                if (Player.m_localPlayer == null || Plugin.Window == null || !Plugin.Window.Applied)
                {
                    return;
                }
                _open = true;
                // Forces Refresh to fetch the lines again even if the version has not changed
                // since the last time the window was open.
                _linesVersion = -1;
                _scrollToEnd = true;
                LastSaved = "";
                Refresh();
                Log.Debug("Journal opened.");
            }
            else
            {
                _open = false;
                _closedFrame = Time.frameCount;
                // Takes keyboard focus away from any control in the window so it does not keep
                // focus after closing.
                GUIUtility.keyboardControl = 0;
                Log.Debug("Journal closed.");
            }
        }

        /// <summary>
        /// The same lines as plain text. Returns where they went and keeps it so the window can say so.
        /// </summary>
        public static string SaveText()
        {
            string saved = MuninControl.SaveText();
            LastSaved = saved ?? "";
            return saved;
        }

        private static void Refresh()
        {
            if (_linesVersion == MuninControl.Version)
            {
                return;
            }
            _lines = MuninControl.Lines();
            _linesVersion = MuninControl.Version;
            _scrollToEnd = true;
        }

        internal static void Tick()
        {
            if (Plugin.Window == null || !Plugin.Window.Applied || Plugin.Cfg == null)
            {
                return;
            }

            // Losing the player or the network closes the window before any key is read.
            if (_open && (Player.m_localPlayer == null || ZNet.instance == null))
            {
                SetOpen(false);
                return;
            }

            KeyCode key = Plugin.Cfg.JournalKey.Value;
            // The toggle key is handled first, and the method returns, so the same press cannot
            // also close through Escape or trigger a refresh.
            if (key != KeyCode.None && MuninInput.KeyDown(key))
            {
                if (_open)
                {
                    SetOpen(false);
                }
                else if (!GameUiBusy())
                {
                    SetOpen(true);
                }
                return;
            }

            if (!_open)
            {
                return;
            }
            if (MuninInput.KeyDown(KeyCode.Escape))
            {
                SetOpen(false);
                return;
            }

            Refresh();
        }

        /// <summary>
        /// Another window of the game is open or the character is dead, so the journal waits.
        /// </summary>
        private static bool GameUiBusy()
        {
            if (Console.IsVisible() || TextInput.IsVisible())
            {
                return true;
            }
            if (Chat.instance != null && Chat.instance.HasFocus())
            {
                return true;
            }
            if (Player.m_localPlayer != null && Player.m_localPlayer.IsDead())
            {
                return true;
            }
            // Any one of these windows open is enough to count as busy.
            return Menu.IsVisible() || Minimap.IsOpen() || InventoryGui.IsVisible() || StoreGui.IsVisible();
        }

        // --- drawing -------------------------------------------------------------------------------

        /// <summary>
        /// A draw error is logged once, so a broken frame cannot be reported every frame.
        /// </summary>
        internal static void OnGui()
        {
            if (!_open)
            {
                return;
            }
            try
            {
                Draw();
            }
            catch (Exception ex)
            {
                // The flag is never reset, so only the first failure is logged, whatever the later
                // errors are.
                if (!_loggedDrawError)
                {
                    _loggedDrawError = true;
                    Log.Warning("The journal could not draw a frame: " + ex.Message);
                }
            }
        }

        private static void Ensure()
        {
            // Both the styles and the texture are checked, and everything is built again if either
            // is missing.
            if (_window != null && _back != null)
            {
                return;
            }

            // A 1x1 texture in one colour, used as the window background. HideAndDontSave keeps it
            // out of the hierarchy and out of saved scenes.
            _back = new Texture2D(1, 1) { hideFlags = HideFlags.HideAndDontSave };
            _back.SetPixel(0, 0, new Color(0.09f, 0.08f, 0.07f, 0.96f));
            _back.Apply();

            GUISkin skin = GUI.skin;
            _window = new GUIStyle(skin.window)
            {
                padding = new RectOffset(18, 18, 14, 14)
            };
            _window.normal.background = _back;
            _window.onNormal.background = _back;

            _title = new GUIStyle(skin.label)
            {
                fontSize = 22,
                fontStyle = FontStyle.Bold,
                wordWrap = false
            };
            _title.normal.textColor = new Color(0.91f, 0.72f, 0.31f);

            _heading = new GUIStyle(skin.label)
            {
                fontSize = 16,
                fontStyle = FontStyle.Bold,
                wordWrap = true,
                margin = new RectOffset(0, 0, 12, 4)
            };
            _heading.normal.textColor = new Color(0.91f, 0.72f, 0.31f);

            _line = new GUIStyle(skin.label)
            {
                fontSize = 15,
                wordWrap = true,
                margin = new RectOffset(0, 0, 2, 4)
            };
            _line.normal.textColor = new Color(0.92f, 0.9f, 0.86f);

            _note = new GUIStyle(skin.label)
            {
                fontSize = 12,
                wordWrap = true,
                fontStyle = FontStyle.Italic
            };
            _note.normal.textColor = new Color(0.65f, 0.63f, 0.6f);

            _button = new GUIStyle(skin.button) { fontSize = 14 };
        }

        private static void Draw()
        {
            Ensure();

            // Lays out in a 1080-high space and scales it to the screen. At 3840x2160, ui is 2, so
            // the logical screen is 1920x1080 and the window is 760x720 at (580, 180).
            float ui = Mathf.Clamp(Screen.height / 1080f, 0.5f, 4f);
            Matrix4x4 old = GUI.matrix;
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(ui, ui, 1f));

            // Caps the size at 760x720 and keeps a margin on small screens, of 40 wide and 80
            // high, in logical units.
            float w = Mathf.Min(760f, Screen.width / ui - 40f);
            float h = Mathf.Min(720f, Screen.height / ui - 80f);
            Rect rect = new Rect((Screen.width / ui - w) / 2f, (Screen.height / ui - h) / 2f, w, h);
            GUI.Window(WindowId, rect, DrawWindow, GUIContent.none, _window);

            // Restores the matrix so GUI drawn after this is not scaled.
            GUI.matrix = old;
        }

        private static void DrawWindow(int id)
        {
            GUILayout.Label(MuninControl.Title, _title);
            GUILayout.Space(6f);

            _scroll = GUILayout.BeginScrollView(_scroll, false, true);
            if (_lines.Count == 0)
            {
                // Shown in place of the lines; the loop below then draws nothing.
                GUILayout.Label("Munin remembers nothing yet.", _line);
            }
            foreach (SagaLine line in _lines)
            {
                GUILayout.Label(line.Text, line.IsHeading ? _heading : _line);
            }
            GUILayout.EndScrollView();

            // The jump waits for the Repaint pass, after layout has measured the lines, so new
            // content is in place before the view moves to the bottom.
            if (_scrollToEnd && Event.current.type == EventType.Repaint)
            {
                // A value past any content height, which puts the view at its end.
                _scroll.y = float.MaxValue;
                _scrollToEnd = false;
            }

            GUILayout.Space(8f);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Save as text", _button, GUILayout.Width(150f)))
            {
                SaveText();
            }
            GUILayout.Space(12f);
            string key = Plugin.Cfg != null ? Plugin.Cfg.JournalKey.Value.ToString() : "";
            // After a save, the note shows where the copy went; otherwise it shows how to close.
            GUILayout.Label(LastSaved.Length > 0 ? "Saved to " + LastSaved : "Close with " + key + " or Escape.", _note);
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Close", _button, GUILayout.Width(100f)))
            {
                SetOpen(false);
            }
            GUILayout.EndHorizontal();
        }
    }
}
