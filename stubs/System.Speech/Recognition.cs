// Stand-in for Windows' System.Speech recognizer, which does not run here: only the members that
// SpeechNetHost.cs calls. The decoding is handed to PocketSphinx from Debian's packages
// (libpocketsphinx3 with pocketsphinx-en-us, an American English model).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace System.Speech.Recognition {
    public enum RecognizeMode { Single, Multiple }

    public class RecognizedPhrase {
        internal RecognizedPhrase(string text, float confidence) {
            Text = text;
            Confidence = confidence;
        }
        public string Text { get; }
        public float Confidence { get; }
    }

    public class RecognitionResult : RecognizedPhrase {
        internal RecognitionResult(string text, float confidence) : base(text, confidence) {
            // Alternates holds only this result itself, unlike System.Speech, where it lists the
            // recognizer's competing phrases.
            Alternates = new ReadOnlyCollection<RecognizedPhrase>(new RecognizedPhrase[] { this });
        }
        public ReadOnlyCollection<RecognizedPhrase> Alternates { get; }
    }

    public class RecognitionEventArgs : EventArgs {
        internal RecognitionEventArgs(RecognitionResult result) { Result = result; }
        public RecognitionResult Result { get; }
    }
    public class SpeechHypothesizedEventArgs : RecognitionEventArgs {
        internal SpeechHypothesizedEventArgs(RecognitionResult result) : base(result) { }
    }
    public class SpeechRecognizedEventArgs : RecognitionEventArgs {
        internal SpeechRecognizedEventArgs(RecognitionResult result) : base(result) { }
    }
    public class SpeechRecognitionRejectedEventArgs : RecognitionEventArgs {
        internal SpeechRecognitionRejectedEventArgs(RecognitionResult result) : base(result) { }
    }

    public class GrammarBuilder {
        internal GrammarBuilder(IEnumerable<string> phrases) { Phrases = phrases.ToList(); }
        internal List<string> Phrases { get; }
    }

    public class Choices {
        private readonly List<string> phrases = new List<string>();
        public void Add(params string[] phrases) { this.phrases.AddRange(phrases); }
        public GrammarBuilder ToGrammarBuilder() { return new GrammarBuilder(phrases); }
    }

    //JSGFの文法。nullなら自由発話
    public class Grammar {
        internal Grammar() { }
        public Grammar(GrammarBuilder builder) {
            if (builder.Phrases.Count == 0) {
                throw new ArgumentException("Choices holds no phrase");
            }
            Jsgf = "#JSGF V1.0;\ngrammar words;\npublic <words> = "
                + string.Join(" | ", builder.Phrases.Select(p => "( " + p.ToLowerInvariant() + " )")) + ";\n";
        }
        internal string Jsgf { get; }
    }

    public class DictationGrammar : Grammar {
        public DictationGrammar() { }
    }

    public class SpeechRecognitionEngine : IDisposable {
        private const string Model = "/usr/share/pocketsphinx/model/en-us/";
        private const int Rate = 16000;
        //標準入力マイク(16 kHz 16ビット モノラルのPCM)
        private static Input microphone;

        private readonly object gate = new object();
        private IntPtr ps;
        private string search, active;
        private int searches;
        private bool dictationLoaded, open;
        private Input input;
        private Thread worker;
        private CancellationTokenSource cancel;

        public event EventHandler<SpeechHypothesizedEventArgs> SpeechHypothesized;
        public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;
        public event EventHandler<SpeechRecognitionRejectedEventArgs> SpeechRecognitionRejected;
        public TimeSpan InitialSilenceTimeout { get; set; }

        public SpeechRecognitionEngine() {
            //既定の閾値では、始めの無音も発話と判定されやすい
            string[] args = { "-hmm", Model + "en-us", "-dict", Model + "cmudict-en-us.dict", "-vad_threshold", "3.0", "-logfn", "/dev/null" };
            IntPtr config = Native.cmd_ln_parse_r(IntPtr.Zero, Native.ps_args(), args.Length, args, 0);
            ps = Native.ps_init(config);
            Native.cmd_ln_free_r(config);
            if (ps == IntPtr.Zero) {
                throw new InvalidOperationException("PocketSphinx cannot load " + Model);
            }
        }

        public void LoadGrammar(Grammar grammar) {
            lock (gate) {
                string name = grammar.Jsgf == null ? "dictation" : "words" + ++searches;
                int rc = grammar.Jsgf != null ? Native.ps_set_jsgf_string(ps, name, grammar.Jsgf)
                    : dictationLoaded ? 0 : Native.ps_set_lm_file(ps, name, Model + "en-us.lm.bin");
                if (rc < 0) {
                    throw new InvalidOperationException("PocketSphinx refused the grammar");
                }
                dictationLoaded |= grammar.Jsgf == null;
                // Each load replaces the active search, so only the grammar loaded last is
                // matched, unlike System.Speech, which matches every loaded grammar at once.
                search = name;
            }
        }

        public void UnloadAllGrammars() {
            lock (gate) {
                search = null;
            }
        }

        public void SetInputToNull() {
            Idle();
            input = null;
        }

        public void SetInputToDefaultAudioDevice() {
            Idle();
            // Reads bare 16 kHz 16-bit mono PCM from standard input, instead of opening the
            // system's default recording device as System.Speech does.
            input = microphone ??= new Input(Console.OpenStandardInput);
        }

        public void SetInputToWaveFile(string path) {
            Idle();
            byte[] file = File.ReadAllBytes(path);
            // The walk starts at byte 12 without checking the RIFF header and skips the fmt chunk,
            // so the samples are taken as 16 kHz 16-bit mono whatever the header says.
            // System.Speech reads the format from the file.
            for (int at = 12; at + 8 <= file.Length; at += 8 + (int)((BitConverter.ToUInt32(file, at + 4) + 1) & ~1u)) {
                if (Encoding.ASCII.GetString(file, at, 4) == "data") {
                    int size = (int)Math.Min(BitConverter.ToUInt32(file, at + 4), (uint)(file.Length - at - 8));
                    input = new Input(() => new MemoryStream(file, at + 8, size));
                    return;
                }
            }
            throw new InvalidDataException("No data chunk in " + path);
        }

        public RecognitionResult Recognize() {
            Idle();
            return Decode(CancellationToken.None, out _);
        }

        public void RecognizeAsync(RecognizeMode mode) {
            Idle();
            Ready();
            var token = (cancel = new CancellationTokenSource()).Token;
            worker = new Thread(() => {
                try {
                    bool ended;
                    do {
                        Decode(token, out ended);
                    } while (mode == RecognizeMode.Multiple && !ended);
                }
                catch (OperationCanceledException) {
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }

        public void RecognizeAsyncCancel() {
            cancel?.Cancel();
            // Blocks until the worker thread ends, unlike System.Speech, whose
            // RecognizeAsyncCancel returns at once and reports the end through RecognizeCompleted.
            worker?.Join();
            worker = null;
        }

        public void Dispose() {
            RecognizeAsyncCancel();
            lock (gate) {
                if (ps != IntPtr.Zero) {
                    Native.ps_free(ps);
                }
                ps = IntPtr.Zero;
            }
        }

        private void Idle() {
            if (worker != null && worker.IsAlive) {
                throw new InvalidOperationException("Recognition is already running");
            }
        }

        private Input Ready() {
            if (search == null) {
                throw new InvalidOperationException("No grammar is loaded");
            }
            return input ?? throw new InvalidOperationException("No input is set");
        }

        //1発話を解析する。聞こえなければnull。endedは入力の終わり
        //語句の出ない雑音や無音では発話を閉じない(閉じるとケプストラム平均が雑音に寄る)
        private RecognitionResult Decode(CancellationToken token, out bool ended) {
            Input from = Ready();
            lock (gate) {
                if (search != active) {
                    if (open) {
                        Native.ps_end_utt(ps);
                    }
                    open = false;
                    Native.ps_set_search(ps, active = search);
                }
                if (!open) {
                    Native.ps_start_utt(ps);
                }
                open = true;
            }
            long silence = 0, limit = (long)(InitialSilenceTimeout.TotalSeconds * Rate);
            bool spoke = false;
            string partial = null;
            ended = false;
            while (true) {
                short[] samples = from.Read(token);
                if (samples.Length == 0) {
                    ended = true;
                    break;
                }
                bool inSpeech;
                string text;
                float confidence;
                lock (gate) {
                    Native.ps_process_raw(ps, samples, (UIntPtr)samples.Length, 0, 0);
                    inSpeech = Native.ps_get_in_speech(ps) != 0;
                    text = Hypothesis(out confidence);
                }
                if (!string.IsNullOrEmpty(text) && text != partial) {
                    partial = text;
                    SpeechHypothesized?.Invoke(this, new SpeechHypothesizedEventArgs(new RecognitionResult(text, confidence)));
                }
                silence += partial == null ? samples.Length : 0;
                //発話の終わり、または無音のタイムアウト
                if (spoke && !inSpeech && partial != null || !spoke && limit > 0 && silence >= limit) {
                    break;
                }
                spoke = inSpeech;
            }
            if (!spoke || partial == null) {
                return null;
            }
            RecognitionResult result;
            lock (gate) {
                Native.ps_end_utt(ps);
                open = false;
                string text = Hypothesis(out float confidence);
                result = new RecognitionResult(text ?? "", confidence);
            }
            if (result.Text.Length > 0) {
                SpeechRecognized?.Invoke(this, new SpeechRecognizedEventArgs(result));
                return result;
            }
            SpeechRecognitionRejected?.Invoke(this, new SpeechRecognitionRejectedEventArgs(result));
            return null;
        }

        private string Hypothesis(out float confidence) {
            IntPtr hyp = Native.ps_get_hyp(ps, out _);
            confidence = hyp == IntPtr.Zero ? 0f : (float)Native.logmath_exp(Native.ps_get_logmath(ps), Native.ps_get_prob(ps));
            return Marshal.PtrToStringUTF8(hyp);
        }

        //入力元。初めて読む時に開き、読み残しは次の解析に回す
        private class Input {
            private readonly Func<Stream> open;
            private Stream stream;
            private readonly byte[] buffer = new byte[Rate / 10 * 2];
            private Task<int> pending;
            private int held;

            internal Input(Func<Stream> open) { this.open = open; }

            //次の約100 msのサンプル。入力が終われば空
            internal short[] Read(CancellationToken token) {
                pending ??= (stream ??= open()).ReadAsync(buffer, held, buffer.Length - held);
                pending.Wait(token);
                int read = pending.Result, bytes = read == 0 ? 0 : held + read;
                pending = null;
                short[] samples = new short[bytes / 2];
                Buffer.BlockCopy(buffer, 0, samples, 0, samples.Length * 2);
                held = bytes % 2;
                if (held > 0) {
                    buffer[0] = buffer[bytes - 1];
                }
                return samples;
            }
        }

        private static class Native {
            private const string Ps = "libpocketsphinx.so.3", Sb = "libsphinxbase.so.3";
            [DllImport(Sb)] public static extern IntPtr cmd_ln_parse_r(IntPtr cmdln, IntPtr defn, int argc, string[] argv, int strict);
            [DllImport(Sb)] public static extern int cmd_ln_free_r(IntPtr cmdln);
            [DllImport(Sb)] public static extern double logmath_exp(IntPtr lmath, int logb);
            [DllImport(Ps)] public static extern IntPtr ps_args();
            [DllImport(Ps)] public static extern IntPtr ps_init(IntPtr config);
            [DllImport(Ps)] public static extern int ps_free(IntPtr ps);
            [DllImport(Ps)] public static extern IntPtr ps_get_logmath(IntPtr ps);
            [DllImport(Ps)] public static extern int ps_set_lm_file(IntPtr ps, string name, string path);
            [DllImport(Ps)] public static extern int ps_set_jsgf_string(IntPtr ps, string name, string jsgf);
            [DllImport(Ps)] public static extern int ps_set_search(IntPtr ps, string name);
            [DllImport(Ps)] public static extern int ps_start_utt(IntPtr ps);
            [DllImport(Ps)] public static extern int ps_process_raw(IntPtr ps, short[] data, UIntPtr samples, int noSearch, int fullUtt);
            [DllImport(Ps)] public static extern byte ps_get_in_speech(IntPtr ps);
            [DllImport(Ps)] public static extern IntPtr ps_get_hyp(IntPtr ps, out int score);
            [DllImport(Ps)] public static extern int ps_get_prob(IntPtr ps);
            [DllImport(Ps)] public static extern int ps_end_utt(IntPtr ps);
        }
    }
}
