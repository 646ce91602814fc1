// Stand-in of the Unity player and of the hosting page/activity: builds the first scene, runs frames
// and reads the page's lines from standard input (see README.md).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string kind = args.Length > 0 ? args[0] : "Web";
            if (kind != "Web" && kind != "App")
            {
                Console.Error.WriteLine("usage: Player [Web|App]   (then lines: OBJECT METHOD [VALUE] | click PATH | wait SECONDS | screen)");
                return 2;
            }
            Console.OutputEncoding = Encoding.UTF8;
            PlayerScenes.Register();
            PlayerScenes.BuildFirstScene(kind);

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            while (!lines.IsCompleted)
            {
                string line;
                // Frames run only while no page line is waiting, so lines that arrive together are
                // all obeyed before the next frame. The Unity player keeps running its frames
                // instead.
                if (lines.TryTake(out line, 0)) Obey(line.Trim());
                else Wait(Engine.FrameTime);
            }
            return 0;
        }

        /// <summary>Runs frames at their own pace for that many seconds.</summary>
        static void Wait(float seconds)
        {
            var clock = Stopwatch.StartNew();
            for (int frame = 1; frame * Engine.FrameTime <= seconds + 1e-4f; frame++)
            {
                Engine.Frame();
                int sleep = (int)(frame * Engine.FrameTime * 1000 - clock.ElapsedMilliseconds);
                if (sleep > 0) Thread.Sleep(sleep);
            }
        }

        static void Obey(string line)
        {
            if (line.Length == 0 || line.StartsWith("#")) return;
            string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            switch (parts[0])
            {
                case "wait":
                    float seconds;
                    if (parts.Length > 1 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) Wait(seconds);
                    else Console.WriteLine("wait needs SECONDS");
                    return;
                case "screen":
                    Console.WriteLine("--- screen ---");
                    foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
                    {
                        if (go.transform.parent == null) Print(go.transform, 0);
                    }
                    Console.WriteLine("--------------");
                    return;
                case "click":
                    GameObject target = parts.Length > 1 ? GameObject.Find(line.Substring(6).Trim()) : null;
                    Button button = target != null ? target.GetComponent<Button>() : null;
                    if (button == null) Console.WriteLine("click: no active Button at " + (parts.Length > 1 ? line.Substring(6).Trim() : "(no path)"));
                    else button.onClick.Invoke();
                    return;
            }
            // The page's SendMessage(object, method, value).
            GameObject receiver = GameObject.Find(parts[0]);
            if (receiver == null || parts.Length < 2)
            {
                Console.WriteLine(receiver == null ? "SendMessage: object " + parts[0] + " not found!" : "SendMessage needs OBJECT METHOD [VALUE]");
                return;
            }
            if (parts.Length > 2) receiver.SendMessage(parts[1], parts[2]);
            else receiver.SendMessage(parts[1]);
        }

        /// <summary>The stand-in's screen: an active object, its texts and, for a camera, where it looks from.</summary>
        static void Print(Transform t, int depth)
        {
            var line = new StringBuilder(new string(' ', depth * 2)).Append(t.name);
            foreach (Text text in t.GetComponents<Text>()) line.Append(" \"").Append(text.text).Append('"');
            foreach (TextMesh text in t.GetComponents<TextMesh>()) line.Append(" \"").Append(text.text).Append('"');
            foreach (Camera camera in t.GetComponents<Camera>())
            {
                line.AppendFormat(CultureInfo.InvariantCulture, " [camera at {0} facing {1}, field of view {2:0.#}]",
                    t.position, t.eulerAngles, camera.fieldOfView);
            }
            Console.WriteLine(line);
            foreach (Transform child in t)
            {
                if (child.gameObject.activeSelf) Print(child, depth + 1);
            }
        }
    }
}
