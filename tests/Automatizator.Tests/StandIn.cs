using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Automatizator.Tests
{
    /// <summary>
    /// Starts a built program of this solution (a stand-in from stubs/ or Automatizator itself) as
    /// its user would, with "dotnet NAME.dll ARGS", and collects what it prints.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        static int lastHost = 20;
        readonly Process process;
        readonly List<string> lines = new List<string>();
        readonly List<string> errors = new List<string>();
        int cursor;

        /// <summary>
        /// A loopback address no other test uses, so stand-ins on fixed ports (23, 2101, 5025)
        /// can run side by side.
        /// </summary>
        public static string NewAddress() => "127.0.0." + Interlocked.Increment(ref lastHost);

        public StandIn(string name, string workDir, params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = workDir ?? AppContext.BaseDirectory,
            };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, name + ".dll"));
            foreach (string a in args) psi.ArgumentList.Add(a);
            process = new Process { StartInfo = psi };
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (errors) errors.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>
        /// Starts a stand-in and waits until it says it is ready (připraven).
        /// </summary>
        public static StandIn Start(string name, params string[] args)
        {
            StandIn s = new StandIn(name, null, args);
            if (s.Next(l => l.Contains("připraven"), 20000) == null)
                throw new Exception(name + " did not start: " + s.Output);
            return s;
        }

        public string Output { get { lock (lines) return string.Join("\n", lines); } }

        public string Errors { get { lock (errors) return string.Join("\n", errors); } }

        public int WaitForExit(int ms)
        {
            if (!process.WaitForExit(ms)) { process.Kill(true); throw new TimeoutException("still running: " + Output + Errors); }
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>
        /// The next printed line, after the ones already taken, that matches; null when none comes.
        /// </summary>
        public string Next(Func<string, bool> match, int ms = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                lock (lines)
                    for (; cursor < lines.Count; cursor++)
                        if (match(lines[cursor])) return lines[cursor++];
                Thread.Sleep(20);
            }
            return null;
        }

        /// <summary>
        /// Asserts that the stand-in received these commands, in this order, after the ones already
        /// taken.
        /// </summary>
        public void Received(params string[] commands)
        {
            foreach (string c in commands)
                if (Next(l => l == "> " + c) == null)
                    throw new Xunit.Sdk.XunitException("not received: " + c + "\n" + Output);
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill(true);
            process.Dispose();
        }
    }
}
