/*
 * Walks the frames of a StackTrace from index 0 up to FrameCount - 1 through the standard
 * IEnumerator pattern, so callers must call MoveNext before reading Current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Framework.Common.Diagnostic
{
    public sealed class StackTraceEnumerator : IEnumerator<StackFrame>
    {
        private StackTrace Target { get; set; }

        /// <summary>
        /// Starts at -1, before the first frame, and Reset puts it back there.
        /// </summary>
        private int CurrentFrameIndex { get; set; }

        public StackTraceEnumerator(StackTrace stackTrace)
        {
            if (stackTrace == null)
            {
                throw new ArgumentNullException("stackTrace");
            }

            Target = stackTrace;

            Reset();
        }

        #region Implementation of IDisposable
        public void Dispose()
        {
        }
        #endregion

        #region Implementation of IEnumerator
        public bool MoveNext()
        {
            // The index grows on every call, even past the end, so a trace with 2 frames returns
            // true, true, false, false.
            CurrentFrameIndex++;

            return CurrentFrameIndex < Target.FrameCount;
        }

        public void Reset()
        {
            CurrentFrameIndex = -1;
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public StackFrame Current
        {
            get
            {
                // Throws before the first MoveNext and after MoveNext has returned false.
                if (CurrentFrameIndex >= 0 && CurrentFrameIndex < Target.FrameCount)
                {
                    return Target.GetFrame(CurrentFrameIndex);
                }

                throw new InvalidOperationException();
            }
        }
        #endregion
    }
}
