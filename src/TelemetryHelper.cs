/*
 * The spans and span details of the start-up steps: each step runs in a span of its own, and the
 * setters add status, tags and events to a span, doing nothing without one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Threading.Tasks;
using Telemetry;

public static class TelemetryHelper
{
    /// <summary>
    /// Each step wrapper runs the work inside a span named for the step and tagged by StepTags, and
    /// returns TracingUtility's task, so exceptions from the work reach the caller after being
    /// recorded on the span.
    /// </summary>
    public static Task GetHttpPublishedApps(Func<Activity, Task> work)
    {
        return TracingUtility.TraceOperationAsync("published_apps.get", work, StepTags("get_published_apps"));
    }

    public static Task InstallApp(JsonElement response, Func<JsonElement, Activity, Task> work)
    {
        // The lambda adapts the work to the single-argument form, passing the response through
        // unchanged along with the span.
        return TracingUtility.TraceOperationAsync("apps.install", activity => work(response, activity), StepTags("install_apps"));
    }

    public static Task UpdateApp(JsonElement response, Func<JsonElement, Activity, Task> work)
    {
        return TracingUtility.TraceOperationAsync("apps.update", activity => work(response, activity), StepTags("update_apps"));
    }

    public static Task GetAllWorkspace(Func<bool, Activity, Task> work, bool isInitHttp)
    {
        // StepTags builds a fresh dictionary per call, so adding init_http here touches no other
        // span's tags.
        Dictionary<string, object> tags = StepTags("get_all_workspace");
        tags["init_http"] = isInitHttp;
        return TracingUtility.TraceOperationAsync("workspace.get_all", activity => work(isInitHttp, activity), tags);
    }

    public static Task StartApp(Func<bool, Activity, Task> work, bool isInitialize)
    {
        Dictionary<string, object> tags = StepTags("start_apps");
        tags["initialize"] = isInitialize;
        return TracingUtility.TraceOperationAsync("apps.start", activity => work(isInitialize, activity), tags);
    }

    /// <summary>
    /// Records a caught exception on the span: error.* tags, any context tags, and an event named
    /// exception, or exception.handled when isError is false; only errors also set the span status
    /// to Error. A null ex still records the tags and event, with null type and message.
    /// </summary>
    public static void SetCatchExceptionTag(Activity activity, Exception ex, string operation, bool isError = true, params (string key, object value)[] contextTags)
    {
        if (activity == null)
        {
            return;
        }

        var eventTags = new ActivityTagsCollection
        {
            ["operation"] = operation,
            ["exception.type"] = ex?.GetType().FullName,
            ["exception.message"] = ex?.Message,
            ["error"] = isError
        };

        activity.SetTag("error.operation", operation);
        activity.SetTag("error.type", ex?.GetType().FullName);
        activity.SetTag("error.message", ex?.Message);

        if (contextTags != null)
        {
            // A context key equal to a built-in one, such as operation, overwrites it in the event
            // tags, and a later duplicate key wins in both the span and the event.
            foreach (var (key, value) in contextTags)
            {
                activity.SetTag(key, value);
                eventTags[key] = value;
            }
        }

        activity.AddEvent(new ActivityEvent(isError ? "exception" : "exception.handled", tags: eventTags));

        if (isError)
        {
            activity.SetStatus(ActivityStatusCode.Error, $"{operation}: {ex?.Message}");
        }
    }

    /// <summary>
    /// Unlike the setters that take an activity, this and SetStartAppEvent add their event to
    /// Activity.Current through TracingUtility.AddEvent, so nothing is recorded outside a span.
    /// </summary>
    public static void SetTracingProcess(string eventName, string appId, string appName, bool isPortfolio, (string key, object value)[] tags = null)
    {
        var eventTags = new Dictionary<string, object>
        {
            ["app.id"] = appId,
            ["app.name"] = appName,
            ["app.is_portfolio"] = isPortfolio
        };

        if (tags != null)
        {
            foreach (var (key, value) in tags)
            {
                // Extra tags can override the app.* keys.
                eventTags[key] = value;
            }
        }

        TracingUtility.AddEvent(eventName, eventTags);
    }

    public static void SetStartAppEvent(string appId, string appName, string appTitle, string appType, bool container, bool visible)
    {
        TracingUtility.AddEvent("app.start", new Dictionary<string, object>
        {
            ["app.id"] = appId,
            ["app.name"] = appName,
            ["app.title"] = appTitle,
            ["app.type"] = appType,
            ["app.container"] = container,
            ["app.visible"] = visible
        });
    }

    /// <summary>
    /// The kind goes into tag and event names: kind "install" with done 3 writes apps.install = 3
    /// beside apps.total, apps.container and apps.skipped.
    /// </summary>
    public static void SetAppsStatusSummary(Activity activity, string kind, int total, int container, int done, int skipped)
    {
        if (activity == null)
        {
            return;
        }

        activity.SetTag("apps.total", total);
        activity.SetTag("apps.container", container);
        activity.SetTag($"apps.{kind}", done);
        activity.SetTag("apps.skipped", skipped);
        activity.AddEvent(new ActivityEvent($"apps.{kind}.summary", tags: new ActivityTagsCollection
        {
            ["apps.total"] = total,
            ["apps.container"] = container,
            [$"apps.{kind}"] = done,
            ["apps.skipped"] = skipped
        }));
    }

    /// <summary>
    /// The counts go both onto the span as tags and into one apps.start.summary event.
    /// </summary>
    public static void SetStartAppSummary(Activity activity, int total, int container, int visible, bool isInitialize)
    {
        if (activity == null)
        {
            return;
        }

        activity.SetTag("apps.total", total);
        activity.SetTag("apps.container", container);
        activity.SetTag("apps.visible", visible);
        activity.SetTag("initialize", isInitialize);
        activity.AddEvent(new ActivityEvent("apps.start.summary", tags: new ActivityTagsCollection
        {
            ["apps.total"] = total,
            ["apps.container"] = container,
            ["apps.visible"] = visible,
            ["initialize"] = isInitialize
        }));
    }

    /// <summary>
    /// Common tags for every step span: component InitHttp, the operation type, and the source name
    /// "oa-app".
    /// </summary>
    private static Dictionary<string, object> StepTags(string operationType)
    {
        return new Dictionary<string, object>
        {
            ["component"] = "InitHttp",
            ["operation.type"] = operationType,
            ["service.name"] = TracingUtility.SourceName
        };
    }
}
