/*
 * Drives SpeechNETClass end to end on speech synthesized by Fresh.Wav, checking both the return
 * codes and what reaches the callbacks or the polling getters. SpeechNETClassTests covers the
 * entry points themselves: 0 for success, -1 for failure or a closed engine, -2 for an async start
 * while one is running, plus the callback and logging paths. RuleTests covers the edge rules:
 * falling back to dictation, refusing files that are not WAVs, the silence timeout, clearing
 * polled results once read, and keeping only file names. Each test starts from the state Fresh
 * resets.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;
using static SystemSpeechNET.SpeechNetHost;

namespace SystemSpeechNET.Tests {
    public class SpeechNETClassTests : Fresh {
        [DllImport("libc")]
        private static extern int dup2(int oldfd, int newfd);

        [Fact]
        public void SwitchesFromDictationToTheWordList() {
            WriteGrammar("Grammar.txt", "open the door", "close the window");
            Assert.Equal(0, SpeechNETClass.OpenEngine(false));
            Assert.Equal(0, SpeechNETClass.SetDictationType(true));
            Assert.Equal(0, SpeechNETClass.SetInputWavFile(Wav("open the door")));
            Assert.Equal(0, SpeechNETClass.StartRecognized(5));
            Assert.Equal("open the door", SpeechNETClass.GetSpeechRecognized());
        }

        [Fact]
        public void RecognizesOneUtteranceFromAWavFile() {
            OpenWords();
            Assert.Equal(0, SpeechNETClass.SetInputWavFile(Wav("close the window")));
            Assert.Equal(0, SpeechNETClass.StartRecognized(5));
            // No callback is set here, so the result is kept for GetSpeechRecognized.
            Assert.Equal("close the window", SpeechNETClass.GetSpeechRecognized());
        }

        [Fact]
        public void RecognizesInTheBackgroundOnceOrOnAndOn() {
            SetCallbacks();
            OpenWords();
            string both = Wav("open the door", "close the window");
            Assert.Equal(0, SpeechNETClass.SetInputWavFile(both));
            Assert.Equal(0, SpeechNETClass.StartAsyncRecognized(false));
            // A second start while the first run is still going is refused with -2 rather than
            // replacing it.
            Assert.Equal(-2, SpeechNETClass.StartAsyncRecognized(false));
            Assert.Equal(0, SpeechNETClass.StopAsyncRecognized());
            //停止していれば入力を替えられる
            Assert.Equal(0, SpeechNETClass.SetInputWavFile(both));
            recognized.Clear();

            Assert.Equal(0, SpeechNETClass.StartAsyncRecognized(true));
            // In single mode, after 1.5 s only the first phrase has arrived, because the run ends
            // after one utterance.
            Thread.Sleep(1500);
            Assert.Equal(new[] { "open the door" }, recognized);
            Assert.Equal(0, SpeechNETClass.SetInputWavFile(both));
            Assert.Equal(0, SpeechNETClass.StartAsyncRecognized(false));
            // The loop polls for up to 100 × 100 ms = 10 s. Three results are expected: the single
            // run's phrase plus both phrases of this continuous run.
            for (int i = 0; i < 100 && recognized.Count < 3; i++) {
                Thread.Sleep(100);
            }
            Assert.Equal(0, SpeechNETClass.StopAsyncRecognized());
            Assert.Equal(new[] { "open the door", "open the door", "close the window" }, recognized);
        }

        [Fact]
        public void RecognizesFromTheDefaultMicrophone() {
            string raw = Path.Combine(dir, "door.raw");
            // The first 44 bytes are taken as the WAV header and dropped, so standard input
            // carries bare samples, as the microphone input expects.
            File.WriteAllBytes(raw, File.ReadAllBytes(Wav("open the door")).Skip(44).ToArray());
            using (var handle = File.OpenHandle(raw)) {
                // File descriptor 0 now refers to the raw file and stays open after the handle is
                // disposed, since dup2 made a separate descriptor.
                dup2((int)handle.DangerousGetHandle(), 0);
            }
            OpenWords();
            Assert.Equal(0, SpeechNETClass.SetInputDefaultAudio());
            Assert.Equal(0, SpeechNETClass.StartRecognized(5));
            Assert.Equal("open the door", SpeechNETClass.GetSpeechRecognized());
        }

        [Fact]
        public void HandsTheResultToTheRecognizedCallback() {
            SetCallbacks();
            OpenWords();
            Assert.Equal(0, SpeechNETClass.SetInputWavFile(Wav("turn on the light")));
            Assert.Equal(0, SpeechNETClass.StartRecognized(5));
            Assert.Equal(new[] { "turn on the light" }, recognized);
            // With a callback set, the result goes only to the callback, so polling finds nothing.
            Assert.Equal("", SpeechNETClass.GetSpeechRecognized());
        }

        [Fact]
        public void HandsTheMostConfidentInterimPhraseOfARejectedUtteranceThenClearsIt() {
            SetCallbacks();
            OpenWords();
            Assert.Equal(0, SpeechNETClass.SetInputWavFile(Wav("open the door", "bring me some coffee")));
            Assert.Equal(0, SpeechNETClass.StartRecognized(5));
            // The injected entry has lower confidence than any real interim phrase, so it must not
            // be the one handed over for the rejected second utterance.
            Interim.Add("earlier and less sure", 0.01f);
            // "bring me some coffee" is outside the word list, so this utterance is rejected and
            // returns -1.
            Assert.Equal(-1, SpeechNETClass.StartRecognized(5));
            Assert.Equal(new[] { "open the door" }, recognized);
            //認識済みの発話の途中結果は渡さない
            Assert.DoesNotMatch("^$|^open|^earlier", hypothesized[0].Item1);
            // After the best interim phrase, an empty phrase with zero confidence follows, and the
            // interim list is left empty for polling.
            Assert.Equal(("", 0f), hypothesized[1]);
            Assert.Equal("", SpeechNETClass.GetSpeechHypothesized());
        }

        [Fact]
        public void LogsToTheNamedFileInTheChosenEncodingOrNotAtAll() {
            SpeechNETClass.SetLogEncode("Shift_JIS", dir);
            SpeechNETClass.SetLogName("run.log");
            SpeechNETClass.OpenEngine(false);
            // With logging still switched off, OpenEngine creates no log file even though a name
            // was set.
            Assert.False(File.Exists(Path.Combine(dir, "run.log")));

            SpeechNETClass.SetLogSwitch(true);
            SpeechNETClass.CloseEngine();
            string log = Encoding.GetEncoding("Shift_JIS").GetString(File.ReadAllBytes(Path.Combine(dir, "run.log")));
            // One Shift_JIS line holds a timestamp of the form yyyy/MM/dd HH:mm:ss fff, a colon
            // and the engine-closed message.
            Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d \d{3}:解析エンジンをCloseしました\r?\n$", log);
        }

        [Fact]
        public void CallsOnAClosedEngineReturnMinusOne() {
            OpenWords();
            // Fresh.Dispose calls CloseEngine again, so a second close on an already closed engine
            // must not throw.
            SpeechNETClass.CloseEngine();
            Assert.Equal(-1, SpeechNETClass.SetDictationType(false));
            Assert.Equal(-1, SpeechNETClass.SetInputDefaultAudio());
            Assert.Equal(-1, SpeechNETClass.SetInputWavFile(Wav("open the door")));
            Assert.Equal(-1, SpeechNETClass.StartRecognized(5));
            Assert.Equal(-1, SpeechNETClass.StartAsyncRecognized(true));
            Assert.Equal(-1, SpeechNETClass.StopAsyncRecognized());
        }
    }

    public class RuleTests : Fresh {
        [Theory]
        [InlineData(null)]
        [InlineData("# only comments\n\n")]
        public void WordListModeFallsBackToDictation(string grammar) {
            if (grammar != null) {
                File.WriteAllText(Path.Combine(dir, "Grammar.txt"), grammar);
            }
            Assert.Equal(0, SpeechNETClass.OpenEngine(true));
            Assert.Equal(0, SpeechNETClass.SetInputWavFile(Wav("open the door")));
            Assert.Equal(0, SpeechNETClass.StartRecognized(5));
            Assert.NotEqual("", SpeechNETClass.GetSpeechRecognized());
        }

        [Fact]
        public void RefusesWhatIsNotAWavFile() {
            OpenWords();
            string wav = Wav("open the door");
            string text = Path.Combine(dir, "door.txt"), header = Path.Combine(dir, "header.wav"), small = Path.Combine(dir, "small.wav");
            File.Copy(wav, text);
            // Byte 9 lies inside the WAVE tag at bytes 8 to 11. The 15-byte copy ends partway
            // through the header.
            File.WriteAllBytes(header, File.ReadAllBytes(wav).Select((b, i) => i == 9 ? (byte)'X' : b).ToArray());
            File.WriteAllBytes(small, File.ReadAllBytes(wav).Take(15).ToArray());
            Assert.Equal(-1, SpeechNETClass.SetInputWavFile(Path.Combine(dir, "missing.wav")));
            // The .txt copy has valid WAV bytes yet is still refused, so the file name counts, not
            // just the content.
            Assert.Equal(-1, SpeechNETClass.SetInputWavFile(text));
            Assert.Equal(-1, SpeechNETClass.SetInputWavFile(header));
            Assert.Equal(-1, SpeechNETClass.SetInputWavFile(small));
            Assert.Equal(0, SpeechNETClass.SetInputWavFile(wav));
        }

        [Fact]
        public void NothingInTimeHandsAnEmptyPhraseAndLeavesTheRestOfTheInput() {
            SetCallbacks();
            OpenWords();
            // Each empty phrase contributes at least its 1 s of padding, so the first word starts
            // after about 3 s. That is past the 2 s limit, which therefore times out.
            Assert.Equal(0, SpeechNETClass.SetInputWavFile(Wav("", "", "", "open the door")));
            Assert.Equal(-1, SpeechNETClass.StartRecognized(2));
            // The timeout hands over exactly one empty phrase with zero confidence.
            Assert.Equal(("", 0f), Assert.Single(hypothesized));
            // The unread rest of the file remains as input, so the next call picks up the phrase
            // that follows the silence.
            Assert.Equal(0, SpeechNETClass.StartRecognized(5));
            Assert.Equal(new[] { "open the door" }, recognized);
        }

        [Fact]
        public void PolledResultsAndInterimPhrasesAreClearedOnceFetched() {
            OpenWords();
            Assert.Equal(0, SpeechNETClass.SetInputWavFile(Wav("open the door", "close the window")));
            Assert.Equal(0, SpeechNETClass.StartRecognized(5));
            Assert.Equal(0, SpeechNETClass.StartRecognized(5));
            // Without callbacks, each result is appended and the two are joined by
            // Environment.NewLine; reading them empties the store.
            Assert.Equal("open the door" + Environment.NewLine + "close the window", SpeechNETClass.GetSpeechRecognized());
            Assert.Equal("", SpeechNETClass.GetSpeechRecognized());
            Assert.Equal("", SpeechNETClass.GetSpeechHypothesized());
            Interim.Add("turn on", 0.5f);
            Interim.Add("turn on the light", 0.9f);
            // The entry with the highest confidence wins (0.9 over 0.5), and the whole list is
            // cleared on fetch.
            Assert.Equal("turn on the light", SpeechNETClass.GetSpeechHypothesized());
            Assert.Equal("", SpeechNETClass.GetSpeechHypothesized());
        }

        [Fact]
        public void NamesKeepOnlyTheFileNameAndUnknownEncodingsAreRefused() {
            SpeechNETClass.SetLogSwitch(true);
            SpeechNETClass.SetLogName(Path.Combine("elsewhere", "named.log"));
            SpeechNETClass.SetGrammarName(Path.Combine("elsewhere", "Words.txt"));
            WriteGrammar("Words.txt", "close the window");
            Assert.Equal(0, SpeechNETClass.OpenEngine(true));
            // Both names lose their directory part: the log lands in the temporary folder, and the
            // grammar is read from there as Words.txt.
            Assert.Contains("Words.txtを文法ファイルとして解析します", File.ReadAllText(Path.Combine(dir, "named.log")));
            Assert.Equal(-1, SpeechNETClass.SetLogEncode("no-such-encoding", dir));
        }
    }
}
