/*
 * Exercises the coroutine runner, its commands and LoopLock by driving the engine loop by hand,
 * one 0.25 s frame per Play step, and measuring in frames when each command's follow-up runs.
 * EndsAfter is the common measure: it attaches a Probe, runs the command and plays frames until
 * the probe fires, then returns how many frames that took. _frame counts the frames played through
 * Play, and Probe records that count on Execute and flags Recycle, so a test can tell whether a
 * follow-up ran, on which frame, and whether it was handed back. The tests share the runner
 * singleton, the pools and the static loop, so whatever one test leaves behind carries into the
 * next.
 */
using System.Collections;
using System.Collections.Generic;
using LANNOLIX;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The singleton, the pools and the stand-in's loop are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANNOLIX.Tests {
    public class JobTests {
        private static int _frame;

        private static void Play(int frames) {
            for (var i = 0; i < frames; ++i) {
                _frame++;
                EngineLoop.PlayFrame(0.25f);
            }
        }

        private class Probe : ICommand {
            /// <summary>
            /// -1 marks a follow-up that has not run, since any real frame number is 0 or more.
            /// </summary>
            public int executedAt = -1;
            public bool recycled;

            public void Execute() {
                executedAt = _frame;
            }

            public void Recycle() {
                recycled = true;
            }
        }

        private static ICoroutineCommandRunner Runner => AnywhereCoroutine.Instance;

        /// <summary>Starts the command with a probe follow-up and returns the frame it ends on.</summary>
        private static int EndsAfter(ICoroutineCommand command, int maxFrames = 10) {
            // A command that ends inside Run gives 0. If the probe never runs within maxFrames,
            // the result is -1 minus the start frame, which is not a frame count.
            var probe = new Probe();
            var start = _frame;
            command.ThenExecute(probe);
            Runner.Run(command);
            for (var i = 0; i < maxFrames && probe.executedAt < 0; ++i) {
                Play(1);
            }

            return probe.executedAt - start;
        }

        [Fact]
        public void Singleton_IsBuiltOnce_DuplicatesDestroyThemselves_DestroyClearsIt() {
            var first = (AnywhereCoroutine) Runner;
            Assert.Same(first, Runner);
            Assert.Equal("AnywhereCoroutine", first.gameObject.name);

            // While a runner exists, a second one added in play mode is expected to destroy its
            // own object in Awake, so its gameObject tests false.
            var duplicate = new GameObject("duplicate").AddComponent<AnywhereCoroutine>();
            Assert.False(duplicate.gameObject);
            Assert.Same(first, Runner);

            // Outside play mode a second runner is expected to keep its object, and Instance stays
            // the first one.
            Application.isPlaying = false;
            var inEditor = new GameObject("editor").AddComponent<AnywhereCoroutine>();
            Application.isPlaying = true;
            Assert.True(inEditor.gameObject);
            Assert.Same(first, Runner);

            // Destroying the singleton's object is expected to clear Instance, so the next read
            // builds a new runner.
            Object.Destroy(first.gameObject);
            Assert.NotSame(first, Runner);
            Assert.True(((AnywhereCoroutine) Runner).gameObject);

            // Read outside play mode, Instance still builds a runner that works and that destroy clears.
            Object.Destroy(((AnywhereCoroutine) Runner).gameObject);
            Application.isPlaying = false;
            // The finally block restores play mode and destroys the edit-mode runner, so later
            // tests get a fresh singleton in play mode.
            try {
                var inEditMode = (AnywhereCoroutine) Runner;
                Assert.Equal(1, EndsAfter(inEditMode.YieldForFrame(runImmediately: false)));
                Object.Destroy(inEditMode.gameObject);
                Assert.NotSame(inEditMode, Runner);
            } finally {
                Object.Destroy(((AnywhereCoroutine) Runner).gameObject);
                Application.isPlaying = true;
            }
        }

        [Fact]
        public void Run_RunsTheCallersCoroutine_AndPoolsItWhenItEnds() {
            var steps = 0;
            IEnumerator Routine() {
                steps++;
                yield return null;
                steps++;
            }

            // Run starts the routine at once, because the engine loop's Start steps it to its
            // first yield, so steps is 1 before any frame is played.
            var command = Runner.Run(Routine);
            Assert.Same(Runner, command.CommandRunner);
            Assert.Equal(1, steps);
            Play(1);
            Assert.Equal(2, steps);
            // Once the routine has ended, its command is expected back in the pool, so obtaining
            // with the same routine hands out the same instance.
            Assert.Same(command, YieldCommand.Obtain(Routine));
        }

        [Fact]
        public void Obtain_PassesItsArgumentsInOrder_AndNothingRunsBeforeRun() {
            var seen = new List<string>();
            var commands = new[] {
                YieldCommand.Obtain(() => Record(seen, "none")),
                YieldCommand.Obtain(1, a => Record(seen, $"{a}")),
                YieldCommand.Obtain(1, "b", (a, b) => Record(seen, $"{a}{b}")),
                YieldCommand.Obtain(1, "b", 'c', (a, b, c) => Record(seen, $"{a}{b}{c}")),
                YieldCommand.Obtain(1, "b", 'c', 4L, (a, b, c, d) => Record(seen, $"{a}{b}{c}{d}")),
            };
            // later is built paused, so playing a frame without Run must neither run it nor
            // execute its probe.
            var later = Runner.YieldForFrame(runImmediately: false);
            var probe = new Probe();
            later.ThenExecute(probe);
            Play(1);
            Assert.Empty(seen);
            Assert.Equal(-1, probe.executedAt);

            // Each Record routine ends without yielding, so Run finishes it at once and seen fills
            // in the order of the Run calls.
            foreach (var command in commands) {
                Runner.Run(command);
            }

            Assert.Equal(new[] {"none", "1", "1b", "1bc", "1bc4"}, seen);
            Assert.Equal(1, EndsAfter(Runner.Run(later)));
        }

        private static IEnumerator Record(List<string> seen, string value) {
            seen.Add(value);
            yield break;
        }

        [Fact]
        public void YieldForSeconds_EndsOnTheFrameTheClockReaches_UnderAMillisecondWaitsOneFrame() {
            // 0.5 s at 0.25 s per frame is reached on frame 2. Waits under a millisecond, even
            // negative ones, still take one frame.
            Assert.Equal(2, EndsAfter(Runner.YieldForSeconds(0.5f, false)));
            Assert.Equal(1, EndsAfter(Runner.YieldForSeconds(0.0005f, false)));
            Assert.Equal(1, EndsAfter(Runner.YieldForSeconds(-0.0005f, false)));
        }

        [Fact]
        public void YieldForFrames_WaitsThatManyFrames_ZeroOrNegativeDoesNotWait() {
            Assert.Equal(1, EndsAfter(Runner.YieldForFrame(false)));
            Assert.Equal(3, EndsAfter(Runner.YieldForFrames(3, false)));
            // Zero and negative counts end inside Run, so the probe fires on the start frame.
            Assert.Equal(0, EndsAfter(Runner.YieldForFrames(0, false)));
            Assert.Equal(0, EndsAfter(Runner.YieldForFrames(-2, false)));
        }

        [Fact]
        public void YieldForFixedUpdate_EndsAtTheNextFixedStep() {
            // PlayFrame runs the fixed step before the update, so the wait ends on the next frame.
            Assert.Equal(1, EndsAfter(Runner.YieldForFixedUpdate(false)));
        }

        [Fact]
        public void YieldUntilTrue_EndsOnTheFrameTheConditionHolds_AlreadyTrueDoesNotWait() {
            var start = _frame;
            // start equals the frame EndsAfter starts from, so the condition first holds 3 frames
            // later.
            Assert.Equal(3, EndsAfter(Runner.YieldUntilTrue(() => _frame - start >= 3, false)));
            Assert.Equal(0, EndsAfter(Runner.YieldUntilTrue(() => true, false)));
        }

        [Fact]
        public void Yield_WaitsForAnEngineInstruction() {
            // 1 s takes four 0.25 s frames.
            Assert.Equal(4, EndsAfter(Runner.Yield(new WaitForSeconds(1f), false)));
        }

        [Fact]
        public void ThenExecuteForYield_ChainsWaits_AndOnlyItRunsWhenBothAreSet() {
            var skipped = new Probe();
            var last = new Probe();
            // Built paused so both follow-ups can be attached before Run. Once a yield follow-up
            // is set, it runs in place of the plain one: skipped never executes, last runs after 1
            // + 2 = 3 frames, and both are recycled.
            var first = Runner.YieldForFrame(false);
            first.ThenExecute(skipped);
            first.ThenExecuteForYield(Runner.YieldForFrames(2, false)).ThenExecute(last);
            var start = _frame;
            Runner.Run(first);
            Play(4);
            Assert.Equal(start + 3, last.executedAt);
            Assert.Equal(-1, skipped.executedAt);
            Assert.True(skipped.recycled && last.recycled);
        }

        private static IEnumerator WaitFrames(int frames) {
            for (var i = 0; i < frames; ++i) {
                yield return null;
            }
        }

        [Fact]
        public void Stop_EndsOnlyThatCommand_WithoutFollowUps_AndRecyclesThem() {
            var stopped = new Probe();
            // Starts at once without runImmediately: false, so one frame plays before the stop.
            // The chained frame wait and its probe must never run, yet the probe must be recycled.
            var command = Runner.YieldForSeconds(10f);
            command.ThenExecuteForYield(Runner.YieldForFrame(false)).ThenExecute(stopped);
            Play(1);
            Runner.Stop(command);
            Play(50);
            Assert.Equal(-1, stopped.executedAt);
            Assert.True(stopped.recycled);

            // Two kinds of command running side by side: stopping one leaves the other running.
            var longer = YieldCommand.Obtain((sbyte) 10, n => WaitFrames(n));
            var shorter = YieldCommand.Obtain((byte) 2, n => WaitFrames(n));
            var survivor = new Probe();
            shorter.ThenExecute(survivor);
            var start = _frame;
            Runner.Run(longer);
            Runner.Run(shorter);
            // longer is stopped before any frame plays, and shorter must still end after its 2
            // frames.
            Runner.Stop(longer);
            Play(3);
            Assert.Equal(start + 2, survivor.executedAt);
        }

        [Fact]
        public void FinishedStoppedAndRecycledCommands_AreHandedOutAgain_NeverTwice() {
            // Runs at once with the default and ends after one frame, which frees its instance
            // again.
            var finished = Runner.YieldForFrame();
            Play(1);
            Assert.Same(finished, Runner.YieldForFrame(false));

            // Stopped before any frame, so the command is expected back in the pool straight away.
            var stopped = Runner.YieldForSeconds(5f);
            Runner.Stop(stopped);
            var recycled = Runner.YieldForSeconds(5f, false);
            Assert.Same(stopped, recycled);

            // Recycle returns null. Recycling the same command twice must pool it only once, so
            // just one of the next two obtains returns it.
            Assert.Null(YieldCommand.Recycle(recycled));
            YieldCommand.Recycle(recycled);
            Assert.Same(recycled, Runner.YieldForSeconds(1f, false));
            Assert.NotSame(recycled, Runner.YieldForSeconds(1f, false));
        }

        [Fact]
        public void Unmanaged_StartsAndStopsAPlainRoutine() {
            var frames = 0;
            IEnumerator Count() {
                while (true) {
                    frames++;
                    yield return null;
                }
            }

            // unmanaged starts a plain routine with no command around it. Count runs once inside
            // StartCoroutine and once in each of the two frames, giving 3, and the two frames
            // after the stop add nothing.
            var handle = Runner.unmanaged.StartCoroutine(Count());
            Play(2);
            Runner.unmanaged.StopCoroutine(handle);
            Play(2);
            Assert.Equal(3, frames);
        }

        [Fact]
        public void LoopLock_IsHandedOutLockedAndReused_NullAndDoublesIgnored() {
            // Obtain hands out locked instances, even a reused one whose flag was cleared. Recycle
            // ignores null, and a double Recycle pools it only once, so the third Obtain returns a
            // new lock.
            var loopLock = LoopLock.Obtain();
            Assert.True(loopLock.isLocked);
            loopLock.isLocked = false;
            LoopLock.Recycle(null);
            LoopLock.Recycle(loopLock);
            LoopLock.Recycle(loopLock);
            var again = LoopLock.Obtain();
            Assert.Same(loopLock, again);
            Assert.True(again.isLocked);
            Assert.NotSame(again, LoopLock.Obtain());
        }
    }
}
