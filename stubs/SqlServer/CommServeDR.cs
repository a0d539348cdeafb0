// Stand-in for the setup's dump tool (CommServeDR), which can't be had here. It reads the SQL Server
// stand-in's own dump format (JSON: name, files, tables, procedures). It writes its argument list, as
// any user's process listing shows it, to stderr; the SQL login it is given is not used.
//   -fileinfo "<dump>" ... -DB <db>: writes <dump folder>/<db>.opt, "<logical name> [<physical path>]"
//      per file, data files first and the log last
//   -restore "<dump>" ... -DB <db> -rename "<opt file>": writes the database into $CSRA_SQL_DATA with
//      its files at the paths that the option file names
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class CommServeDR
    {
        public static int Run(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].StartsWith("-"))
                    options[args[i].Substring(1)] = i + 1 < args.Length && !args[i + 1].StartsWith("-") ? args[++i] : "";
            }
            Console.Error.WriteLine("CommServeDR {0}", string.Join(" ", args.Skip(1)));
            try
            {
                string dbName = options.GetValueOrDefault("DB") ?? "";
                if (options.ContainsKey("fileinfo"))
                {
                    JsonObject dump = ReadDump(options["fileinfo"], dbName);
                    string optionFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(options["fileinfo"])), dbName + ".opt");
                    File.WriteAllLines(optionFile, dump["files"].AsArray().Select(f => string.Format("{0} [{1}]", (string)f["logicalName"], (string)f["physicalName"])));
                    return 0;
                }
                if (options.ContainsKey("restore") && options.ContainsKey("rename"))
                {
                    JsonObject dump = ReadDump(options["restore"], dbName);
                    Dictionary<string, string> paths = File.ReadAllLines(options["rename"]).Select(line => Regex.Match(line, @"^\s*(.*?)\s*\[(.*)\]\s*$"))
                        .Where(m => m.Success).ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value, StringComparer.OrdinalIgnoreCase);
                    foreach (JsonNode file in dump["files"].AsArray())
                    {
                        string physical;
                        if (!paths.TryGetValue((string)file["logicalName"], out physical))
                            throw new InvalidDataException(string.Format("The option file names no path for [{0}]", (string)file["logicalName"]));
                        File.WriteAllBytes(physical, new byte[0]);
                        file["physicalName"] = physical;
                    }
                    Database.Save(dump);
                    return 0;
                }
                Console.Error.WriteLine("CommServeDR: -fileinfo or -restore with -rename expected");
                return 2;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("CommServeDR: {0}", e.Message);
                return 1;
            }
        }

        static JsonObject ReadDump(string path, string dbName)
        {
            JsonObject dump = Database.Read(path);
            if (!string.Equals((string)dump["name"], dbName, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException(string.Format("The dump [{0}] holds database [{1}], not [{2}]", path, (string)dump["name"], dbName));
            dump["name"] = dbName;
            return dump;
        }
    }
}
