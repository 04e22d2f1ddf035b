/*
 * Spans of the "oa-app" activity source, which an OpenTelemetry tracer provider listens to from
 * the first use on, so every span is started and recorded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using OpenTelemetry;
using OpenTelemetry.Trace;

namespace Telemetry
{
    public static class TracingUtility
    {
        public const string SourceName = "oa-app";

        /// <summary>
        /// StartActivity returns null when nothing listens to this source, hence the ?. calls
        /// below.
        /// </summary>
        private static readonly ActivitySource activitySource = new ActivitySource(SourceName);
        /// <summary>
        /// Created once, on first access; Lazy's default mode lets only one thread build it.
        /// </summary>
        private static readonly Lazy<TracerProvider> tracerProvider = new Lazy<TracerProvider>(() => Sdk.CreateTracerProviderBuilder().AddSource(SourceName).Build());

        public static async Task TraceOperationAsync(string name, Func<Activity, Task> work, Dictionary<string, object> tags = null)
        {
            // Reading Value makes the provider, and its listener, exist before the first span is
            // started.
            _ = tracerProvider.Value;

            using Activity activity = activitySource.StartActivity(name);

            if (tags != null)
            {
                foreach (var tag in tags)
                {
                    activity?.SetTag(tag.Key, tag.Value);
                }
            }

            try
            {
                // Activity.Current flows into the work across the await; the using ends the span
                // when the method returns or throws.
                await work(activity);
            }
            catch (Exception ex)
            {
                activity?.SetStatus(ActivityStatusCode.Error, ex.Message);
                activity?.AddEvent(new ActivityEvent("exception", tags: new ActivityTagsCollection
                {
                    ["exception.type"] = ex.GetType().FullName,
                    ["exception.message"] = ex.Message
                }));
                // Rethrows the original exception after recording it, so callers still see the
                // failure.
                throw;
            }
        }

        public static void AddEvent(string name, Dictionary<string, object> tags = null)
        {
            // Adds to whatever span is current, not only spans from this source; with none, the
            // event is dropped.
            Activity activity = Activity.Current;
            if (activity == null)
            {
                return;
            }

            activity.AddEvent(tags == null ? new ActivityEvent(name) : new ActivityEvent(name, tags: new ActivityTagsCollection(tags)));
        }
    }
}
