/*
 * Redirects Console output into an in-memory buffer from construction until Dispose, so a test can
 * read, search or clear everything written in that time. Dispose puts back the writer that was
 * active before.
 */
using System.Diagnostics;

namespace Briraria.Platform.Testing
{
    [DebuggerDisplay("{ToString()}")]
    public class ConsoleLogCapture : IDisposable
    {
        private readonly TextWriter _originalOutput;
        private readonly StringWriter _stringWriter;

        public ConsoleLogCapture()
        {
            _stringWriter = new StringWriter(new System.Text.StringBuilder());
            // Kept so Dispose restores whichever writer was active before, which may be an
            // enclosing capture.
            _originalOutput = Console.Out;
            Console.SetOut(_stringWriter);
        }

        public void Dispose()
        {
            Console.SetOut(_originalOutput);
            _stringWriter.Dispose();
        }

        public override string ToString()
        {
            return _stringWriter.ToString();
        }

        public void Clear()
        {
            _stringWriter.GetStringBuilder().Clear();
        }

        public bool Contains(string substring)
        {
            return ToString().Contains(substring);
        }
    }
}
