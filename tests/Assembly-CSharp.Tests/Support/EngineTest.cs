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
            Environment.SetEnvironmentVariable("UNITY_WEB_ROOT", null);
            Application.logMessageReceived += OnLog;
            Console.SetOut(m_Output);
        }

        protected string Output { get { return m_Output.ToString(); } }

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
