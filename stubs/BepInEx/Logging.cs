/*
 * Stand-in for BepInEx.Logging: each source writes "[Level: Source] text" to the console and to
 * BepInEx/LogOutput.log, which is begun anew at each start.
 */
namespace BepInEx.Logging
{
    public static class Logger
    {
        private static readonly object Gate = new();
        private static StreamWriter? _file;

        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);

        internal static void Write(string line)
        {
            lock (Gate)
            {
                if (_file is null)
                {
                    Directory.CreateDirectory(Paths.BepInExRootPath);
                    _file = new StreamWriter(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"), false) { AutoFlush = true };
                }

                Console.WriteLine(line);
                _file.WriteLine(line);
            }
        }
    }

    public sealed class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        /// <summary>
        /// The line format here is plainer than BepInEx's, which pads the level and source name.
        /// </summary>
        private void Log(string level, object data) => Logger.Write($"[{level}: {SourceName}] {data}");
    }
}
