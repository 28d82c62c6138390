using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xunit;

public class ShellTests {
    private sealed class StatusSinks {
        public readonly List<string> Resolver = new List<string>();
        public readonly List<string> Diagnostics = new List<string>();
        public int FlagCalls;

        [Metadata("Message3", TargetType = typeof(TextHolder))]
        public void ShowSavedNickName(TextHolder text) {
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
}
