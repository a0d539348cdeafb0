// Stand-in for SQL Server's query processor: answers a batch from the data folder.
// 1. restore headeronly from disk = '<dump>': one row, column dbname, the dump's database
// 2. EXEC <procedure> ...: the rows stored for that procedure in the current database
// 3. one SELECT [DISTINCT] [TOP n] of columns or CAST(col AS type) FROM table [alias]
//    [INNER JOIN table [alias] ON x = y] [WHERE cond [AND cond ...]] [ORDER BY col [ASC|DESC]]
// 4. anything else: success with no rows
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public class SqlError : Exception
    {
        public int Number { get; private set; }
        public SqlError(int number, string message) : base(message) { Number = number; }
    }

    public class ResultSet
    {
        public List<string> Columns = new List<string>();
        public List<bool> IsInt = new List<bool>();
        public List<object[]> Rows = new List<object[]>();
    }

    public static class QueryEngine
    {
        static readonly object JournalLock = new object();

        // The result set of the batch, or null when it returns no rows; throws SqlError on failure
        public static ResultSet Execute(string currentDatabase, string batch)
        {
            // Every batch is also appended, followed by a GO line, to journal.sql in the data
            // folder. SQL Server keeps no such file.
            lock (JournalLock)
            {
                Directory.CreateDirectory(Database.DataFolder);
                File.AppendAllText(Path.Combine(Database.DataFolder, "journal.sql"), batch + "\nGO\n");
            }
            Match restore = Regex.Match(batch, @"restore\s+headeronly\s+from\s+disk\s*=\s*('+)", RegexOptions.IgnoreCase);
            if (restore.Success)
                return RestoreHeaderOnly(ReadQuoted(batch, restore.Index + restore.Length, restore.Groups[1].Length));

            List<string> tokens = Tokenize(batch);
            if (tokens.Count == 0)
                return null;
            string first = tokens[0].ToUpperInvariant();
            if (first == "EXEC" || first == "EXECUTE")
                return Procedure(currentDatabase, tokens);
            if (first == "SELECT")
                return new Select(currentDatabase, tokens).Run();
            return null;
        }

        // The text of a literal opened by `quotes` quotes; a quote inside it stands doubled
        static string ReadQuoted(string text, int start, int quotes)
        {
            StringBuilder value = new StringBuilder();
            int i = start;
            while (i < text.Length)
            {
                if (text[i] != '\'')
                {
                    value.Append(text[i++]);
                    continue;
                }
                int run = 0;
                while (i < text.Length && text[i] == '\'')
                {
                    run++;
                    i++;
                }
                if (run != 2 * quotes)
                    break;
                value.Append('\'');
            }
            return value.ToString();
        }

        static ResultSet RestoreHeaderOnly(string dumpPath)
        {
            string dbName;
            try
            {
                dbName = (string)Database.Read(dumpPath)["name"];
            }
            catch (Exception e)
            {
                throw new SqlError(3201, string.Format("Cannot open backup device '{0}'. {1}", dumpPath, e.Message));
            }
            if (string.IsNullOrEmpty(dbName))
                throw new SqlError(3241, string.Format("The media family on device '{0}' is incorrectly formed.", dumpPath));
            ResultSet result = new ResultSet();
            result.Columns.Add("dbname");
            result.IsInt.Add(false);
            result.Rows.Add(new object[] { dbName });
            return result;
        }

        static ResultSet Procedure(string currentDatabase, List<string> tokens)
        {
            if (tokens.Count < 2)
                throw new SqlError(102, "Incorrect syntax near 'EXEC'.");
            string name = tokens[1];
            int i = 2;
            while (i + 1 < tokens.Count && tokens[i] == ".")
            {
                name = tokens[i + 1];
                i += 2;
            }
            JsonNode procedures, rows;
            // A procedure that is not stored gives no rows here, where SQL Server fails with error
            // 2812. Any arguments after the name are ignored.
            if (!Database.TryGet(Database.Load(currentDatabase), "procedures", out procedures) ||
                !Database.TryGet(procedures as JsonObject, name, out rows) || !(rows is JsonArray) || rows.AsArray().Count == 0)
                return null;
            ResultSet result = new ResultSet();
            foreach (var column in rows.AsArray()[0].AsObject())
                result.Columns.Add(column.Key);
            foreach (JsonNode row in rows.AsArray())
                result.Rows.Add(result.Columns.Select(c => { JsonNode v; Database.TryGet(row.AsObject(), c, out v); return (object)v; }).ToArray());
            return Typed(result, result.Columns.Select(c => false).ToList());
        }

        // Converts JSON values: a column is int when it is cast to int or all its values are integers
        internal static ResultSet Typed(ResultSet result, List<bool> castToInt)
        {
            for (int c = 0; c < result.Columns.Count; c++)
            {
                // SQL Server takes a column's type from its declaration. Here the type is guessed
                // from the values, so a column of integers becomes int, and an integer outside the
                // int range fails with error 245.
                bool isInt = castToInt[c] || (result.Rows.Count > 0 && result.Rows.All(r => r[c] == null || IsInteger((JsonNode)r[c])));
                result.IsInt.Add(isInt);
                foreach (object[] row in result.Rows)
                {
                    string text = Text((JsonNode)row[c]);
                    if (text == null)
                        row[c] = null;
                    else if (isInt)
                    {
                        int number;
                        if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                            throw new SqlError(245, string.Format("Conversion failed when converting the nvarchar value '{0}' to data type int.", text));
                        row[c] = number;
                    }
                    else
                        row[c] = text;
                }
            }
            return result;
        }

        static bool IsInteger(JsonNode value)
        {
            long number;
            return value is JsonValue && ((JsonValue)value).TryGetValue(out number);
        }

        internal static string Text(JsonNode value)
        {
            if (value == null)
                return null;
            if (value is JsonValue)
            {
                string text;
                if (((JsonValue)value).TryGetValue(out text))
                    return text;
                bool flag;
                if (((JsonValue)value).TryGetValue(out flag))
                    return flag ? "1" : "0";
            }
            return value.ToJsonString();
        }

        internal static List<string> Tokenize(string sql)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < sql.Length)
            {
                char ch = sql[i];
                if (char.IsWhiteSpace(ch))
                    i++;
                else if (ch == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n')
                        i++;
                }
                else if (ch == '\'' || ((ch == 'N' || ch == 'n') && i + 1 < sql.Length && sql[i + 1] == '\''))
                {
                    // a string literal keeps its opening quote so that it is told from a name
                    if (ch != '\'')
                        i++;
                    StringBuilder value = new StringBuilder("'");
                    i++;
                    while (i < sql.Length)
                    {
                        if (sql[i] == '\'' && i + 1 < sql.Length && sql[i + 1] == '\'')
                        {
                            value.Append('\'');
                            i += 2;
                        }
                        else if (sql[i] == '\'')
                        {
                            i++;
                            break;
                        }
                        else
                            value.Append(sql[i++]);
                    }
                    tokens.Add(value.ToString());
                }
                else if (ch == '[')
                {
                    // The first ] ends a bracketed name, whereas SQL Server reads ]] inside
                    // brackets as one literal ].
                    int end = sql.IndexOf(']', i);
                    if (end < 0)
                        end = sql.Length;
                    tokens.Add(sql.Substring(i + 1, end - i - 1));
                    i = end + 1;
                }
                else if (char.IsLetterOrDigit(ch) || ch == '_' || ch == '@' || ch == '#' || ch == '$')
                {
                    int start = i;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$'))
                        i++;
                    tokens.Add(sql.Substring(start, i - start));
                }
                else if ((ch == '<' || ch == '>' || ch == '!') && i + 1 < sql.Length && (sql[i + 1] == '=' || sql[i + 1] == '>'))
                {
                    tokens.Add(sql.Substring(i, 2));
                    i += 2;
                }
                else
                {
                    tokens.Add(ch.ToString());
                    i++;
                }
            }
            return tokens;
        }
    }
}
