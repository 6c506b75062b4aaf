/*
 * Writes a benchmark log with one line per trial to a file that is overwritten when the log is
 * created. Lines stay in the writer's buffer until CloseLog closes the file.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Opossum2_0_Proto_A
{
    /// <summary>
    /// Writes one line per trial: document name; parameters; objectives.
    /// </summary>
    internal class BenchmarkLog
    {
        private readonly StreamWriter _writer;

        public BenchmarkLog(string path)
        {
            _writer = new StreamWriter(path, false);
        }

        public void LogLoggerLine(string documentName, IList<decimal> parameters, IList<double> objectives)
        {
            // Objectives use the round-trip format in invariant culture, so 0.1 and 2 give "0.1,2"
            // whatever the locale.
            _writer.WriteLine(documentName + ";" + Parsing.Decimals2String(parameters) + ";" +
                              string.Join(",", objectives.Select(o => o.ToString("R", CultureInfo.InvariantCulture))));
        }

        public void CloseLog()
        {
            _writer.Close();
        }
    }
}
