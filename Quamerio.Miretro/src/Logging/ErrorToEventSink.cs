using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;

namespace Quamerio.Miretro.Logging;

/// <summary>
/// Serilog sink that shows each logged error in the messages tab through ErrorOccurred.
/// </summary>
public class ErrorToEventSink : ILogEventSink
{
    public void Emit(LogEvent logEvent)
    {
        if (logEvent.Level < LogEventLevel.Error)
            return;

        EventBus.Instance.Publish(new ErrorOccurred(logEvent.RenderMessage()));
    }
}

public static class ErrorToEventSinkExtensions
{
    public static LoggerConfiguration ErrorToEventSink(this LoggerSinkConfiguration sinkConfiguration, ErrorToEventSink sink)
    {
        return sinkConfiguration.Sink(sink);
    }
}
