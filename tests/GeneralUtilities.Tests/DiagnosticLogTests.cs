/*
 * Tests DiagnosticLog in two ways. Inside the test process it writes logs/tests.log under the base
 * directory. A separate host program is compiled into a fresh temporary folder, given its own app
 * config and run under Mono. The in-process test checks the line layout and that an IOInformation
 * entry is left out; the host tests check that an unhandled exception is logged, that an oversized
 * file is truncated when opened, and that a log folder path naming a file turns logging off.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

namespace GeneralUtilities.Tests
{
    public class DiagnosticLogTests
    {
        [Fact]
        public void LoggedLineReachesTheFileAfterAFlush()
        {
            // A fresh GUID tags both lines so content left in the shared file by earlier runs
            // cannot match.
            string marker = Guid.NewGuid().ToString();
            DiagnosticLog.Log(EventType.Warning, "kept {0}", marker);
            // Logged right after the Warning with the same marker; the test expects this level to
            // be left out of the file.
            DiagnosticLog.Log(EventType.IOInformation, "dropped {0}", marker);

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "tests.log");
            string line = null;
            // Polls up to 100 times at 100 ms, about 10 seconds, because the line reaches the file
            // only after a flush, not when Log returns.
            for (int i = 0; i < 100 && line == null; i++)
            {
                Thread.Sleep(100);
                if (File.Exists(path))
                {
                    line = Array.Find(ReadShared(path).Split('\n'), l => l.Contains(marker));
                }
            }
            Assert.NotNull(line);
            // Splitting on '\n' leaves the '\r' of CRLF endings. The expected tab-separated layout
            // has five columns: the process ID second, the event type fourth and the formatted
            // message fifth.
            string[] columns = line.TrimEnd('\r').Split('\t');
            Assert.Equal(5, columns.Length);
            Assert.Equal(Process.GetCurrentProcess().Id.ToString(), columns[1]);
            Assert.Equal("Warning", columns[3]);
            Assert.Equal("kept " + marker, columns[4]);
            // Gives a late write of the dropped line time to land before asserting it is absent.
            Thread.Sleep(300);
            Assert.DoesNotContain("dropped " + marker, ReadShared(path));
        }

        [Fact]
        public void UnhandledExceptionOfTheHostIsLogged()
        {
            string folder = NewFolder();
            // Passing a crash message makes the host throw InvalidOperationException after
            // logging, so its log should record OnUnhandledException and the message.
            Host.Run(folder, folder, "boom-" + Path.GetFileName(folder));
            string log = File.ReadAllText(Path.Combine(folder, "host.log"));
            Assert.Contains("OnUnhandledException", log);
            Assert.Contains("boom-" + Path.GetFileName(folder), log);
        }

        [Fact]
        public void OversizedLogIsTruncatedAtOpen()
        {
            string folder = NewFolder();
            // Prefills host.log with 1,100,000 characters. With the host config's
            // TruncateThreshold of 1, the test expects the file to be cut at open, the filler gone
            // and a line reporting the truncate attempt.
            File.WriteAllText(Path.Combine(folder, "host.log"), new string('x', 1100000));
            // The host prints DiagnosticLog.ToString(EventArgs.Empty), which is expected to be the
            // type name when logging works.
            Assert.Equal("System.EventArgs", Host.Run(folder, folder, null));
            string log = File.ReadAllText(Path.Combine(folder, "host.log"));
            Assert.DoesNotContain("xxxx", log);
            Assert.Contains("Truncate was attempted on open = True", log);
            Assert.Contains("host ran", log);
        }

        [Fact]
        public void LogFolderThatIsAFileTurnsLoggingOff()
        {
            string folder = NewFolder();
            string notAFolder = Path.Combine(folder, "file");
            File.WriteAllText(notAFolder, "");
            // A log folder path that names an existing file is expected to turn logging off, so
            // the host prints nothing.
            Assert.Equal("", Host.Run(folder, notAFolder, null));
        }

        private static string NewFolder()
        {
            // A unique folder per run keeps the compiled hosts and logs of separate tests apart.
            string folder = Path.Combine(Path.GetTempPath(), "gu-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// FileShare.ReadWrite lets this read succeed while the logger still has the file open for
        /// writing.
        /// </summary>
        private static string ReadShared(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// A host program built on the library, compiled into the given folder and run there
        /// under Mono with its own config file.
        /// </summary>
        private static class Host
        {
            /// <summary>
            /// The host logs one Information line, prints ToString of EventArgs.Empty, and throws
            /// its first argument as an InvalidOperationException message if one is given.
            /// </summary>
            private const string Source =
                "class Host { static void Main(string[] a) {" +
                " GeneralUtilities.DiagnosticLog.Log(GeneralUtilities.EventType.Information, \"host ran\");" +
                " System.Console.Write(GeneralUtilities.DiagnosticLog.ToString(System.EventArgs.Empty));" +
                " if (a.Length > 0) throw new System.InvalidOperationException(a[0]); } }";

            public static string Run(string folder, string logFolder, string crashMessage)
            {
                string library = typeof(DiagnosticLog).Assembly.Location;
                // The library is copied beside host.exe so the host resolves it from its own
                // folder.
                File.Copy(library, Path.Combine(folder, Path.GetFileName(library)));
                CompilerParameters options = new CompilerParameters(new[] { "System.dll", library }, Path.Combine(folder, "host.exe"));
                options.GenerateExecutable = true;
                CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options, Source);
                Assert.Empty(built.Errors);
                // host.exe.config is the app config of host.exe; it enables logging and points it
                // at host.log in logFolder.
                File.WriteAllText(Path.Combine(folder, "host.exe.config"),
                    "<configuration><appSettings>" +
                    "<add key=\"log.Enabled\" value=\"true\" />" +
                    "<add key=\"log.TruncateThreshold\" value=\"1\" />" +
                    "<add key=\"log.LogFileFolderPath\" value=\"" + logFolder + "\" />" +
                    "<add key=\"log.LogFileName\" value=\"host.log\" />" +
                    "</appSettings></configuration>");

                // The crash message arrives as one argument because it has no spaces: NewFolder
                // names hold only a GUID in N format.
                ProcessStartInfo start = new ProcessStartInfo("mono", "host.exe" + (crashMessage == null ? "" : " " + crashMessage));
                start.WorkingDirectory = folder;
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                start.RedirectStandardError = true;
                // Mono's IOMAP setting, which makes Mono map file path case and separators.
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process host = Process.Start(start))
                {
                    // Both redirected streams are read to the end before waiting so the host is
                    // not left blocked on an unread pipe; standard error is discarded.
                    string output = host.StandardOutput.ReadToEnd();
                    host.StandardError.ReadToEnd();
                    Assert.True(host.WaitForExit(30000));
                    // A clean run must exit with 0 and a crashing one with 1.
                    Assert.Equal(crashMessage == null ? 0 : 1, host.ExitCode);
                    return output;
                }
            }
        }
    }
}
