// Plays the engine's part: takes the runner, sets the library's jobs going as a caller would, then
// plays frames of 0.25 s with the stand-in's EngineLoop and prints each result with its frame.
using System;
using System.Collections;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using UnityEngine;

internal static class Program {
    /// <summary>
    /// Raised before each PlayFrame, in step with the engine loop's own frame count, so anything
    /// printed during a frame shows that frame's number.
    /// </summary>
    private static int _frame;
    private static bool _flag;

    /// <summary>
    /// Follow-up that prints its text with the current frame; it holds nothing to reset, so Recycle
    /// is empty.
    /// </summary>
    private class Print : ICommand {
        private readonly string _text;

        public Print(string text) {
            _text = text;
        }

        public void Execute() {
            Console.WriteLine($"frame {_frame}: {_text}");
        }

        public void Recycle() {
        }
    }

    private static IEnumerator CallersRoutine() {
        yield return null;
        yield return null;
        Console.WriteLine($"frame {_frame}: the caller's coroutine ended after 2 frames");
    }

    private static IEnumerator Greet(string name, int frames) {
        for (var i = 0; i < frames; ++i) {
            yield return null;
        }

        Console.WriteLine($"frame {_frame}: Obtain(\"{name}\", {frames}) ran after {frames} frames");
    }

    private static void Main() {
        var runner = AnywhereCoroutine.Instance;
        // The clock gains 0.25 s per frame, so 1 s is reached on frame 4 and the 0.5 s wait below
        // on frame 2.
        runner.YieldForSeconds(1f).ThenExecute(new Print("YieldForSeconds(1) ended"));
        runner.YieldForFrames(3).ThenExecute(new Print("YieldForFrames(3) ended"));
        runner.YieldForFixedUpdate().ThenExecute(new Print("YieldForFixedUpdate ended"));
        // _flag turns true from frame 5 on, because the loop sets it before that frame plays.
        runner.YieldUntilTrue(() => _flag).ThenExecute(new Print("YieldUntilTrue ended; the flag was set on frame 5"));
        runner.Yield(new WaitForSeconds(0.5f)).ThenExecute(new Print("Yield(new WaitForSeconds(0.5)) ended"));

        // Built with runImmediately: false, so the second wait can be chained on before Run starts
        // it; the chain takes 1 + 2 = 3 frames.
        var chain = runner.YieldForFrame(runImmediately: false);
        chain.ThenExecuteForYield(runner.YieldForFrames(2, false)).ThenExecute(new Print("chain of 1 then 2 frames ended"));
        runner.Run(chain);
        runner.Run(CallersRoutine);
        runner.Run(YieldCommand.Obtain("arguments", 2, Greet));

        // Starts at once, and the loop stops it after frame 2, well before the clock would reach 2
        // s on frame 8.
        var stopped = runner.YieldForSeconds(2f);
        stopped.ThenExecute(new Print("YieldForSeconds(2) ended, though it was stopped"));

        while (_frame < 10) {
            _frame++;
            // Set before PlayFrame, so the condition already holds while frame 5 plays.
            _flag = _frame >= 5;
            EngineLoop.PlayFrame(0.25f);
            if (_frame == 2) {
                runner.Stop(stopped);
                Console.WriteLine($"frame {_frame}: stopped YieldForSeconds(2)");
            }
        }
    }
}
