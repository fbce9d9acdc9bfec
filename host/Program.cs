/*
 * Runs the game headless from a script read on standard input: after the start scene loads and one
 * frame runs, each line is echoed and parsed into words. Run turns the words into input changes,
 * touch events or button presses, then steps the engine. Report follows every command and prints
 * what the frames produced: new log entries, new sound events, bank changes and a status line. The
 * held list and the sound and bank counters live across commands, so a hold lasts until a release,
 * and each report shows only what is new since the last one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The start: does Unity's part and no more. It registers the scenes the game loads by name, loads the first one,
    /// then runs frames of 1/60 s driven by typed commands, printing after each what Debug.Log wrote and a status line.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Every frame step uses this fixed delta, so the same script always steps the game the
        /// same way.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        /// <summary>The hold commands whose input stays set until release.</summary>
        private static readonly List<string[]> held = new List<string[]>();

        /// <summary>The sound events already printed and the banks loaded at the last report.</summary>
        private static int soundsSeen;
        /// <summary>
        /// This starts empty, so the first report prints every bank that is already loaded as a
        /// load.
        /// </summary>
        private static string[] banksSeen = new string[0];

        private const string Help =
@"commands:
  key <KeyCode> [frames]          hold a key (Escape is the device back key), default 1 frame
  button <name> [frames]          hold a virtual button: A B X Y LeftShoulder RightShoulder LeftTrigger RightTrigger I J K L 1-4 Space
  axis <Horizontal|Vertical> <value> [frames]
  hold key <KeyCode> | hold button <name> | hold axis <Horizontal|Vertical> <value>
                                  hold an input through the next commands, until release
  release                         let go of every held input
  tap <object> [x y]              touch down and up on the named object at a screen point (default: screen centre)
  drag <object> <x1> <y1> <x2> <y2> [frames]   touch drag across the named object
  click <button>                  press the named UI button (or the one whose label reads that text)
  app <pause|resume>              the app goes to the background or comes back
  wait <seconds>                  run frames for that long
  frames <n>                      run n frames
  status                          print the status line
  show <object>                   print the object and each active object under it: path, position, scale, what it shows
  enemies                         print each live enemy: name, position, health, state, clip
  quit";

        public static int Main(string[] args)
        {
            Scenes.RegisterAll();
            // A first command-line argument picks the starting scene instead of Scenes.First.
            SceneManager.LoadSceneNow(args.Length > 0 ? args[0] : Scenes.First);
            // One step runs before the first report, so what the scene does on its first frame is
            // printed with it.
            Engine.Step(FrameTime);
            Report();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped without an echo or a report.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                // quit is checked before Run, so it leaves with no final report.
                if (line == "quit") break;
                try
                {
                    // RemoveEmptyEntries stops repeated spaces from making empty words. An unknown
                    // command, or a hold that names no input, returns false, and the usage text is
                    // printed.
                    if (!Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries))) Console.WriteLine(Help);
                }
                catch (Exception e)
                {
                    // Parse errors, missing arguments and unknown objects all end up here. The
                    // loop goes on, and the report below still runs.
                    Console.WriteLine("error: " + e.Message);
                }
                Report();
                // This is checked after the report, so whatever the game printed while asking to
                // quit is still shown.
                if (Application.QuitRequested) break;
            }
            return 0;
        }

        /// <summary>
        /// A missing word gives the fallback; a word that is not a number throws. For example,
        /// Int(["frames"], 1, 1) gives 1.
        /// </summary>
        private static int Int(string[] a, int i, int fallback) => a.Length > i ? int.Parse(a[i], CultureInfo.InvariantCulture) : fallback;

        private static float Float(string[] a, int i) => float.Parse(a[i], CultureInfo.InvariantCulture);

        /// <summary>
        /// Joins words from 'from' up to but not including 'upTo', so names may contain spaces:
        /// ["tap","Main","Menu"] with 1 and 3 gives "Main Menu".
        /// </summary>
        private static string Name(string[] a, int from, int upTo) => string.Join(" ", a, from, upTo - from);

        /// <summary>Sets or clears the input a hold command names.</summary>
        private static bool Hold(string[] a, bool on)
        {
            // A hold needs at least three words. A short one falls to default and prints the usage
            // text instead of throwing.
            switch (a.Length > 2 ? a[1] : "")
            {
                case "key": Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), a[2], true), on); return true;
                case "button": Input.SetButton(a[2], on); return true;
                // Releasing an axis sets it back to 0. Only setting one reads the value word.
                case "axis": Input.SetAxis(a[2], on ? Float(a, 3) : 0f); return true;
                default: return false;
            }
        }

        private static void Frames(int n)
        {
            // When n is zero or negative, no frame runs.
            for (int i = 0; i < n; i++) Engine.Step(FrameTime);
        }

        private static bool Run(string[] a)
        {
            switch (a[0])
            {
                case "key":
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true);
                    Input.SetKey(key, true);
                    Frames(Int(a, 2, 1));
                    // The key is let go after the held frames, and one more frame runs so the game
                    // sees the release.
                    Input.SetKey(key, false);
                    Frames(1);
                    return true;
                case "button":
                    Input.SetButton(a[1], true);
                    Frames(Int(a, 2, 1));
                    Input.SetButton(a[1], false);
                    Frames(1);
                    return true;
                case "axis":
                    Input.SetAxis(a[1], Float(a, 2));
                    Frames(Int(a, 3, 1));
                    Input.SetAxis(a[1], 0f);
                    Frames(1);
                    return true;
                case "hold":
                    // Only a hold that Hold accepted is recorded. The same hold given twice is
                    // recorded twice, and release clears both.
                    if (!Hold(a, true)) return false;
                    held.Add(a);
                    return true;
                case "release":
                    foreach (var h in held) Hold(h, false);
                    held.Clear();
                    return true;
                case "tap":
                {
                    // The last two words are the point when both are numbers; the words before them name the object.
                    bool point = a.Length > 3 && float.TryParse(a[^2], NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                        && float.TryParse(a[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out _);
                    // With "tap Start 10 20", point is true and the name is "Start". With "tap
                    // Main Menu", there are only three words, so the whole rest is the name. With
                    // "tap 10 20", "10 20" becomes the name.
                    var target = Find(Name(a, 1, point ? a.Length - 2 : a.Length));
                    // Without a point, the touch lands at the screen centre.
                    Vector2 at = point ? new Vector2(Float(a, a.Length - 2), Float(a, a.Length - 1)) : new Vector2(Screen.width / 2f, Screen.height / 2f);
                    var data = ExecuteEvents.Press(target, at);
                    Frames(1);
                    ExecuteEvents.Release(data);
                    Frames(1);
                    return true;
                }
                case "drag":
                {
                    // Only the single word after drag is used as the object name.
                    var target = Find(a[1]);
                    Vector2 from = new Vector2(Float(a, 2), Float(a, 3)), to = new Vector2(Float(a, 4), Float(a, 5));
                    // n is at least 1, so the division below is never by zero. With n = 2, the
                    // moves go to halfway and then to 'to' itself.
                    int n = Math.Max(1, Int(a, 6, 10));
                    var data = ExecuteEvents.Press(target, from);
                    Frames(1);
                    for (int i = 1; i <= n; i++)
                    {
                        ExecuteEvents.Move(data, Vector2.Lerp(from, to, i / (float)n));
                        Frames(1);
                    }
                    ExecuteEvents.Release(data);
                    Frames(1);
                    return true;
                }
                case "click":
                {
                    string name = Name(a, 1, a.Length);
                    // Find throws if nothing matches. A match that has no Button is reported by
                    // the next line.
                    var button = Find(name).GetComponent<Button>();
                    if (button == null) throw new ArgumentException(name + " has no Button");
                    button.Press();
                    Frames(1);
                    return true;
                }
                case "app":
                    // Any word other than pause resumes the app.
                    Engine.SendApplicationPause(a[1] == "pause");
                    Frames(1);
                    return true;
                case "wait":
                    Engine.Run(Float(a, 1), FrameTime);
                    return true;
                case "frames":
                    Frames(Int(a, 1, 1));
                    return true;
                case "status":
                    // There is nothing to do here, because the report after every command already
                    // prints the status line.
                    return true;
                case "show":
                    foreach (var l in Status.Show(Find(Name(a, 1, a.Length)))) Console.WriteLine(l);
                    return true;
                case "enemies":
                    foreach (var l in Status.Enemies()) Console.WriteLine(l);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The active object of that name (with several, the one drawn last: the top overlay's), else the button whose label
        /// reads that text (e.g. a room in the room select list).
        /// </summary>
        public static GameObject Find(string name)
        {
            // With several matches, the last one in FindObjectsOfType's order is taken.
            var found = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == name).Select(t => t.gameObject).LastOrDefault();
            if (found == null)
                found = UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.text == name).Select(t => t.GetComponentInParent<Button>())
                    .LastOrDefault(b => b != null)?.gameObject;
            if (found == null) throw new ArgumentException("no active object named " + name);
            return found;
        }

        private static void Report()
        {
            // Plain logs print as "log:". Other types use their name in lower case, so a Warning
            // prints as "warning:".
            foreach (var (type, message) in Debug.TakeLog())
                Console.WriteLine((type == LogType.Log ? "log: " : type.ToString().ToLowerInvariant() + ": ") + message);
            // The Wwise stand-in's record: events posted since the last report (by the name of their object, even one destroyed since),
            // from the start again once a reset clears it; then the banks unloaded and loaded.
            var posted = AkSoundEngine.PostedEvents;
            // If the list is now shorter than the count seen, it has been cleared, so printing
            // starts again from the first event.
            if (soundsSeen > posted.Count) soundsSeen = 0;
            foreach (var e in posted.Skip(soundsSeen)) Console.WriteLine("sound: " + e.EventName + " " + (e.GameObject is null ? "-" : e.GameObject.name));
            // The count is stored so the next report skips the events already printed.
            soundsSeen = posted.Count;
            // Banks are compared as sets, so a bank loaded and then unloaded between two reports
            // is printed in neither list.
            foreach (var bank in banksSeen.Except(AkSoundEngine.LoadedBanks)) Console.WriteLine("bank: unload " + bank);
            foreach (var bank in AkSoundEngine.LoadedBanks.Except(banksSeen)) Console.WriteLine("bank: load " + bank);
            banksSeen = AkSoundEngine.LoadedBanks.ToArray();
            // The status line always comes last in a report.
            Console.WriteLine(Status.Line());
        }
    }
}
