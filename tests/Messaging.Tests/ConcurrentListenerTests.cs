/*
 * Exercises the concurrent and sequencing queue listeners and the blocking thread pools behind
 * them against real queues that each test creates and deletes through MessagingFixture. Listener
 * tests put messages on the Data queue and wait until every one is processed and the queue is
 * empty, recording the payloads or time spans each handler saw. The handler's enumerator is
 * replaced with QueueCursor through SetTestEnumerator, either directly or via
 * CursorSequencingListener. Pool tests drive BlockingThreadPool and SequencingThreadPool directly,
 * covering worker retirement and the WorkerException handler. PoolFactoryProbe runs in a separate
 * AppDomain so the pool factory reads a configuration file the test writes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Threading;
using ValreNex.Messaging;
using ValreNex.Messaging.Concurrent;
using Xunit;

namespace Messaging.Tests
{
    /// <summary>
    /// The cursor ConcurrentMessageHandler walks the Data queue with (seam: SetTestEnumerator). Its own cursor comes from
    /// GetMessageEnumerator2, which Mono lacks; Mono's GetMessageEnumerator holds every message it passes until it is
    /// disposed, so the handler's ReceiveById would not find them. This cursor takes a fresh enumerator for each step and
    /// moves to the first message it has not passed yet, as an MSMQ cursor moves forward.
    /// </summary>
    public sealed class QueueCursor : IMessageEnumerator
    {
        /// <summary>
        /// Data queue path, resolved once; every MoveNext opens a new queue on it.
        /// </summary>
        private readonly string _path;
        /// <summary>
        /// Ids already handed out. HashSet.Add returns false for a known id, so each message is
        /// returned at most once until Reset.
        /// </summary>
        private readonly HashSet<string> _passed = new HashSet<string>();

        public QueueCursor(QueueIdentity identity)
        {
            _path = identity.GetPath(QueueType.Data);
        }

        public Message Current { get; private set; }

        /// <summary>
        /// The do-while makes at least one pass even for a zero timeout. Each pass opens and
        /// disposes its own queue and enumerator, stepping with 10 ms waits, and returns the first
        /// message whose id is new. A pass with nothing new sleeps 20 ms before the deadline is
        /// checked, so the call can run up to about one pass past the timeout.
        /// </summary>
        public bool MoveNext(TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            do
            {
                using (var queue = new MessageQueue(_path) { Formatter = new BinaryMessageFormatter() })
#pragma warning disable 612
                using (MessageEnumerator messages = queue.GetMessageEnumerator())
#pragma warning restore 612
                {
                    while (messages.MoveNext(TimeSpan.FromMilliseconds(10)))
                    {
                        if (_passed.Add(messages.Current.Id))
                        {
                            Current = messages.Current;
                            return true;
                        }
                    }
                }
                Thread.Sleep(20);
            }
            while (DateTime.UtcNow < end);
            return false;
        }

        /// <summary>
        /// The cursor only reads; any removal through it throws.
        /// </summary>
        public Message RemoveCurrent(TimeSpan timeout) => throw new NotSupportedException();

        /// <summary>
        /// Forgetting the passed ids lets the next MoveNext return messages from the front of the
        /// queue again.
        /// </summary>
        public void Reset() => _passed.Clear();

        /// <summary>
        /// Nothing is held between calls, since each MoveNext disposes what it opened.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>The sequencing listener, its reader walking the queue with a <see cref="QueueCursor"/>.</summary>
    public sealed class CursorSequencingListener : SequencingQueueListener
    {
        public CursorSequencingListener(int workerCount, Func<IProcessingContext, string> keyGen, QueueIdentity localQueue)
            : base(workerCount, keyGen, localQueue)
        {
        }

        /// <summary>
        /// The cast assumes the base reader is a ConcurrentMessageHandler and throws
        /// InvalidCastException otherwise. The cursor reads this listener's own queue identity.
        /// </summary>
        protected override IMessageHandler GetMessageQueueReader()
        {
            var handler = (ConcurrentMessageHandler)base.GetMessageQueueReader();
            handler.SetTestEnumerator(new QueueCursor(Identity));
            return handler;
        }
    }

    /// <summary>Runs in an application domain of its own, whose configuration file the test writes.</summary>
    public sealed class PoolFactoryProbe : MarshalByRefObject
    {
        /// <summary>
        /// Returns a plain string so the result crosses the AppDomain boundary by value.
        /// </summary>
        public string CreateAndRun(int items)
        {
            // Static state is per AppDomain, so the fixture has to be initialized again inside
            // this domain.
            MessagingFixture.EnsureInitialized();
            // The factory picks the pool type from this domain's configuration.
            IThreadPool<string> pool = BlockingThreadPool<string>.Create(2);
            using (var done = new CountdownEvent(items))
            {
                // Each processed item signals once; the wait succeeds only after all items are
                // signalled.
                pool.ItemAction = item => done.Signal();
                for (int i = 0; i < items; i++)
                    pool.Submit("item" + i);
                bool processed = done.Wait(TimeSpan.FromSeconds(5));
                pool.Halt(TimeSpan.FromSeconds(1));
                // Reports the pool's type name, whether all items finished within 5 s, and how
                // many log entries carry the factory's message.
                return $"{pool.GetType().Name} {processed} {MessagingFixture.Log.Find(MessageLogPriority.Information, "Using .NET Thread Pool").Count}";
            }
        }
    }

    public class ConcurrentListenerTests
    {
        /// <summary>
        /// Upper bound for each wait on queue or pool progress.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        public ConcurrentListenerTests()
        {
            // xUnit creates a new instance for each test, so this runs before every test.
            MessagingFixture.EnsureInitialized();
        }

        private static QueueIdentity CreateQueues()
        {
            // MessageHelper.CreateLocalQueue (the handler's) finds queues this process created
            QueueIdentity identity = MessagingFixture.NewIdentity("Conc");
            // Only the queues are needed, so the MessageQueue objects are disposed at once.
            MessagingFixture.CreateQueue(identity, QueueType.Data).Dispose();
            MessagingFixture.CreateQueue(identity, QueueType.Control).Dispose();
            return identity;
        }

        /// <summary>
        /// Peek throws MessageQueueException when no message arrives within 50 ms, which is read as
        /// empty; any other queue error of that type also reads as empty.
        /// </summary>
        private static bool IsEmpty(QueueIdentity identity)
        {
            using (MessageQueue queue = MessagingFixture.OpenQueue(identity, QueueType.Data))
            {
                try
                {
                    queue.Peek(TimeSpan.FromMilliseconds(50)).Dispose();
                    return false;
                }
                catch (MessageQueueException)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Six messages each held 300 ms by a pool of three workers, so exactly three should
        /// overlap at the peak.
        /// </summary>
        [Fact]
        public void WorkersProcessTheQueueTogetherEachMessageOnce()
        {
            QueueIdentity identity = CreateQueues();
            var processed = new ConcurrentQueue<string>();
            int running = 0, mostRunning = 0;
            try
            {
                // what ConcurrentQueueListener builds, with the cursor this platform can walk
                IThreadPool<IProcessingContext> pool = BlockingThreadPool<IProcessingContext>.Create(3);
                Assert.IsType<BlockingThreadPool<IProcessingContext>>(pool);
                var handler = new ConcurrentMessageHandler(identity, pool);
                // Replaces the handler's own enumerator with a cursor this platform can walk.
                handler.SetTestEnumerator(new QueueCursor(identity));
                // This listener is built with null as its second argument.
                using (var listener = new QueueListener(identity, null, handler))
                {
                    listener.InitializeClient(message =>
                    {
                        int now = Interlocked.Increment(ref running);
                        // Records the highest number of handlers running at once.
                        InterlockedMax(ref mostRunning, now);
                        Thread.Sleep(300);
                        processed.Enqueue((string)message.Payload);
                        Interlocked.Decrement(ref running);
                    }).Listen();
                    for (int i = 1; i <= 6; i++)
                        MessagingFixture.Put(identity, QueueType.Data, new DataMessage(identity, OperationType.Insert) { Payload = "m" + i });

                    // Both conditions are required, so the wait covers every message being
                    // processed and also removed from the queue.
                    Assert.True(MessagingFixture.WaitUntil(() => processed.Count == 6 && IsEmpty(identity), Wait));
                    // This pause leaves time for any second delivery of a message to land in
                    // processed before the count and contents are compared.
                    Thread.Sleep(300);
                    Assert.Equal(Enumerable.Range(1, 6).Select(i => "m" + i), processed.OrderBy(p => p));
                    // Exactly three: no more than the pool size, and the messages did overlap.
                    Assert.Equal(3, mostRunning);
                    listener.Shutdown();
                }

                // a message still in progress makes the handler look at its timeout, which App.config sets to 1 minute
                Assert.NotEmpty(MessagingFixture.Log.Find(MessageLogPriority.Diagnostic, "Using concurrent processing timeout of 1 minutes."));
            }
            finally
            {
                MessagingFixture.DeleteQueues(identity);
            }
        }

        /// <summary>
        /// Lock-free maximum. The loop stops once target is already at least value, or once the
        /// compare-exchange replaces the value it read. If another thread changes target between
        /// the read and the exchange, it retries. Example: target 2, value 3 → seen 2, exchange
        /// writes 3 and returns 2, loop ends.
        /// </summary>
        private static void InterlockedMax(ref int target, int value)
        {
            int seen;
            while ((seen = Volatile.Read(ref target)) < value && Interlocked.CompareExchange(ref target, value, seen) != seen)
            {
            }
        }

        [Fact]
        public void SequencingListenerProcessesTheMessagesOfAKeyInOrderOneAtATime()
        {
            QueueIdentity identity = CreateQueues();
            var spans = new ConcurrentQueue<(string Key, int Number, DateTime Start, DateTime End)>();
            int finished = 0;
            try
            {
                // Two workers; a message's key is the first letter of its payload, giving keys A
                // and B.
                using (var listener = new CursorSequencingListener(2, context => ((string)context.Data.Payload).Substring(0, 1), identity))
                {
                    // Counts completions through the listener's event rather than through the
                    // handler.
                    listener.ProcessingFinished += (s, e) => Interlocked.Increment(ref finished);
                    listener.InitializeClient(message =>
                    {
                        var payload = (string)message.Payload;
                        DateTime start = DateTime.UtcNow;
                        Thread.Sleep(150);
                        // Records key, number within the key, and the handler's start and end
                        // times.
                        spans.Enqueue((payload.Substring(0, 1), int.Parse(payload.Substring(1)), start, DateTime.UtcNow));
                    }).Listen();
                    foreach (string payload in new[] { "A1", "B1", "A2", "B2", "A3", "B3" })
                        MessagingFixture.Put(identity, QueueType.Data, new DataMessage(identity, OperationType.Insert) { Payload = payload });

                    Assert.True(MessagingFixture.WaitUntil(() => Volatile.Read(ref finished) == 6 && IsEmpty(identity), Wait));
                    listener.Shutdown();
                }

                // Within a key, starts must come in order 1, 2, 3, and no start may come before
                // the previous message's end, i.e. one at a time.
                foreach (var key in spans.GroupBy(s => s.Key))
                {
                    var ordered = key.OrderBy(s => s.Start).ToList();
                    Assert.Equal(new[] { 1, 2, 3 }, ordered.Select(s => s.Number));
                    Assert.All(ordered.Zip(ordered.Skip(1), (a, b) => b.Start >= a.End), after => Assert.True(after));
                }
                // the two keys were worked on at the same time
                Assert.Contains(spans, a => a.Key == "A" && spans.Any(b => b.Key == "B" && b.Start < a.End && a.Start < b.End));
            }
            finally
            {
                MessagingFixture.DeleteQueues(identity);
            }
        }

        [Fact]
        public void PoolRetiresAWorkerBusyLongerThanTheTimeoutAndReplacesIt()
        {
            // One worker, so "next" can only be processed by a replacement for the stuck one.
            var pool = new BlockingThreadPool<string>(1);
            var done = new ConcurrentQueue<string>();
            using (var stuck = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                pool.ItemAction = item =>
                {
                    if (item == "stuck")
                    {
                        stuck.Set();
                        release.Wait();
                    }
                    done.Enqueue(item);
                };
                try
                {
                    Assert.True(pool.Submit("stuck"));
                    Assert.True(stuck.Wait(Wait));
                    // The stuck worker has been busy far less than 10 s, so nothing is retired.
                    Assert.Equal(0, pool.Retire(TimeSpan.FromSeconds(10)));
                    Thread.Sleep(100);
                    // After the 100 ms sleep it has been busy longer than 50 ms, so one worker is
                    // retired.
                    Assert.Equal(1, pool.Retire(TimeSpan.FromMilliseconds(50)));

                    Assert.True(pool.Submit("next"));
                    Assert.True(MessagingFixture.WaitUntil(() => done.Contains("next"), Wait));
                    Assert.DoesNotContain("stuck", done);
                    // The retired worker no longer counts as working.
                    Assert.Equal(1, pool.WorkingThreadCount);
                }
                finally
                {
                    // Releasing the stuck item lets the retired worker finish, so Halt does not
                    // wait on a blocked thread.
                    release.Set();
                    pool.Halt(TimeSpan.FromSeconds(2));
                }
                // "stuck" completes only after the release, hence it comes last.
                Assert.Equal(new[] { "next", "stuck" }, done);
                Assert.True(pool.Finished);
                // A halted pool rejects new items.
                Assert.False(pool.Submit("after halt"));
            }
        }

        [Fact]
        public void PoolGoesOnAfterAWorkerErrorOnlyWhenTheHandlerSaysSo()
        {
            var pool = new BlockingThreadPool<string>(2);
            var done = new ConcurrentQueue<string>();
            // One shared instance, so Assert.Same can check the exact exception the pool keeps.
            var fatal = new InvalidOperationException("fatal item");
            pool.ItemAction = item =>
            {
                if (item == "bad")
                    throw new InvalidOperationException("bad item");
                if (item == "fatal")
                    throw fatal;
                done.Enqueue(item);
            };
            // Continue is true only for "bad"; the error from "fatal" stops the pool.
            pool.WorkerException = (s, e) => e.Continue = e.Item == "bad";
            try
            {
                Assert.True(pool.Submit("bad"));
                Assert.True(pool.Submit("good"));
                Assert.True(MessagingFixture.WaitUntil(() => done.Contains("good"), Wait));
                Assert.False(pool.Finished);

                Assert.True(pool.Submit("fatal"));
                // The pool finishes on its own after the fatal item, without Halt.
                Assert.True(MessagingFixture.WaitUntil(() => pool.Finished, Wait));
                Assert.Same(fatal, pool.WorkerError);
                Assert.False(pool.Submit("ignored"));
            }
            finally
            {
                pool.Halt(TimeSpan.FromSeconds(2));
            }
        }

        [Fact]
        public void SequencingPoolReportsTheFailedItemAndGoesOnWithItsKeyWhenTheHandlerSaysSo()
        {
            // One worker and a single key, so "next" waits behind "bad" in the same key.
            var pool = new SequencingThreadPool(1, context => "key");
            var id = MessagingFixture.NewIdentity("Seq");
            IProcessingContext bad = new ProcessingContext(new Message(new DataMessage(id, OperationType.Insert), new BinaryMessageFormatter())),
                next = new ProcessingContext(new Message(new DataMessage(id, OperationType.Update), new BinaryMessageFormatter()));
            var done = new ConcurrentQueue<IProcessingContext>();
            var reported = new ConcurrentQueue<IProcessingContext>();
            pool.ItemAction = context =>
            {
                // Contexts are compared by reference.
                if (context == bad)
                    throw new InvalidOperationException("bad item");
                done.Enqueue(context);
            };
            pool.WorkerException = (s, e) =>
            {
                reported.Enqueue(e.Item);
                e.Continue = true;
            };
            try
            {
                Assert.True(pool.Submit(bad));
                Assert.True(MessagingFixture.WaitUntil(() => reported.Contains(bad), Wait));

                Assert.True(pool.Submit(next));
                Assert.True(MessagingFixture.WaitUntil(() => done.Contains(next), Wait));
                // The failed item is reported once, and setting Continue lets the key's next item
                // run.
                Assert.Equal(new[] { bad }, reported);
                Assert.False(pool.Finished);
            }
            finally
            {
                pool.Halt(TimeSpan.FromSeconds(2));
            }
        }

        [Fact]
        public void DotNetThreadPoolSettingMakesTheFactoryUseTheDotNetPool()
        {
            // A unique name, so parallel or repeated runs do not share the file.
            string configFile = Path.Combine(Path.GetTempPath(), "MessagingTests" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(configFile,
                "<configuration><appSettings><add key=\"DotNetThreadPool\" value=\"true\" /></appSettings></configuration>");
            // Same ApplicationBase, so this test assembly loads in the new domain, which reads the
            // written file as its configuration.
            AppDomain domain = AppDomain.CreateDomain("DotNetThreadPool", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile });
            try
            {
                // PoolFactoryProbe derives from MarshalByRefObject, so this yields a proxy and
                // CreateAndRun runs inside the new domain.
                var probe = (PoolFactoryProbe)domain.CreateInstanceAndUnwrap(typeof(PoolFactoryProbe).Assembly.FullName, typeof(PoolFactoryProbe).FullName);
                // With DotNetThreadPool set, the factory returns the .NET-pool type, all three
                // items finish, and its message is logged once.
                Assert.Equal("DotNetBlockingThreadPool`1 True 1", probe.CreateAndRun(3));
            }
            finally
            {
                // The domain is unloaded before the file is deleted.
                AppDomain.Unload(domain);
                File.Delete(configFile);
            }
        }
    }
}
