using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AssemblyCSharp.Tests
{
    /// <summary>
    /// Base of the tests: a fresh engine stand-in, the errors it logs, and what it prints (the page's
    /// ExternalCall and the Android activity's calls).
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly List<string> Errors = new List<string>();
        readonly StringWriter m_Output = new StringWriter();
        readonly TextWriter m_Console = Console.Out;

        protected EngineTest()
        {
            Engine.Reset();
            WebCommu.Instance = null; // a singleton caches its instance by reference: none from an earlier test
            Environment.SetEnvironmentVariable("UNITY_WEB_ROOT", null);
            Application.logMessageReceived += OnLog;
            Console.SetOut(m_Output);
        }

        protected string Output { get { return m_Output.ToString(); } }

        /// <summary>The object at this path under root, made where missing, with these components added.</summary>
        protected static GameObject At(Transform root, string path, params Type[] components)
        {
            foreach (string name in path.Split('/'))
            {
                Transform child = root.Find(name);
                if (child == null) { child = new GameObject(name).transform; child.SetParent(root, false); }
                root = child;
            }
            // A UI component swaps the Transform for a RectTransform, so the object is held instead.
            GameObject target = root.gameObject;
            foreach (Type type in components) target.AddComponent(type);
            return target;
        }

        /// <summary>The page's SendMessage to WebCommu.</summary>
        protected static void Page(string message) { GameObject.Find("WebCommu").SendMessage("ExecuteCommand", message); }

        void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception) Errors.Add(condition);
        }

        public virtual void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            Console.SetOut(m_Console);
            Engine.Reset();
        }
    }
}
