/*
 * Formats each message with String.Format and hands it to Trace.WriteLine with a category made of
 * the tracer's name and a level such as Trace, Error, Enter or Leave. The constructor is private,
 * so only the three static tracers exist. Block writes an Enter line and returns an object whose
 * Dispose writes the same text as Leave, so a using block brackets the work.
 */
using System;

namespace Dazzle.Logger
{
    /// <summary>
    /// Writes the client's trace lines, one category per instance, through System.Diagnostics.Trace.
    /// </summary>
    public sealed class Tracer
    {
        public static readonly Tracer Launch = new Tracer("Launch");
        public static readonly Tracer Misc = new Tracer("Misc");
        public static readonly Tracer Controller = new Tracer("Controller");

        private readonly string category;

        private Tracer(string category)
        {
            this.category = category;
        }

        public void Trace(string format, params object[] args)
        {
            // A format with more markers than args throws FormatException here, before anything is
            // written.
            Write("Trace", String.Format(format, args));
        }

        public void Error(string format, params object[] args)
        {
            Write("Error", String.Format(format, args));
        }

        public void Error(Exception e, string format, params object[] args)
        {
            // Keeps only the exception's type name and message, e.g. "open failed: IOException:
            // Access denied"; the stack trace and inner exceptions are dropped.
            Write("Error", String.Format(format, args) + ": " + e.GetType().Name + ": " + e.Message);
        }

        public void UninterestingError(Exception e, string format, params object[] args)
        {
            Write("UninterestingError", String.Format(format, args) + ": " + e.GetType().Name + ": " + e.Message);
        }

        /// <summary>
        /// Logs once now and once when the returned block is disposed.
        /// </summary>
        public IDisposable Block(string format, params object[] args)
        {
            string message = String.Format(format, args);
            Write("Enter", message);
            return new TraceBlock(this, message);
        }

        private void Write(string level, string message)
        {
            // With a category, ConsoleTraceListener prints lines such as "Launch Error: open
            // failed".
            System.Diagnostics.Trace.WriteLine(message, category + " " + level);
        }

        private sealed class TraceBlock : IDisposable
        {
            private readonly Tracer tracer;
            private readonly string message;

            public TraceBlock(Tracer tracer, string message)
            {
                this.tracer = tracer;
                this.message = message;
            }

            public void Dispose()
            {
                // Writes Leave on every call, so a second Dispose writes it again.
                tracer.Write("Leave", message);
            }
        }
    }
}
