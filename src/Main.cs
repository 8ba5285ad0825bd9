/*
 * Shows a localized name for the current location whenever Unity's active scene changes. Load
 * reads the saved settings, loads a JSON file that maps scene names to display text for the game's
 * language, builds a hidden overlay canvas with centred text, and hooks the mod manager callbacks
 * and the scene-change event. On each scene change the handler looks up the scene name, shows the
 * result on the canvas, as a game tip or both, and then restarts a one-shot timer. When the timer
 * fires, the cleanup is posted back to the thread captured in Load, which clears and hides the
 * text. All state is static and created in Load, so Load must finish before any handler runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Timers;
using Json;
using Pathea;
using UnityModManagerNet;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


namespace PortiaCurrentLocation
{
    /// <summary>
    /// Persisted by the mod manager between sessions.
    /// </summary>
    public class Settings : UnityModManager.ModSettings
    {
        /// <summary>
        /// When true, a scene with no entry in the language file shows its raw scene name instead
        /// of being hidden.
        /// </summary>
        public bool UseFallbackNames;
        /// <summary>
        /// When true, the location is also sent through the game's tips manager.
        /// </summary>
        public bool TooltipMessage;
        /// <summary>
        /// Milliseconds the on-screen text stays visible; it becomes the timer's Interval and is
        /// clamped to 1000–10000 in both Load and the settings GUI.
        /// </summary>
        public int DisplayTime = 5000;
        public bool OnScreenMessage = true;

        /// <summary>
        /// Hands this instance to the mod manager's static Save, which writes it for the given mod
        /// entry.
        /// </summary>
        public override void Save(UnityModManager.ModEntry modEntry)
        {
            Save(this, modEntry);
        }
    }

    public class Main
    {
        /// <summary>
        /// When OnToggle sets this to false, ActiveSceneChanged returns without doing anything, so
        /// text already on screen stays until the timer hides it.
        /// </summary>
        static bool modEnabled = true;
        static Text currentLocationText;

        private static UnityModManager.ModEntry.ModLogger _Logger;

        private static Timer displayTimer;
        private static System.Threading.SynchronizationContext mainThread;
        private static Font fnt = new Font();
        private static GameObject canvasGO = new GameObject();
        private static Canvas canvas = new Canvas();
        private static GameObject textGO = new GameObject();
        private static RectTransform rectTransform = new RectTransform();
        /// <summary>
        /// Keys are scene names, and each value is shown through ToString; it stays empty if the
        /// language file fails to load.
        /// </summary>
        private static IDictionary<string, object> languages = new Dictionary<string, object>();

        static Settings settings = new Settings();

        static Pathea.TipsNs.TipsMgr infoMessage;


        /// <summary>
        /// Creates the timer, canvas, text and language map that every other handler relies on,
        /// then subscribes those handlers.
        /// </summary>
        static void Load(UnityModManager.ModEntry modEntry)
        {

            _Logger = modEntry.Logger;
            settings = Settings.Load<Settings>(modEntry);
            // Guards against an edited settings file: a saved 20000 becomes 10000, and 500 becomes
            // 1000.
            settings.DisplayTime = Mathf.Clamp(settings.DisplayTime, 1000, 10000);
            Pathea.OptionNs.OptionsMgr optionsMgr = Pathea.Singleton<Pathea.OptionNs.OptionsMgr>.Self;
            _Logger.Log("[INFO] Detected game language: " + optionsMgr.GameLanguage.ToString());

            infoMessage = Pathea.Singleton<Pathea.TipsNs.TipsMgr>.Self;

            // Resolves to <working directory>/Mods/<this assembly's name>/lang, and the language
            // file is picked from there.
            String langPath = Path.Combine(Path.Combine(Path.Combine(Directory.GetCurrentDirectory(), "Mods"), Assembly.GetExecutingAssembly().GetName().Name), "lang");

            // The file name is the game language enum's text plus ".json"; if no such file exists,
            // english.json is used instead.
            if (File.Exists(Path.Combine(langPath, optionsMgr.GameLanguage.ToString() + ".json")))
            {
                langPath = Path.Combine(langPath, optionsMgr.GameLanguage.ToString() + ".json");
            }
            else
            {
                langPath = Path.Combine(langPath, "english.json");
                _Logger.Log("[INFO] " + optionsMgr.GameLanguage.ToString() + ".json not found! Falling back to English.");
            }
            
            // If reading or parsing fails, the error is logged and languages stays empty, so every
            // scene counts as unknown.
            try
            {
                using StreamReader streamReader = new StreamReader(langPath);
                languages = JsonParser.FromJson(streamReader.ReadToEnd());
            }
            catch(Exception ex)
            {
                _Logger.Log("[CRIT] " + ex.ToString());
            }

            // AutoReset false makes it fire once per Start, and it stays idle until a scene change
            // starts it.
            displayTimer = new Timer()
            {
                Interval = settings.DisplayTime,
                AutoReset = false,
                Enabled = false,
            };
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not on Unity's main
            // thread, so the handler posts its UI work to the main thread Load runs on.
            mainThread = System.Threading.SynchronizationContext.Current;
            displayTimer.Elapsed += DisplayTimerElapsed;

            fnt = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
            canvasGO.AddComponent<Canvas>();
            canvasGO.AddComponent<CanvasScaler>();
            canvasGO.AddComponent<GraphicRaycaster>();
            canvas = canvasGO.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;

            // The overlay stays hidden until a scene change has a message to show.
            canvas.enabled = false;

            textGO.transform.parent = canvasGO.transform;
            textGO.AddComponent<Text>();
            currentLocationText = textGO.GetComponent<Text>();
            currentLocationText.font = fnt;
            currentLocationText.fontStyle = FontStyle.Bold;
            currentLocationText.text = string.Empty;
            currentLocationText.color = Color.white;
            currentLocationText.fontSize = 40;
            currentLocationText.alignment = TextAnchor.MiddleCenter;

            rectTransform = currentLocationText.GetComponent<RectTransform>();
            // The position is relative to the canvas centre, so a 1080-pixel-high screen puts the
            // text 270 pixels above the middle (integer division). The box is as wide as the
            // screen at load time and 100 units tall.
            rectTransform.localPosition = new Vector3(0, Screen.height / 4, 0);
            rectTransform.sizeDelta = new Vector2(Screen.width, 100);

            modEntry.OnToggle += OnToggle;
            modEntry.OnGUI += ModEntryOnGUI;
            modEntry.OnSaveGUI += ModEntryOnSaveGUI;
            SceneManager.activeSceneChanged += ActiveSceneChanged;
            System.GC.Collect();
        }

        /// <summary>
        /// Fills the background with a 1x1 texture of bgColor and sets only the left and right
        /// margins.
        /// </summary>
        static GUIStyle CreateGUIStyle(Color bgColor, int margin)
        {
            GUIStyle windowStyle = new GUIStyle();

            GUIStyleState windowStyleState = new GUIStyleState();
            windowStyleState.background = new Texture2D(1, 1);
            windowStyleState.background.SetPixel(0, 0, bgColor);
            windowStyleState.background.Apply();

            windowStyle.normal = windowStyleState;

            windowStyle.margin.left = margin;
            windowStyle.margin.right = margin;

            return windowStyle;
        }

        /// <summary>
        /// Returning true accepts the enable or disable request.
        /// </summary>
        static bool OnToggle(UnityModManager.ModEntry modEntry, bool value)
        {
            modEnabled = value;
            return true;
        }

        /// <summary>
        /// Draws the settings panel inside the mod manager window; the display-time slider appears
        /// only while the on-screen message is enabled.
        /// </summary>
        static void ModEntryOnGUI(UnityModManager.ModEntry modEntry)
        {
            GUILayout.BeginVertical(CreateGUIStyle(new Color(0.5f, 0.5f, 0.5f, 0.5f), 0));
            settings.OnScreenMessage = GUILayout.Toggle(settings.OnScreenMessage, "在屏幕中间显示位置作为消息（evnotix）", GUILayout.ExpandWidth(true));

            if (settings.OnScreenMessage)
            {
                GUILayout.BeginVertical(CreateGUIStyle(new Color(0.6f, 0.6f, 0.6f, 0.5f), 20));

                GUILayout.Label("显示屏幕上消息的时间（evnotix）: " + settings.DisplayTime.ToString() + "ms", GUILayout.ExpandWidth(true));
                // Snaps the slider to 100 ms steps: a raw value of 4567.8 becomes 45.678, is
                // truncated to 45 and ends as 4500.
                settings.DisplayTime = 100 * (int)(GUILayout.HorizontalSlider(settings.DisplayTime, 1000, 10000, GUILayout.ExpandWidth(true)) / 100);
                settings.DisplayTime = Mathf.Clamp(settings.DisplayTime, 1000, 10000);
                // Setting Interval restarts a running countdown, so only a new time is set.
                if (displayTimer.Interval != settings.DisplayTime)
                {
                    displayTimer.Interval = settings.DisplayTime;
                }
                GUILayout.EndVertical();
            }
            settings.TooltipMessage = GUILayout.Toggle(settings.TooltipMessage, "在左下角显示位置作为提示消息（evnotix）", GUILayout.ExpandWidth(true));
            settings.UseFallbackNames = GUILayout.Toggle(settings.UseFallbackNames, "使用内部名称作为未知位置的备用项，而不是空文本用于调试（evnotix）", GUILayout.ExpandWidth(true));

            GUILayout.FlexibleSpace();
            GUILayout.BeginVertical(CreateGUIStyle(default, 15));
            // Restores the same defaults as the field initializers and sets the timer directly so
            // it matches the reset time.
            if (GUILayout.Button("重置为默认值（evnotix）", GUILayout.ExpandWidth(false)))
            {
                settings.UseFallbackNames = false;
                settings.DisplayTime = 5000;
                settings.OnScreenMessage = true;
                settings.TooltipMessage = false;
                displayTimer.Interval = 5000;
            }
            GUILayout.EndVertical();

            GUILayout.EndVertical();
        }

        /// <summary>
        /// Writes the settings when the mod manager saves; changes made in the GUI are only held in
        /// memory until then.
        /// </summary>
        static void ModEntryOnSaveGUI(UnityModManager.ModEntry modEntry)
        {

            settings.Save(modEntry);
            System.GC.Collect();
        }

        /// <summary>
        /// Scenes named "Game" and "custom" show no location: they hide the canvas and cancel any
        /// pending timer.
        /// </summary>
        static void ActiveSceneChanged(Scene oldScene, Scene newScene)
        {
            if (modEnabled)
            {
                if (newScene.name != "Game" && newScene.name != "custom")
                {
                    // A scene missing from the language file logs a warning on every visit.
                    if (!languages.ContainsKey(newScene.name))
                    {
                        _Logger.Log("[WARN] missing location info for: " + newScene.name);
                        if (settings.UseFallbackNames)
                        {
                            if (settings.OnScreenMessage)
                            {
                                canvas.enabled = true;
                                currentLocationText.text = newScene.name;
                            }
                            if (settings.TooltipMessage)
                            {
                                infoMessage.SendSimpleTip(newScene.name);
                            }
                        }
                        else
                        {
                            // Without fallback names, clears the display so the previous location
                            // does not linger over an unnamed scene.
                            canvas.enabled = false;
                            currentLocationText.text = string.Empty;
                        }
                    }
                    else
                    {
                        if (settings.OnScreenMessage)
                        {
                            canvas.enabled = true;
                            currentLocationText.text = languages[newScene.name].ToString();
                        }
                        if (settings.TooltipMessage)
                        {
                            infoMessage.SendSimpleTip(languages[newScene.name].ToString());
                        }
                    }
                    System.GC.Collect();
                    // Stop followed by Start restarts the countdown at the full interval, so a
                    // quick run of scene changes keeps the newest text visible for the whole
                    // display time.
                    if (settings.OnScreenMessage)
                    {
                        displayTimer.Stop();
                        displayTimer.Start();
                    }
                }
                else
                {
                    canvas.enabled = false;
                    displayTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread. Post queues the lambda on the context captured in
        /// Load, so the Unity objects are only changed on that thread.
        /// </summary>
        static void DisplayTimerElapsed(object source, ElapsedEventArgs e)
        {
            mainThread.Post(state =>
            {
                currentLocationText.text = string.Empty;
                canvas.enabled = false;
                // Leaves the timer stopped until the next scene change starts it again.
                displayTimer.Stop();
            }, null);
        }



    }
}
