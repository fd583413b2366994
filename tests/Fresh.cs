/*
 * Base class for the SpeechNETClass tests, giving each test its own temporary folder and a reset
 * copy of the class's static state. The constructor clears the callback pointers and the polled
 * text by reflection, switches logging off, points the log folder at the temporary folder and
 * names Grammar.txt as the grammar file. Dispose closes the engine and deletes the folder. Wav
 * synthesizes speech with espeak-ng and sox into a folder shared by every test and reuses a file
 * once it exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;
using static SystemSpeechNET.SpeechNetHost;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SystemSpeechNET.Tests {
    //SpeechNETClassは静的な状態を持つので、各テストはホストの新しいプロセスと同じ状態から始める
    public abstract class Fresh : IDisposable {
        protected readonly string dir = Directory.CreateTempSubdirectory("speechnet").FullName;
        protected readonly List<string> recognized = new List<string>();
        protected readonly List<(string, float)> hypothesized = new List<(string, float)>();
        /// <summary>
        /// The delegates are kept in fields so they stay reachable for as long as SpeechNETClass
        /// holds their native pointers.
        /// </summary>
        private readonly SpeechNETClass.JavaRecognizedCallBack onRecognized;
        private readonly SpeechNETClass.JavaHypothesizedCallBack onHypothesized;

        protected Fresh() {
            // Fields are found by name, so if one is renamed GetField returns null and SetValue
            // throws NullReferenceException, failing every test in the constructor.
            foreach (var (name, value) in new[] { ("javaRecognizedFunc", (object)null), ("javaHypothesizedFunc", null), ("recognizedStr", "") }) {
                typeof(SpeechNETClass).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
            }
            SpeechNETClass.SetLogSwitch(false);
            // The temporary folder passed here is where the tests write their grammar files and
            // read their logs.
            SpeechNETClass.SetLogEncode("UTF-8", dir);
            SpeechNETClass.SetGrammarName("Grammar.txt");
            // The list is filled under a lock because, during async recognition, this callback
            // runs on the recognizer's worker thread.
            onRecognized = (ref string text, ref int length) => { lock (recognized) recognized.Add(text); };
            onHypothesized = (ref string text, ref float confidence) => hypothesized.Add((text, confidence));
        }

        public void Dispose() {
            SpeechNETClass.CloseEngine();
            Directory.Delete(dir, true);
        }

        //SpeechNETClassの解析途中結果リスト
        protected static Dictionary<string, float> Interim => (Dictionary<string, float>)typeof(SpeechNETClass)
            .GetField("hypothesizedDic", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        protected void SetCallbacks() {
            SpeechNETClass.SetRecognizedCallbackFunc(Marshal.GetFunctionPointerForDelegate(onRecognized));
            SpeechNETClass.SetHypothesizedCallBackFunc(Marshal.GetFunctionPointerForDelegate(onHypothesized));
        }

        protected void WriteGrammar(string name, params string[] lines) {
            File.WriteAllLines(Path.Combine(dir, name), lines);
        }

        protected void OpenWords() {
            WriteGrammar("Grammar.txt", "# commands", "open the door", "close the window", "turn on the light");
            Assert.Equal(0, SpeechNETClass.OpenEngine(true));
        }

        /// <summary>
        /// The folder is static, so synthesized files are shared by all test classes in a run and
        /// each phrase list is rendered only once.
        /// </summary>
        private static readonly string speechDir = Directory.CreateTempSubdirectory("speech").FullName;

        //espeak-ngとsoxで作る16 kHz 16ビット モノラルのWAV。各語句の後に1秒の無音
        protected static string Wav(params string[] phrases) {
            // The cache name comes from the phrases. For example, ("open the door", "close the
            // window") gives open-the-door_close-the-window.wav, and ("", "", "", "open the door")
            // gives ___open-the-door.wav.
            string path = Path.Combine(speechDir, string.Join("_", phrases).Replace(' ', '-') + ".wav");
            if (!File.Exists(path)) {
                // Select is lazy, so each part is synthesized and resampled only when ToArray
                // below enumerates it. Each part is padded with 1 s of silence, and the final sox
                // call joins the parts in order into the file at path.
                var parts = phrases.Select((phrase, i) => {
                    string part = path + i + ".wav";
                    Run("espeak-ng", "-v", "en-us", "-w", part + ".raw.wav", phrase);
                    Run("sox", part + ".raw.wav", "-r", "16000", "-c", "1", "-b", "16", part, "pad", "0", "1");
                    return part;
                });
                Run("sox", parts.Append(path).ToArray());
            }
            return path;
        }

        private static void Run(string file, params string[] args) {
            // A non-zero exit code from either tool fails the calling test at once.
            using var process = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardError = true });
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }
}
