// The example host: plays the part of the Java program that drives SystemSpeechNET through the
// static calls of SpeechNETClass and its two native callbacks, and prints what comes back.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using static SystemSpeechNET.SpeechNetHost;

// Flags that take a value read the next argument through ++i. Any other argument is taken as the
// WAV path, and if several are given the last one wins.
string log = null, encoding = null, words = null, mode = null, wav = null;
int seconds = 5;
bool poll = false;
for (int i = 0; i < args.Length; i++) {
    switch (args[i]) {
        case "--log": log = args[++i]; break;
        case "--encoding": encoding = args[++i]; break;
        case "--words": words = args[++i]; break;
        case "--async": mode = args[++i]; break;
        case "--seconds": seconds = int.Parse(args[++i]); break;
        case "--poll": poll = true; break;
        default: wav = args[i]; break;
    }
}

//Java側のCallBack。エンジンが動く間は保持する
SpeechNETClass.JavaRecognizedCallBack recognized = (ref string text, ref int length) =>
    Console.WriteLine($"recognized: {text} ({length})");
SpeechNETClass.JavaHypothesizedCallBack hypothesized = (ref string text, ref float confidence) =>
    Console.WriteLine($"hypothesized: {text} ({confidence})");
// With --poll no callback is registered, so results are left with SpeechNETClass and fetched by
// the Get calls below instead of printed by the delegates.
if (!poll) {
    SpeechNETClass.SetRecognizedCallbackFunc(Marshal.GetFunctionPointerForDelegate(recognized));
    SpeechNETClass.SetHypothesizedCallBackFunc(Marshal.GetFunctionPointerForDelegate(hypothesized));
}

// The folder is "" both when --log is absent and when it is a bare file name, and that empty
// folder is still passed to SetLogEncode.
string folder = Path.GetDirectoryName(log ?? "");
if (log != null) {
    SpeechNETClass.SetLogSwitch(true);
    if (folder != "") {
        Directory.CreateDirectory(folder);
    }
}
// Giving only --log still calls SetLogEncode, with UTF-8 as the encoding.
if (log != null || encoding != null) {
    Print("SetLogEncode", SpeechNETClass.SetLogEncode(encoding ?? "UTF-8", folder));
}
if (log != null) {
    SpeechNETClass.SetLogName(log);
}
if (words != null) {
    SpeechNETClass.SetGrammarName(words);
}
// Supplying --words opens the engine on that word list; without it, OpenEngine(false) is used.
Print("OpenEngine", SpeechNETClass.OpenEngine(words != null));
// This short-circuits, so a WAV that SetInputWavFile refuses (any code but 0) skips recognition
// entirely. Without a WAV path the engine keeps whatever input OpenEngine set.
if (wav == null || Print("SetInputWavFile", SpeechNETClass.SetInputWavFile(wav)) == 0) {
    if (mode == null) {
        Print("StartRecognized", SpeechNETClass.StartRecognized(seconds));
    }
    else {
        // Only the value "single" asks for one utterance; any other --async value runs continuous
        // recognition until the stop call after the sleep.
        Print("StartAsyncRecognized", SpeechNETClass.StartAsyncRecognized(mode == "single"));
        Thread.Sleep(TimeSpan.FromSeconds(seconds));
        Print("StopAsyncRecognized", SpeechNETClass.StopAsyncRecognized());
    }
}
if (poll) {
    Console.WriteLine("GetSpeechRecognized: " + SpeechNETClass.GetSpeechRecognized());
    Console.WriteLine("GetSpeechHypothesized: " + SpeechNETClass.GetSpeechHypothesized());
}
SpeechNETClass.CloseEngine();
// The delegates must stay reachable until after CloseEngine, because the native pointers from
// GetFunctionPointerForDelegate do not keep them alive on their own.
GC.KeepAlive(recognized);
GC.KeepAlive(hypothesized);

// Returns the code it prints so calls can be checked inline, as in the SetInputWavFile test above.
static int Print(string name, int code) {
    Console.WriteLine($"{name}: {code}");
    return code;
}
