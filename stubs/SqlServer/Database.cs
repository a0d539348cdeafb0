// Stand-in for SQL Server's storage: one <Database>.json per database in $CSRA_SQL_DATA, holding its
// files, its tables (rows as JSON objects) and the rows its stored procedures return. A stand-in dump
// (*.dmp) holds the same JSON.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SqlServerStandIn
{
    public static class Database
    {
        public static string DataFolder
        {
            get { return Environment.GetEnvironmentVariable("CSRA_SQL_DATA") ?? Directory.GetCurrentDirectory(); }
        }

        public static string[] Names()
        {
            if (!Directory.Exists(DataFolder))
                return new string[0];
            return Directory.GetFiles(DataFolder, "*.json").Select(path => Path.GetFileNameWithoutExtension(path)).ToArray();
        }

        // The database of that name, or null when there is none
        public static JsonObject Load(string name)
        {
            string found = Names().FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return found == null ? null : Read(Path.Combine(DataFolder, found + ".json"));
        }

        public static JsonObject Read(string path)
        {
            return JsonNode.Parse(File.ReadAllText(path)).AsObject();
        }

        public static void Save(JsonObject database)
        {
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(DataFolder, (string)database["name"] + ".json"),
                database.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        // Case-insensitive member lookup: table and column names match in any case
        public static bool TryGet(JsonObject obj, string name, out JsonNode value)
        {
            value = null;
            if (obj == null)
                return false;
            foreach (var member in obj)
            {
                if (string.Equals(member.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    value = member.Value;
                    return true;
                }
            }
            return false;
        }
    }
}
