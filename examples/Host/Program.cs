// The host: plays Unity's part for the game's scripts. It builds the scene (Scene.Build), runs the player loop
// frame by frame at the engine's frame step, and reads commands from standard input, one a line:
//   frames N | touch down | touch up | press Type.Method | offline | online | back | show Type | quit
// The device folder (UNITY_PERSISTENT_DATA_PATH) and the server address (GAME_SERVER_URL) are read by the engine
// stand-in and the game's client themselves. What the game logs goes to standard output as it happens.
using System;
using System.Diagnostics;
using System.Reflection;
using Core.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static class Program
    {
        private const double FRAME_SECONDS = 1.0 / 30.0;
        private const double QUIT_WAIT_SECONDS = 5.0;
        private const int QUIT_MIN_FRAMES = 5;

        private static Stopwatch s_clock = Stopwatch.StartNew();
        private static double s_nextFrame;

        public static int Main(string[] args)
        {
            Say("device folder " + Application.persistentDataPath + ", server " + (Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "(default)"));
            Scene.Build();
            RunFrames(1);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Say("> " + line);
                if (line == "quit")
                {
                    break;
                }
                try
                {
                    if (!Run(line))
                    {
                        RunFrames(1);
                    }
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine("[Exception] " + (e.InnerException ?? e));
                }
            }

            Quit();
            return 0;
        }

        // Runs one command; true when it ran frames itself.
        private static bool Run(string line)
        {
            string[] words = line.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string argument = words.Length > 1 ? words[1].Trim() : string.Empty;
            switch (words[0])
            {
                case "frames":
                    RunFrames(int.Parse(argument));
                    return true;
                case "touch":
                    Touch(argument);
                    return false;
                case "press":
                    Press(argument);
                    return false;
                case "offline":
                    Application.internetReachability = NetworkReachability.NotReachable;
                    return false;
                case "online":
                    Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                    return false;
                case "back":
                    GeneralEvents.SendSystemBackPressedEvent();
                    return false;
                case "show":
                    Show(argument);
                    return false;
                default:
                    Say("unknown command: " + line);
                    return false;
            }
        }

        // Frames at the engine's step (1/30 s), paced in real time so the server's answers arrive as in a game.
        private static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                double now = s_clock.Elapsed.TotalSeconds;
                if (s_nextFrame > now)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(s_nextFrame - now));
                }
                s_nextFrame = Math.Max(s_nextFrame, now) + FRAME_SECONDS;
                Engine.Step();
            }
        }

        private static void Touch(string argument)
        {
            InputTouchArea area = Live<InputTouchArea>(typeof(InputTouchArea));
            if (area == null)
            {
                Say("no active InputTouchArea");
            }
            else if (argument == "down")
            {
                area.OnPointerDown(new PointerEventData());
            }
            else if (argument == "up")
            {
                area.OnPointerUp(new PointerEventData());
            }
            else
            {
                Say("touch down | touch up");
            }
        }

        // As a UI button's click: the public method of the live, active component of the type.
        private static void Press(string argument)
        {
            int dot = argument.LastIndexOf('.');
            Type type = dot > 0 ? FindType(argument.Substring(0, dot)) : null;
            if (type == null)
            {
                Say("press Type.Method: no component type " + argument);
                return;
            }
            string methodName = argument.Substring(dot + 1);
            MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
            if (method == null)
            {
                Say("no public method " + methodName + "() on " + type.FullName);
                return;
            }
            Component target = Live<Component>(type);
            if (target == null)
            {
                Say("no active " + type.FullName);
                return;
            }
            method.Invoke(target, null);
        }

        // The component's active state, the text of each of its Text fields and the state of its GameObject fields.
        private static void Show(string argument)
        {
            Type type = FindType(argument);
            if (type == null)
            {
                Say("show: no component type " + argument);
                return;
            }
            int found = 0;
            foreach (Component c in Engine.FindAll<Component>())
            {
                if (!type.IsInstanceOfType(c))
                {
                    continue;
                }
                found++;
                Behaviour behaviour = c as Behaviour;
                bool active = behaviour != null ? behaviour.isActiveAndEnabled : c.gameObject.activeInHierarchy;
                Say("show " + type.Name + " '" + c.name + "' active=" + active);
                for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = f.GetValue(c);
                        Text text = value as Text;
                        GameObject go = value as GameObject;
                        if (text != null)
                        {
                            Say("  " + f.Name + " text=\"" + text.text + "\"" + (text.isActiveAndEnabled ? string.Empty : " (hidden)"));
                        }
                        else if (go != null)
                        {
                            Say("  " + f.Name + " active=" + go.activeInHierarchy);
                        }
                    }
                }
            }
            if (found == 0)
            {
                Say("show " + type.Name + ": none");
            }
        }

        // Pauses and quits the game (Unity's OnApplicationPause(true) and OnApplicationQuit), then runs frames
        // until the client has no request waiting for an answer (at most QUIT_WAIT_SECONDS).
        private static void Quit()
        {
            Engine.SendMessageToAll("OnApplicationPause", true);
            Engine.SendMessageToAll("OnApplicationQuit");
            double until = s_clock.Elapsed.TotalSeconds + QUIT_WAIT_SECONDS;
            int frames = 0;
            while (frames < QUIT_MIN_FRAMES || (HasPendingRequests() && s_clock.Elapsed.TotalSeconds < until))
            {
                RunFrames(1);
                frames++;
            }
            Say("quit");
        }

        // The client has requests still waiting for an answer (those held for a player that does not exist are not).
        private static bool HasPendingRequests()
        {
            return Core.Utils.MonoSingleton<Evrario.Server>.HasInstance && Core.Utils.MonoSingleton<Evrario.Server>.Instance.HasPendingRequests();
        }

        private static T Live<T>(Type type) where T : Component
        {
            foreach (Component c in Engine.FindAll<Component>())
            {
                Behaviour behaviour = c as Behaviour;
                if (type.IsInstanceOfType(c) && (behaviour == null ? c.gameObject.activeInHierarchy : behaviour.isActiveAndEnabled))
                {
                    return (T)c;
                }
            }
            return null;
        }

        // A component type by name or full name, from the game's scripts first, then the engine's.
        private static Type FindType(string name)
        {
            Assembly[] assemblies = new Assembly[] { typeof(GameStart).Assembly, typeof(Component).Assembly };
            foreach (Assembly assembly in assemblies)
            {
                foreach (Type t in assembly.GetTypes())
                {
                    if ((t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        private static void Say(string message)
        {
            Console.Out.WriteLine("[Host] " + message);
        }
    }
}
