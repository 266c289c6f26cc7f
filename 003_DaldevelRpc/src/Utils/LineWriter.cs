/*
 * Collects text lines, prefixing each with one tab per current indent level, and joins them on
 * Build.
 */
using System.Collections.Generic;

namespace Daldevel.Rpc.Utils
{
    class LineWriter
    {
        private readonly List<string> lines = new List<string>();

        private int indentation;

        public string Build()
        {
            // Lines are joined with the platform newline and no trailing newline is added; with no
            // lines the result is an empty string.
            return string.Join(System.Environment.NewLine, this.lines);
        }

        public void PopIndent()
        {
            // Readjusting to avoid negative indentation.
            this.indentation--;
            if (this.indentation < 0)
            {
                this.indentation = 0;
            }
        }

        public void PushIndent()
        {
            this.indentation++;
        }

        public void WriteLine(string line)
        {
            // The indent level is applied when the line is written, so later PushIndent or
            // PopIndent calls leave earlier lines unchanged.
            this.lines.Add(new string('\t', this.indentation) + line);
        }
        
        public void WriteLines(params string[] lineValues)
        {
            // foreach to avoid array casting if List.AddRange was used instead.
            foreach (var line in lineValues)
            {
                this.WriteLine(line);
            }
        }
    }
}
