using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// One device and one game server for a test: the server stand-in in-process on a free port, a fresh
    /// device folder, and the host's scene built on the engine stand-in. Start/Restart play a launch of the app.
    /// </summary>
    public sealed class World : IDisposable
    {
        public GameServer.Server Server;
        public readonly string Folder;
        public readonly StringWriter Log = new StringWriter();
        private readonly int m_port;

        public World(bool serverUp = true)
        {
            Folder = Path.Combine(Path.GetTempPath(), "plank-test-" + Guid.NewGuid().ToString("N"));
            m_port = GameServer.Server.FindFreePort();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Folder);
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + m_port + "/");
            Console.SetOut(Log);
            if (serverUp)
            {
                StartServer();
            }
        }

        public void StartServer()
        {
            if (Server == null)
            {
                Server = new PaidServer();
            }
            Server.Start(m_port);
        }

        public void StopServer()
        {
            Server.Stop();
        }

        /// <summary>Launches the app: a clean engine and statics, then the host's scene.</summary>
        public World Start(int frames = 90)
        {
            Shutdown();
            Host.Scene.Build();
            RunFrames(frames);
            if (frames > 0)
            {
                // A loaded machine answers late: let the start's requests come back before the test goes on.
                RunUntil(() => !Evrario.Server.Instance.HasPendingRequests(), 900);
            }
            return this;
        }

        /// <summary>Quits the app and launches it again on the same device folder.</summary>
        public World Restart(int frames = 90)
        {
            Engine.SendMessageToAll("OnApplicationQuit");
            RunFrames(10);
            return Start(frames);
        }

        public void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Engine.Step();
                Thread.Sleep(2);
            }
        }

        /// <summary>Steps frames until the condition holds; false when it never does.</summary>
        public bool RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Engine.Step();
                Thread.Sleep(2);
            }
            return condition();
        }

        /// <summary>The screen the game logged last ("Screen: ...").</summary>
        public string LoggedScreen()
        {
            string log = Log.ToString();
            int start = log.LastIndexOf("Screen: ") + "Screen: ".Length;
            return log.Substring(start, log.IndexOf(Environment.NewLine, start) - start);
        }

        public static T Find<T>() where T : Component
        {
            foreach (T component in Engine.FindAll<T>())
            {
                return component;
            }
            return null;
        }

        private static void Shutdown()
        {
            Engine.Reset();
            IronSource.ResetForTests();
            UnityEngine.Purchasing.UnityPurchasing.TestPaymentsSucceed = false;
            ResetStatics();
        }

        /// <summary>
        /// A new process starts with fresh statics: drop the game's static event subscribers, counters and
        /// lazily made instances that the destroyed objects left behind.
        /// </summary>
        private static void ResetStatics()
        {
            foreach (Type type in typeof(GameStart).Assembly.GetTypes())
            {
                if (type.ContainsGenericParameters)
                {
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.IsLiteral || field.IsInitOnly)
                    {
                        continue;
                    }
                    Type ft = field.FieldType;
                    if (typeof(Delegate).IsAssignableFrom(ft) || (ft.IsClass && ft.Assembly == type.Assembly))
                    {
                        field.SetValue(null, null);
                    }
                    else if (ft == typeof(int) || ft == typeof(bool) || ft == typeof(long))
                    {
                        field.SetValue(null, Activator.CreateInstance(ft));
                    }
                }
            }
        }

        /// <summary>The server stand-in taking the store stand-in's receipts, made only where a test sets the store to paid.</summary>
        private class PaidServer : GameServer.Server
        {
            protected override bool IsReceiptValid(string payload)
            {
                return payload.StartsWith("fake-payload-");
            }
        }

        public void Dispose()
        {
            Shutdown();
            if (Server != null)
            {
                Server.Stop();
            }
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
