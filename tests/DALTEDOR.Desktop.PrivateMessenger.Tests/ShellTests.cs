using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

public class ShellTests {
    private sealed class StatusSinks {
        public readonly List<string> Resolver = new List<string>();
        public readonly List<string> Diagnostics = new List<string>();
        public int FlagCalls;

        [Metadata("Message3", TargetType = typeof(TextHolder))]
        public void LastCleanupTime(TextHolder text) {
            Resolver.Add(text.Text);
        }

        [Metadata("Message9", TargetType = typeof(TextHolder))]
        public void ReportStatus(TextHolder text) {
            Diagnostics.Add(text.Text);
        }

        [Metadata("Message3", TargetType = typeof(FlagHolder))]
        public void OtherArgument(FlagHolder flag) {
            FlagCalls++;
        }
    }

    private sealed class CountingSink {
        public static int Calls;

        [Metadata("Message6", TargetType = typeof(FlagHolder))]
        public void CallUnregister(FlagHolder flag) {
            Calls++;
        }
    }

    [Fact]
    public void SavedNickNameReachesTheSinkOfItsLabelAndArgumentTypeOnly() {
        // ConfigurationAdmin sends the saved nick name under its string-table label.
        HandlerRegistry registry = new HandlerRegistry();
        StatusSinks sinks = new StatusSinks();
        registry.Register(sinks);
        registry.Send<TextHolder>(EncryptedStrings.GetString(844954763), new TextHolder { Text = "alice" });
        Assert.Equal(new[] { "alice" }, sinks.Resolver);
        Assert.Empty(sinks.Diagnostics);
        Assert.Equal(0, sinks.FlagCalls);
        GC.KeepAlive(sinks);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void RegisterShortLivedSink(HandlerRegistry registry) {
        registry.Register(new CountingSink());
    }

    [Fact]
    public void CollectedTargetIsDroppedAndNotCalled() {
        HandlerRegistry registry = new HandlerRegistry();
        RegisterShortLivedSink(registry);
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        CountingSink.Calls = 0;
        registry.Send("Message6", new FlagHolder());
        registry.Send("Message6", new FlagHolder());
        Assert.Equal(0, CountingSink.Calls);
    }

    [Fact]
    public void DisplayMessageQueueKeepsOrderAcrossThreadsAndAnswersNullWhenEmpty() {
        DisplayMessageQueue queue = new DisplayMessageQueue();
        const int count = 2000;
        Thread producer = new Thread(() => {
            for (int i = 0; i < count; i++) {
                queue.Post(i.ToString());
            }
        });
        producer.Start();
        List<string> received = new List<string>();
        while (received.Count < count) {
            // the timer's loop: drain while the count says there is more
            while (queue.GetCount() > 0) {
                received.Add(queue.Dequeue());
            }
        }
        producer.Join();
        for (int i = 0; i < count; i++) {
            Assert.Equal(i.ToString(), received[i]);
        }
        Assert.Equal(0, queue.GetCount());
        Assert.Null(queue.Dequeue());
    }

    [Fact]
    public void WorkQueueKeepsOrderAcrossThreadsAndAnswersNullWhenEmpty() {
        WorkQueue queue = new WorkQueue();
        const int count = 2000;
        Thread producer = new Thread(() => {
            for (int i = 0; i < count; i++) {
                SigningKeyInfo info = new SigningKeyInfo();
                info.SetContainerName(i.ToString());
                queue.Enqueue(info);
            }
        });
        producer.Start();
        List<string> received = new List<string>();
        while (received.Count < count) {
            while (queue.GetCount() > 0) {
                received.Add(queue.Dequeue().GetContainerName());
            }
        }
        producer.Join();
        for (int i = 0; i < count; i++) {
            Assert.Equal(i.ToString(), received[i]);
        }
        Assert.Equal(0, queue.GetCount());
        Assert.Null(queue.Dequeue());
    }
}
