/*
 * Wraps the System.Speech recognition engine in static methods that a native caller drives. The
 * caller opens an engine, picks a grammar and an input source, starts blocking or asynchronous
 * recognition, and gets results either through registered function pointers or by polling. All
 * state is static and shared: one engine, the pending recognized text, and a dictionary of interim
 * phrases keyed by text, the last two guarded by a single lock object. OpenEngine must succeed
 * first, because every setter and start method logs and returns -1 while no engine exists. Engine
 * events feed the shared state, and optional logging writes each line both to a file and to the
 * console.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Speech.Recognition;

namespace SystemSpeechNET {
    /// <summary>
    /// Outer container holding the winmm interop declarations and the static speech API class.
    /// </summary>
    public class SpeechNetHost {

        /// <summary>
        /// P/Invoke declarations for winmm.dll, used only to check that a wave-in device exists and
        /// to log its name.
        /// </summary>
        private class Native {
            /// <summary>
            /// Success code that waveInGetDevCaps returns; any other value means the query failed.
            /// </summary>
            public const int MMSYSERR_NOERROR = 0;

            /// <summary>
            /// Length in characters of the inline device-name buffer, shared with SizeConst below
            /// so the marshalled struct matches the native layout.
            /// </summary>
            private const int MAXPNAMELEN = 32;

            /// <summary>
            /// Sequential Unicode layout so the fields line up, in order, with the wide-character
            /// WAVEINCAPS structure that waveInGetDevCaps fills.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct WaveInCaps {
                public Int16 wMid;
                public Int16 wPid;
                public Int32 vDriverVersion;
                /// <summary>
                /// ByValTStr marshals the name as a fixed inline buffer of MAXPNAMELEN characters,
                /// not as a pointer.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Native.MAXPNAMELEN)]
                public String szPname;
                public Int32 dwFormats;
                public Int16 wChannels;
                /// <summary>
                /// Kept even though unread, so that Marshal.SizeOf, passed as cbwic, equals the
                /// native structure size.
                /// </summary>
                private Int16 wReserved1;
            }

            /// <summary>
            /// Returns how many wave-in devices are present; 0 means there is no microphone.
            /// </summary>
            [DllImport("winmm.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern Int32 waveInGetNumDevs();

            /// <summary>
            /// Fills wic for device uDeviceID; cbwic must be the managed struct size, and the
            /// return value is compared against MMSYSERR_NOERROR.
            /// </summary>
            [DllImport("winmm.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern Int32 waveInGetDevCaps(Int32 uDeviceID, ref Native.WaveInCaps wic, Int32 cbwic);
        }

        /// <summary>
        /// Static-only API; all members share the single engine and the lock-guarded result state
        /// below.
        /// </summary>
        public class SpeechNETClass {
            //解析エンジン
            static SpeechRecognitionEngine engine = null;
            //解析結果
            static string recognizedStr = "";
            //解析結果CallBackハンドル
            static JavaRecognizedCallBack javaRecognizedFunc = null;
            //解析途中結果
            static JavaHypothesizedCallBack javaHypothesizedFunc = null;

            //現在のパス
            static string currentPath = "";
            //ログファイル
            private const string DEF_LOGFILE = @"SystemSpeechNET.txt";
            /// <summary>
            /// Holds a bare file name only; WriteLog joins it with currentPath each time it writes.
            /// </summary>
            static string logFile = DEF_LOGFILE;
            //使用する文法ファイル
            private const string DEF_GRAMMAR_FILE = @"Grammar.txt";
            /// <summary>
            /// Holds a bare file name only; FileGrammar resolves it against currentPath when
            /// loading.
            /// </summary>
            static string grmFile = DEF_GRAMMAR_FILE;
            //ログ出力の有無
            static bool logSw = false;
            //ログ出力のエンコード
            static string codeName = "UTF-8";
            /// <summary>
            /// Static field initializers, including logEncode below, run before this body, so only
            /// the built-in UTF-8 default is resolved without the provider; later SetLogEncode
            /// calls can use code-page names that need it.
            /// </summary>
            static SpeechNETClass() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }
            /// <summary>
            /// Used for both the log file and the console output encoding.
            /// </summary>
            static Encoding logEncode = Encoding.GetEncoding(codeName);

            //解析途中結果リスト
            static Dictionary<string, float> hypothesizedDic = new Dictionary<string, float>();
            //解析結果と解析途中結果リストの排他用
            static object lockObj = new object();

            //解析結果の戻り送り用Delegate宣言
            public delegate void JavaHypothesizedCallBack(ref string text, ref float confidence);
            /// <summary>
            /// Native function pointers registered through the Set...CallBackFunc methods must
            /// match these shapes; both parameters are declared ref.
            /// </summary>
            public delegate void JavaRecognizedCallBack(ref string text, ref int length);
    
            //解析タイプ設定
            private static int DictationType(bool mode) {
                int ret;
                // With mode true the grammar file is tried first, and free dictation replaces it
                // if FileGrammar returns -1 (missing file or load failure); the result is that of
                // the last attempt, 0 or -1.
                if (mode) {
                    ret = FileGrammar();
                    if (ret != 0) {
                        ret = DictationGrammar();
                    }
                }
                else {
                    ret = DictationGrammar();
                }
                return ret;
            }

            //文法ファイル読み込み
            private static List<string> ReadGrammarFile(string path, string comment) {
                // Drops lines that start with the comment prefix and empty lines, so "# greetings"
                // and "" vanish while "hello" stays; lines of only spaces are not empty and are
                // kept.
                var lines = File.ReadAllLines(path, Encoding.Default).Where(line => !line.StartsWith(comment)).Where(line => !string.IsNullOrEmpty(line));
                return lines.ToList();
            }

            //WavFileformatかを判定
            private static bool CheckWavFileFormat(string filePath) {
                //WAVファイルバイト数チェック
                FileInfo file = new FileInfo(filePath);
                // A file shorter than 16 bytes cannot hold both the RIFF tag at offset 0 and the
                // seven bytes checked at offset 8.
                if (file.Length < 16) {
                    WriteLog("WAVファイルサイズエラー");
                    return false;
                }

                //WAVファイルヘッダーチェック
                byte[] riffCode = Encoding.ASCII.GetBytes("RIFF");
                byte[] wavFmt = Encoding.ASCII.GetBytes("WAVEfmt");
                // Checks only bytes 0–3 for "RIFF" and bytes 8–14 for "WAVEfmt"; the chunk size in
                // bytes 4–7 is skipped by the Seek, and the sample format is not inspected.
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                    byte[] data = new byte[4];
                    fs.Read(data, 0, data.Length);
                    if (!data.SequenceEqual(riffCode)) {
                        WriteLog("WAVファイルヘッダーエラー");
                        return false;
                    }
                    fs.Seek(8, SeekOrigin.Begin);
                    data = new byte[7];
                    fs.Read(data, 0, data.Length);
                    if (!data.SequenceEqual(wavFmt)) {
                        WriteLog("WAVファイルフォーマットエラー");
                        return false;
                    }
                }
                return true;
            }

            //Encode変換
            private static string ConvertEncoding(string src, Encoding destEnc) {
                // Round-trips src through ASCII into destEnc; characters outside ASCII are already
                // replaced by the ASCII encoder before the conversion.
                byte[] srcByte = Encoding.ASCII.GetBytes(src);
                byte[] destBytes = Encoding.Convert(Encoding.ASCII, destEnc, srcByte);
                return destEnc.GetString(destBytes);
            }

            //ログ出力
            private static void WriteLog(string msg) {
                // When logging is off, returns before resolving the path or opening any file.
                if (logSw == false)
                    return;

                // Resolves currentPath lazily, so logs go to the working directory unless
                // SetLogEncode has supplied a directory first.
                CurrentPath();
                DateTime timestamp = DateTime.Now;
                // Timestamp with milliseconds after a space, followed by a colon and the message.
                string nowstr = timestamp.ToString("yyyy/MM/dd HH:mm:ss fff");
                string logs = String.Format("{0}:{1}", nowstr, msg);
                string logName = Path.Combine(currentPath, logFile);
                // Opens in append mode and disposes the writer on every call, so each line is on
                // disk before the method returns.
                using (var sw = new StreamWriter(logName, true, logEncode)) {
                    sw.WriteLine(logs);
                }
                // Reset on every call so console output always matches the current log encoding.
                Console.OutputEncoding = logEncode;
                Console.WriteLine(logs);
            }

            //解析エンジンを閉じる
            private static void Close() {
                // Order matters: cancel any asynchronous recognition, detach the three handlers so
                // no event reaches the shared state, then dispose. Any exception is logged and
                // swallowed, and if it happens before the last line, engine keeps its old
                // reference.
                try {
                    //解析エンジンを停止する
                    engine.RecognizeAsyncCancel();

                    //解析エンジンのStopを解除
                    engine.SpeechRecognized -= RecogEngine_SpeechRecognized;
                    engine.SpeechHypothesized -= RecogEngine_SpeechHypothesized;
                    engine.SpeechRecognitionRejected -= SpeechRecognitionRejected;

                    //解析エンジン解放
                    engine.Dispose();
                    engine = null;
                }
                catch (Exception ex) {
                    WriteLog("Close 例外:" + ex.StackTrace + "/" + ex.Message);
                }
            }

            //自由発話モードに切り替える
            private static int DictationGrammar() {
                // Unloads every grammar before loading dictation, so the two modes never mix;
                // returns 0 on success, -1 on any exception.
                try {
                    //文法ファイルを解放
                    engine.UnloadAllGrammars();

                    //自由発話モードに切替え
                    engine.LoadGrammar(new DictationGrammar());
                    WriteLog("自由解析します");
                }
                catch (Exception ex) {
                    WriteLog("DictationGrammar 例外:" + ex.StackTrace + "/" + ex.Message);
                    return -1;
                }
                return 0;
            }

            //文法ファイルモードに切り替える
            //Grammar.txt
            //#はコメントを示す
            private static int FileGrammar() {
                // Fixes currentPath before joining, so the grammar file is looked up in the same
                // directory as the log.
                CurrentPath();
                string grmName = Path.Combine(currentPath, grmFile);
                if (!File.Exists(grmName)) {
                    WriteLog(String.Format("文法ファイルが存在しません。ファイル={0}", grmName));
                    return -1;
                }
                try {
                    //文法ファイルを解放
                    engine.UnloadAllGrammars();

                    //文法指定モードに切替え
                    Choices choices = new Choices();
                    // Each remaining line becomes one alternative, so the loaded grammar matches
                    // exactly one whole line of the file per utterance. Any exception while
                    // reading or loading is logged and gives -1.
                    var data = ReadGrammarFile(grmName, "#");
                    foreach (var cmd in data) {
                        choices.Add(new string[] { cmd });
                    }
                    engine.LoadGrammar(new Grammar(choices.ToGrammarBuilder()));
                    WriteLog(String.Format("{0}を文法ファイルとして解析します", grmName));
                }
                catch (Exception ex) {
                    WriteLog("FileGrammar 例外:" + ex.StackTrace + "/" + ex.Message);
                    return -1;
                }
                return 0;
            }

            //標準入力マイクから入力する。
            private static int InputDefaultAudio() {
                //標準入力デバイスの存在を確認
                if (Native.waveInGetNumDevs() < 1) {
                    WriteLog("標準入力マイクが存在しません");
                    return -1;
                }
                //標準入力デバイス名を出力
                Native.WaveInCaps cap = new Native.WaveInCaps();
                // Device 0 is queried only for its name; a failed query just skips this log line.
                if (Native.waveInGetDevCaps(0, ref cap, Marshal.SizeOf(cap)) == Native.MMSYSERR_NOERROR) {
                    WriteLog(String.Format("{0}を入力デバイスとして利用します", cap.szPname));
                }
                //標準入力から入力するように指定
                try {
                    // Detaches any previous input, such as a wave file, before binding to the
                    // default audio device.
                    engine.SetInputToNull();
                    engine.SetInputToDefaultAudioDevice();
                }
                catch (Exception ex) {
                    WriteLog("SetInputDefaultAudio 例外:" + ex.StackTrace + "/" + ex.Message);
                    return -1;
                }
                return 0;
            }

            //カレントパス取得
            private static void CurrentPath() {
                // Only fills an empty path, so a directory set by SetLogEncode is never
                // overwritten.
                if (string.IsNullOrEmpty(currentPath)) {
                    currentPath = System.IO.Directory.GetCurrentDirectory();
                }
            }

            //SpeechRecognized(処理途中)
            //文字列と信頼性スコアの情報を使用
            private static void RecogEngine_SpeechHypothesized(object sender, SpeechHypothesizedEventArgs e) {
                WriteLog("SpeechHypothesized");
                // Keeps, per trimmed phrase, the highest confidence seen across all hypotheses of
                // the utterance: "hello" at 0.4 then 0.7 stores 0.7, and a later 0.5 leaves it
                // unchanged.
                foreach (RecognizedPhrase result in e.Result.Alternates) {
                    string txt = result.Text.Trim();
                    float confidence = result.Confidence;
                    WriteLog("  候補対象語句 : " + txt);
                    WriteLog("  信頼性 スコア: " + confidence.ToString());
                    lock (lockObj) {
                        if (!hypothesizedDic.ContainsKey(txt)) {
                            hypothesizedDic.Add(txt, confidence);
                        }
                        else {
                            // Remove then Add replaces the value for the same key; lower or equal
                            // scores are ignored.
                            if (hypothesizedDic[txt] < confidence) {
                                hypothesizedDic.Remove(txt);
                                hypothesizedDic.Add(txt, confidence);
                            }
                        }
                    }
                }
            }

            //信頼性の低い語句を解析から拒否する
            //文字列と信頼性スコアの情報を使用
            private static void SpeechRecognitionRejected(object sender, SpeechRecognitionRejectedEventArgs e) {
                // Reports the best hypothesis to the callback first, then empties the dictionary
                // so the next utterance starts fresh.
                WriteLog("SpeechRejected:" + e.Result.Text);
                RejectedCallBack();
                lock (lockObj) {
                    hypothesizedDic.Clear();
                }
            }

            //信頼性の低い語句を解析から拒否CallBack
            private static void RejectedCallBack() {
                // With no hypotheses collected, the callback still fires with "" and 0. The
                // delegate is called after the lock is released.
                if (javaHypothesizedFunc != null) {
                    string data = "";
                    float confidence = 0f;
                    lock (lockObj) {
                        if (hypothesizedDic.Count > 0) {
                            // Picks the entry with the highest confidence.
                            var best = hypothesizedDic.OrderByDescending(x => x.Value).First();
                            data = best.Key;
                            confidence = best.Value;
                        }
                    }
                    javaHypothesizedFunc(ref data, ref confidence);
                }
            }

            //SpeechRecognition(処理完了後)
            //文字列と信頼性スコアの情報を使用
            private static void RecogEngine_SpeechRecognized(object sender, SpeechRecognizedEventArgs e) {
                // Pending undelivered text is prepended to the new phrase. With a callback, the
                // combined text is delivered and the buffer cleared; without one, it stays
                // buffered with a trailing newline for GetSpeechRecognized. For example "hello"
                // then "world" with no callback leaves "hello", newline, "world", newline.
                string txt = e.Result.Text.Trim();
                lock (lockObj) {
                    if (!string.IsNullOrEmpty(txt)) {
                        string result = recognizedStr + txt;
                        WriteLog(string.Format("解析結果({0}):[{1}]", result.Length, result));
                        if (javaRecognizedFunc != null) {
                            int length = result.Length;
                            javaRecognizedFunc(ref result, ref length);
                            recognizedStr = "";
                        }
                        else {
                            recognizedStr = result + Environment.NewLine;
                        }
                    }
                    // The interim phrases of a finished utterance must not reach a later rejected
                    // callback.
                    hypothesizedDic.Clear();
                }
            }

            //処理ログのエンコードを設定
            public static int SetLogEncode(string code, string path) {
                // codeName is assigned before GetEncoding can throw, so an unknown name leaves
                // codeName changed but logEncode unchanged, and returns -1. A path that does not
                // exist is ignored and the result is still 0.
                try {
                    codeName = code;
                    logEncode = Encoding.GetEncoding(codeName);
                    if (!string.IsNullOrEmpty(path)) {
                        if (Directory.Exists(path)) {
                            currentPath = path;
                        }
                    }
                }
                catch (Exception) {
                    return -1;
                }
                return 0;
            }

            //処理ログ名を設定
            public static void SetLogName(string fileName) {
                CurrentPath();
                // Path.GetFileName strips any directory, so "logs/x.txt" becomes "x.txt" and the
                // log always lands in currentPath; an empty result keeps the previous name.
                fileName = Path.GetFileName(fileName);
                if (!string.IsNullOrEmpty(fileName)) {
                    logFile = fileName;
                }
            }

            //音声解析用文法ファイル名を設定
            public static void SetGrammarName(string fileName) {
                // Same handling as SetLogName: only the file-name part is kept, and an empty
                // result leaves the current grammar name in place.
                CurrentPath();
                fileName = Path.GetFileName(fileName);
                if (!string.IsNullOrEmpty(fileName)) {
                    grmFile = fileName;
                }
            }

            //SystemSpeechNET64bit版向けのログをON、OFFする
            public static void SetLogSwitch(bool sw) {
                // Controls every WriteLog call; logging is off until this is called with true.
                logSw = sw;
            }

            //解析エンジンを閉じる
            public static void CloseEngine() {
                // Does nothing when no engine is open.
                if (engine != null) {
                    Close();
                    WriteLog("解析エンジンをCloseしました");
                }
            }
            //解析エンジンを開く
            public static int OpenEngine(bool mode) {
                // Stale hypotheses from a previous session are dropped before any new engine can
                // raise events.
                lock (lockObj) {
                    hypothesizedDic.Clear();
                }
                if (engine != null) {
                    WriteLog("Open済みの解析エンジンを閉じて再Openします");
                    Close();
                }
                engine = new SpeechRecognitionEngine();

                try {
                    //解析エンジンのStopイベントを設定
                    engine.SpeechRecognitionRejected += SpeechRecognitionRejected;
                    //解析エンジンのReceiveイベントを設定
                    engine.SpeechRecognized += RecogEngine_SpeechRecognized;
                    engine.SpeechHypothesized += RecogEngine_SpeechHypothesized;
                    DictationType(mode);
                    InputDefaultAudio();
                    WriteLog("解析エンジンをOpenしました");
                }
                catch (Exception ex) {
                    WriteLog("Open 例外:" + ex.StackTrace + "/" + ex.Message);
                    // The half-built engine is disposed and cleared so the later guards treat it
                    // as not open.
                    engine.Dispose();
                    engine = null;
                    return -1;
                }

                return 0;
            }

            //解析タイプを設定する
            public static int SetDictationType(bool mode) {
                // Same not-open guard as the other public methods: log, then return -1.
                if (engine == null) {
                    WriteLog("解析エンジンが未Openです");
                    return -1;
                }
                return DictationType(mode);
            }

            //標準入力マイクから入力する。
            public static int SetInputDefaultAudio() {
                if (engine == null) {
                    WriteLog("解析エンジンが未Openです");
                    return -1;
                }
                return InputDefaultAudio();
            }

            //ファイルから入力する。
            //RIFF Waveファイル
            //サンプリングレート：16 Khz
            //サンプル：16ビット符号付き整数
            //チャンネル数：1
            //エンコーディング：リニアPCM
            public static int SetInputWavFile(string filename) {
                if (engine == null) {
                    WriteLog("解析エンジンが未Openです");
                    return -1;
                }
                // Rejects an empty name, a missing file, or an extension other than ".wav";
                // lower-casing first lets "A.WAV" pass.
                if (string.IsNullOrEmpty(filename)
                    || !File.Exists(filename)
                    || !Path.GetExtension(filename.ToLower()).Equals(".wav")) {
                    WriteLog("指定ファイルが存在しないか不正です");
                    return -1;
                }
                if (!CheckWavFileFormat(filename)) {
                    WriteLog("指定ファイルがWAVファイルではありません");
                    return -1;
                }
                try { 
                    //入力ファイルを指定
                    engine.SetInputToWaveFile(filename);
                    WriteLog(String.Format("{0}を入力元として利用します", filename));
                } catch (Exception ex) {
                    WriteLog("SetInputWavFile 例外:" + ex.StackTrace + "/" + ex.Message);
                    return -1;
                }
                return 0;
            }

            //非同期での音声聴取を開始
            public static int StartAsyncRecognized(bool singleMode) {
                if (engine == null) {
                    WriteLog("解析エンジンが未Openです");
                    return -1;
                }
                try { 
                    // Single stops after one recognition; Multiple keeps listening until
                    // StopAsyncRecognized or CloseEngine. Any exception here, such as starting
                    // while a recognition is already running, returns -2 instead of -1.
                    if (singleMode) {
                        //1回parse
                        engine.RecognizeAsync(RecognizeMode.Single);
                    }
                    else {
                        //複数回parse
                        engine.RecognizeAsync(RecognizeMode.Multiple);
                    }
                }
                catch (Exception ex) {
                    WriteLog("StartAsyncRecognized 例外:" + ex.StackTrace + "/" + ex.Message);
                    return -2;
                }
                return 0;
            }

            //音声聴取を開始
            public static int StartRecognized(int timeout) {
                if (engine == null) {
                    WriteLog("解析エンジンが未Openです");
                    return -1;
                }
                try {
                    // Timeout is in seconds; 0 or less keeps the engine's current
                    // InitialSilenceTimeout. Recognize blocks, and its events deliver or buffer
                    // the text through the same handlers as asynchronous mode.
                    if (timeout > 0) {
                        engine.InitialSilenceTimeout = TimeSpan.FromSeconds(timeout);
                    }
                    //自由発話
                    RecognitionResult ret = engine.Recognize();
                    // A null result means nothing was recognized, so the caller still gets the
                    // best hypothesis through the callback, then the hypotheses are cleared.
                    if (ret == null) {
                        WriteLog("StartRecognized 音声解析エラー");
                        RejectedCallBack();
                        lock (lockObj) {
                            hypothesizedDic.Clear();
                        }
                        return -1;
                    }
                }
                catch (Exception ex) {
                    WriteLog("StartRecognized 例外:" + ex.StackTrace + "/" + ex.Message);
                    return -1;
                }
                return 0;
            }

            //非同期かつ継続入力っぽく、聴取を終了
            public static int StopAsyncRecognized() {
                if (engine == null) {
                    WriteLog("解析エンジンが未Openです");
                    return -1;
                }
                try {
                    //Async停止
                    //レスポンスなし
                    engine.RecognizeAsyncCancel();
                }
                catch (Exception ex) {
                    WriteLog("StopAsyncRecognized 例外:" + ex.StackTrace + "/" + ex.Message);
                    return -1;
                }
                return 0;
            }

            //聴取結果取得
            public static string GetSpeechRecognized() {
                // Returns the buffered text with its trailing newline trimmed and empties the
                // buffer, so each result is returned once; it stays empty while a recognized
                // callback is registered.
                lock (lockObj) {
                    string ret = recognizedStr.Trim();
                    recognizedStr = "";
                    return ret;
                }
            }

            //処理途中語句取得
            public static string GetSpeechHypothesized() {
                // Returns the highest-confidence interim phrase, or "" when there is none, and
                // clears the dictionary so each hypothesis is handed out once.
                lock (lockObj) {
                    if (hypothesizedDic.Count < 1) {
                        return "";
                    }
                    var data = hypothesizedDic.OrderByDescending(x => x.Value).First().Key;
                    hypothesizedDic.Clear();
                    return data;
                }
            }

            //Hypotheized CallBack関数設定
            public static void SetHypothesizedCallBackFunc(IntPtr funcPtr) {
                // The native function must stay callable as long as the engine can raise a
                // rejected event or a null Recognize result can occur.
                javaHypothesizedFunc = (JavaHypothesizedCallBack)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(JavaHypothesizedCallBack));
            }

            //Recognized CallBack関数設定
            public static void SetRecognizedCallbackFunc(IntPtr funcPtr) {
                // Replaces any earlier function; once set, recognized text is pushed to it instead
                // of buffered for GetSpeechRecognized.
                javaRecognizedFunc = (JavaRecognizedCallBack)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(JavaRecognizedCallBack));
            }
        }
    }
}
