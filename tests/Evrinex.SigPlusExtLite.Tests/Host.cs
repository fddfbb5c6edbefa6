using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evrinex.SigPlusExtLite.Tests
{
    /// <summary>
    /// Starts the built program under Mono as the README's example does (the stand-in driver
    /// registered in a registry folder of its own, the user's ApplicationData in a folder of its
    /// own) and talks to it in native messaging frames.
    /// </summary>
    public sealed class Host : IDisposable
    {
        public static readonly string BuildDirectory = AppDomain.CurrentDomain.BaseDirectory;
        private const string CLSID = "{69a40da3-4d42-11d0-86b0-0000c025864a}";

        private readonly Process process;
        private readonly BlockingCollection<JObject> replies = new BlockingCollection<JObject>();
        public readonly string Home = Path.Combine(Path.GetTempPath(), "sigplus-test-" + Guid.NewGuid().ToString("N"));

        public Host(bool driver = true, IDictionary<string, string> settings = null)
        {
            string registry = Path.Combine(Home, "registry");
            if (driver)
            {
                string key = Path.Combine(registry, "LocalMachine", "software", "classes", "clsid", CLSID, "inprocserver32");
                Directory.CreateDirectory(key);
                File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n<value name=\"\"\ntype=\"string\">" + Path.Combine(BuildDirectory, "AxSIGPLUSLib.dll") + "</value>\n</values>");
            }
            // Started through a copy of mono named after the program, as the README's example does,
            // so the process has the name the program counts its copies by.
            string launcher = Path.Combine(BuildDirectory, "Evrinex.SigPlusExtLite");
            if (!File.Exists(launcher))
            {
                File.Copy("/usr/bin/mono-sgen", launcher);
            }
            ProcessStartInfo start = new ProcessStartInfo(launcher, "\"" + Path.Combine(BuildDirectory, "Evrinex.SigPlusExtLite.exe") + "\"")
            {
                WorkingDirectory = BuildDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, "config");
            start.EnvironmentVariables.Remove("STANDIN_SIGPAD");
            start.EnvironmentVariables.Remove("STANDIN_PENDISPLAY");
            start.EnvironmentVariables.Remove("STANDIN_PENDISPLAY_REMOTE");
            foreach (KeyValuePair<string, string> setting in settings ?? new Dictionary<string, string>())
            {
                start.EnvironmentVariables[setting.Key] = setting.Value;
            }
            process = Process.Start(start);
            new Thread(ReadReplies) { IsBackground = true }.Start();
        }

        public static Dictionary<string, string> Pad = new Dictionary<string, string> { { "STANDIN_SIGPAD", "15:4242" } };
        public static Dictionary<string, string> PenDisplay = new Dictionary<string, string> { { "STANDIN_PENDISPLAY", "Display 1" } };

        private void ReadReplies()
        {
            Stream output = process.StandardOutput.BaseStream;
            byte[] header = new byte[4];
            while (ReadFully(output, header))
            {
                byte[] body = new byte[BitConverter.ToInt32(header, 0)];
                if (!ReadFully(output, body))
                {
                    break;
                }
                replies.Add(JObject.Parse(Encoding.UTF8.GetString(body)));
            }
            replies.CompleteAdding();
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int count = stream.Read(buffer, read, buffer.Length - read);
                if (count <= 0)
                {
                    return false;
                }
                read += count;
            }
            return true;
        }

        public void Send(string command, object request = null)
        {
            JObject message = request == null ? new JObject() : JObject.FromObject(request);
            message["metadata"] = new JObject { ["command"] = command };
            byte[] body = Encoding.UTF8.GetBytes(message.ToString());
            Stream input = process.StandardInput.BaseStream;
            input.Write(BitConverter.GetBytes(body.Length), 0, 4);
            input.Write(body, 0, body.Length);
            input.Flush();
        }

        /// <summary>
        /// A zero length: what the browser sends when it closes the channel.
        /// </summary>
        public void EndInput()
        {
            process.StandardInput.BaseStream.Write(new byte[4], 0, 4);
            process.StandardInput.BaseStream.Flush();
        }

        /// <summary>
        /// The next reply, or null when none comes within the time.
        /// </summary>
        public JObject Reply(int seconds = 20)
        {
            JObject reply;
            return replies.TryTake(out reply, seconds * 1000) ? reply : null;
        }

        public JObject Ask(string command, object request = null)
        {
            Send(command, request);
            return Reply();
        }

        public bool Exited(int seconds = 10)
        {
            return process.WaitForExit(seconds * 1000);
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
            try
            {
                Directory.Delete(Home, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
