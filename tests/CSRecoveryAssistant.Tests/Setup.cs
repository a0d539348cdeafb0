/*
 * Gives each test a private temporary home and runs the program through bash and the start.sh
 * script, with CSRA_HOME pointing at that home. Each run captures the exit code, standard output
 * and standard error. The constructor runs -help once, and afterwards the tests expect the
 * registry properties files and sqldata/CommServ.json to exist. SetRegistry, Registry and
 * ChangeDatabase read and rewrite those files between runs. Journal holds only the most recent
 * run's SQL, since Run deletes the journal file first.
 */
using System.Diagnostics;
using System.Text.Json.Nodes;

namespace CSRecoveryAssistant.Tests
{
    // A scratch setup of its own, run through stubs/start.sh as a user runs the program
    public class Setup
    {
        public static readonly string Root = FindRoot();
        /// <summary>
        /// The Guid in N format, 32 hex digits with no dashes, gives each Setup a home path
        /// distinct from every other.
        /// </summary>
        public readonly string Home = Path.Combine(Path.GetTempPath(), "csra-test-" + Guid.NewGuid().ToString("N"));

        public int ExitCode;
        public string Output;
        public string Errors;

        /// <summary>
        /// Walks up from the test binary's folder until one holds stubs/start.sh. At the
        /// file-system root GetDirectoryName returns null, and Path.Combine then throws rather than
        /// looping forever.
        /// </summary>
        static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "start.sh")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public Setup()
        {
            Run("-help");
        }

        public Setup Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("bash") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(Root, "stubs", "start.sh"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            start.Environment["CSRA_HOME"] = Home;
            // CSRA_SQL_PORT is dropped from the inherited environment, so the child runs without
            // it whatever the runner's shell holds.
            start.Environment.Remove("CSRA_SQL_PORT");
            // Deleting the journal first makes Journal reflect only this run's statements; a run
            // that writes none reads back as an empty string.
            if (File.Exists(JournalPath))
                File.Delete(JournalPath);
            using (Process process = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read to the
                // end. Reading the two one after another could block once the child fills the
                // unread pipe.
                Task<string> errors = process.StandardError.ReadToEndAsync();
                Output = process.StandardOutput.ReadToEnd();
                Errors = errors.Result;
                process.WaitForExit();
                ExitCode = process.ExitCode;
            }
            return this;
        }

        string JournalPath => Path.Combine(Home, "sqldata", "journal.sql");

        public string Journal => File.Exists(JournalPath) ? File.ReadAllText(JournalPath) : "";

        string RegistryFile(string key) => Path.Combine(Home, "registry", "Instance001", key + ".properties");

        public string Registry(string key, string name)
        {
            // Returns the text after the first "name=" line, an empty string for "name=" alone, or
            // null when no line starts with it.
            string line = File.ReadAllLines(RegistryFile(key)).FirstOrDefault(l => l.StartsWith(name + "="));
            return line?.Substring(name.Length + 1);
        }

        public void SetRegistry(string key, string name, string value)
        {
            // Drops every line for the name and appends one new line, so a value is replaced or
            // added at the end of the file.
            List<string> lines = File.ReadAllLines(RegistryFile(key)).Where(l => !l.StartsWith(name + "=")).ToList();
            lines.Add(name + "=" + value);
            File.WriteAllLines(RegistryFile(key), lines);
        }

        // Changes the setup's current CommServ database
        public void ChangeDatabase(Action<JsonObject> change)
        {
            string path = Path.Combine(Home, "sqldata", "CommServ.json");
            JsonObject database = JsonNode.Parse(File.ReadAllText(path)).AsObject();
            change(database);
            File.WriteAllText(path, database.ToJsonString());
        }

        /// <summary>
        /// Returns the row object itself, so assignments made through it land in the database that
        /// ChangeDatabase writes back.
        /// </summary>
        public static JsonObject Table(JsonObject database, string table, int row) => database["tables"][table][row].AsObject();
    }
}
