/*
 * Exercises the messaging layer: a MessageResponder served on a named pipe and a MessageRequester
 * calling it with typed values, how handler faults, unserved pipes and repeated stops are
 * answered, plus the thread, process and file-log helpers. Tests that could block run inside
 * Task.Run and race a 5 s delay, so a hang fails the test instead of stalling the run.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelteBex.Components.Messaging.v202601.Contracts;
using MelteBex.Components.Messaging.v202601.Contracts.Pipe;
using MelteBex.Components.Messaging.v202601.Contracts.Pipe.Com;
using MelteBex.Components.MessagingFramework.v202601.Contracts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class MessagingTests
    {
        /// <summary>
        /// A reference-type payload, to check that objects round-trip field by field and that a
        /// failed call answers null.
        /// </summary>
        public class Point
        {
            public int X { get; set; }
            public string Label { get; set; }
        }

        /// <summary>
        /// Whatever the handler returns becomes the response to each incoming request.
        /// </summary>
        private static MessageResponder Serve(Func<Message, Message> handle)
        {
            var responder = new MessageResponder("Tests");
            responder.HandleRequest += (s, e) => e.Response = handle(e.Request);
            return responder;
        }

        [Fact]
        public void TypedRequestsTravelBothWays()
        {
            using var responder = Serve(request => request.Target == "Double"
                ? request.HandleRequestWith<int, int>(x => x * 2)
                : request.HandleRequestWith<Point, Point>(p => new Point { X = p.X + 1, Label = p.Label + "!" }));
            var requester = new MessageRequester(responder.Address, TimeSpan.FromSeconds(5));

            // 21 is sent, doubled by the handler and read back as 42.
            Assert.Equal(42, requester.Request<int>("Double", 21));
            var point = requester.Request<Point>("Move", new Point { X = 1, Label = "a" });
            Assert.Equal(2, point.X);
            Assert.Equal("a!", point.Label);
        }

        [Fact]
        public async Task ThrowingHandlerAnswersDefaultWithoutHanging()
        {
            using var responder = Serve(request => request.HandleRequestWith<int, int>(x => throw new InvalidOperationException()));
            var requester = new MessageRequester(responder.Address, TimeSpan.FromSeconds(5));
            var issues = 0;
            requester.ConnectionIssue += (s, e) => issues++;

            var answer = Task.Run(() => requester.Request<int>("Fail", 1), TestContext.Current.CancellationToken);
            // The answer must arrive before the 5 s delay wins the race.
            Assert.Same(answer, await Task.WhenAny(answer, Task.Delay(TimeSpan.FromSeconds(5), TestContext.Current.CancellationToken)));
            Assert.Equal(0, await answer);
            // A throwing handler still answers the default value 0 and raises no ConnectionIssue,
            // so a handler fault is not counted as a connection problem.
            Assert.Equal(0, issues);
        }

        [Fact]
        public async Task StopReturnsWhenTheListenerIsNotRunning()
        {
            var responder = Serve(request => request);
            var stops = Task.Run(() =>
            {
                // Disposing twice and stopping a listener that was never started must each return
                // promptly.
                responder.Dispose();
                responder.Dispose();
                new PipeListener("Tests_idle", s => s).Stop();
            }, TestContext.Current.CancellationToken);
            Assert.Same(stops, await Task.WhenAny(stops, Task.Delay(TimeSpan.FromSeconds(5), TestContext.Current.CancellationToken)));
        }

        [Fact]
        public void UnservedPipeRaisesConnectionIssue()
        {
            // The random pipe name keeps any other responder from answering; the 200 ms timeout
            // keeps the failure short.
            var requester = new MessageRequester("Tests_nobody_" + Guid.NewGuid(), TimeSpan.FromMilliseconds(200));
            var issues = 0;
            requester.ConnectionIssue += (s, e) => issues++;

            // The failed request answers null, the default for Point, and reports at least one
            // ConnectionIssue.
            Assert.Null(requester.Request<Point>("Anything", 1));
            Assert.True(issues > 0);
        }

        [Fact]
        public void ActionHandlersAnswerEmptyAndExceptionsBecomeErrors()
        {
            var request = Message.Request("Target", 5);
            var seen = 0;

            var empty = request.HandleRequestWith<int>(x => seen = x);
            Assert.Equal(5, seen);
            Assert.Equal(MessageType.Response, empty.Type);
            Assert.Null(empty.Value);
            // An action handler answers an empty Response that carries the request's Id.
            Assert.Equal(request.Id, empty.Id);

            var error = request.HandleRequestWith(() => throw new InvalidOperationException("broken"));
            Assert.Equal(MessageType.Error, error.Type);
            Assert.Equal("broken", error.GetError().Message);
        }

        [Fact]
        public void RunInThreadAndJoinHandsOnTheException()
        {
            var ran = false;
            Exception caught = null;
            ThreadingExtensions.RunInThreadAndJoin(() => ran = true);
            ThreadingExtensions.RunInThreadAndJoin(() => throw new InvalidOperationException(), TimeSpan.FromSeconds(5), ex => caught = ex);

            Assert.True(ran);
            Assert.IsType<InvalidOperationException>(caught);
            Assert.False(Environment.ProcessId.IsProcessDead());
            // The current process is expected alive and id 0 reported dead.
            Assert.True(0.IsProcessDead());
        }

        [Fact]
        public void FileLoggerWritesCallerClassAndMember()
        {
            // A fresh Guid makes the entry unique, so an older log line cannot satisfy the check.
            var text = "entry " + Guid.NewGuid();
            FileLogger.AddLogEntry(text);

            var folder = Path.Combine(Path.GetTempPath(), "EA_Addin");
            // All files in the temp EA_Addin folder are searched, so the check does not depend on
            // how the logger names its files.
            var lines = Directory.GetFiles(folder).SelectMany(File.ReadAllLines);
            Assert.Contains(lines, l => l.EndsWith($"|{nameof(MessagingTests)}|{nameof(FileLoggerWritesCallerClassAndMember)}: {text}"));
        }
    }
}
