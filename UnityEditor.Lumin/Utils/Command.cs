/*
 * Runs an external tool and collects stdout and stderr into one string, in arrival order. A
 * non-zero exit throws CommandInvokationFailure. It keeps the caller's short message in
 * HighLevelMessage apart from the full text, which adds the command line, the exit code and the
 * output.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace UnityEditor.Lumin.Utils
{
    class CommandInvokationFailure : Exception
    {
        public readonly string HighLevelMessage;

        public CommandInvokationFailure(string message, string command, int exitCode, string output)
            : base($"{message}\nCommand: {command}\nExit code: {exitCode}\n{output}")
        {
            HighLevelMessage = message;
        }
    }

    static class Command
    {
        public delegate void WaitingForProcessToExit(Process process);

        /// Runs the process and returns its output; fails when it exits with an error.
        public static string Run(ProcessStartInfo psi, WaitingForProcessToExit waitingForProcessToExit, string errorMessage, bool logOutput)
        {
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;

            var output = new StringBuilder();
            // Both streams raise their events on other threads, hence the lock. The null Data that
            // ends each stream is skipped.
            DataReceivedEventHandler collect = (sender, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };

            using (var process = new Process { StartInfo = psi })
            {
                process.OutputDataReceived += collect;
                process.ErrorDataReceived += collect;
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Polls every 100 ms so the callback can report progress while the tool runs. With
                // a null callback the loop only waits.
                while (!process.WaitForExit(100))
                    waitingForProcessToExit?.Invoke(process);
                // The parameterless WaitForExit also waits until the redirected streams are
                // drained, so the output is complete before it is logged or returned.
                process.WaitForExit();

                if (logOutput)
                    UnityEngine.Debug.Log(output.ToString());
                if (process.ExitCode != 0)
                    throw new CommandInvokationFailure(errorMessage, $"{psi.FileName} {psi.Arguments}", process.ExitCode, output.ToString());
                return output.ToString();
            }
        }
    }
}
