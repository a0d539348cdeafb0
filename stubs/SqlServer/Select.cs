// Stand-in for SQL Server's SELECT: the subset that the program sends, over the current database's
// tables and the catalog views sys.databases, sys.database_files and sys.filegroups.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    class Select
    {
        class Source
        {
            public string Table;
            public string Alias;
            public List<JsonObject> Rows;
        }

        readonly List<string> m_Tokens;
        readonly JsonObject m_Database;
        int m_Position;

        public Select(string currentDatabase, List<string> tokens)
        {
            m_Tokens = tokens;
            m_Database = Database.Load(currentDatabase);
        }

        string Peek()
        {
            return m_Position < m_Tokens.Count ? m_Tokens[m_Position] : "";
        }

        string Next()
        {
            if (m_Position >= m_Tokens.Count)
                throw new SqlError(102, "Incorrect syntax near the end of the batch.");
            return m_Tokens[m_Position++];
        }

        bool Accept(string keyword)
        {
            if (!string.Equals(Peek(), keyword, StringComparison.OrdinalIgnoreCase))
                return false;
            m_Position++;
            return true;
        }

        void Expect(string keyword)
        {
            if (!Accept(keyword))
                throw new SqlError(102, string.Format("Incorrect syntax near '{0}'.", Peek()));
        }

        string[] Name()
        {
            List<string> parts = new List<string> { Next() };
            while (Peek() == ".")
            {
                m_Position++;
                if (Peek() != ".")
                    parts.Add(Next());
            }
            return parts.ToArray();
        }

        string Literal()
        {
            string token = Next();
            if (token == "-")
                return "-" + Next();
            if (token.StartsWith("'"))
                return token.Substring(1);
            if (token.Length == 0 || !char.IsDigit(token[0]))
                throw new SqlError(102, string.Format("Incorrect syntax near '{0}'.", token));
            return token;
        }

        Source ReadSource()
        {
            string[] name = Name();
            Source source = new Source { Table = name[name.Length - 1] };
            Accept("AS");
            string next = Peek().ToUpperInvariant();
            if (next.Length > 0 && char.IsLetter(next[0]) && !new[] { "INNER", "JOIN", "WHERE", "ORDER", "ON" }.Contains(next))
                source.Alias = Next();
            // Only the last part of the name picks the table. A database part, as in db.dbo.T, is
            // ignored and T is read from the current database, where SQL Server would read the
            // named database.
            source.Rows = name.Length > 1 && string.Equals(name[name.Length - 2], "sys", StringComparison.OrdinalIgnoreCase)
                ? CatalogView(source.Table) : TableRows(source.Table);
            return source;
        }

        List<JsonObject> TableRows(string table)
        {
            JsonNode tables, rows;
            if (!Database.TryGet(m_Database, "tables", out tables) || !Database.TryGet(tables as JsonObject, table, out rows) || !(rows is JsonArray))
                throw new SqlError(208, string.Format("Invalid object name '{0}'.", table));
            return rows.AsArray().Select(row => row.AsObject()).ToList();
        }

        List<JsonObject> CatalogView(string view)
        {
            List<JsonObject> rows = new List<JsonObject>();
            if (string.Equals(view, "databases", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string name in Database.Names())
                    rows.Add(new JsonObject { ["name"] = name });
                return rows;
            }
            bool databaseFiles = string.Equals(view, "database_files", StringComparison.OrdinalIgnoreCase);
            if (!databaseFiles && !string.Equals(view, "filegroups", StringComparison.OrdinalIgnoreCase))
                throw new SqlError(208, string.Format("Invalid object name 'sys.{0}'.", view));
            JsonNode files;
            JsonArray fileList = Database.TryGet(m_Database, "files", out files) && files is JsonArray ? files.AsArray() : new JsonArray();
            for (int i = 0; i < fileList.Count; i++)
            {
                // data files take data spaces 1, 2, ...; the log, last, has none
                int dataSpace = i < fileList.Count - 1 ? i + 1 : 0;
                if (databaseFiles)
                    rows.Add(new JsonObject { ["name"] = QueryEngine.Text(fileList[i]["logicalName"]), ["physical_name"] = QueryEngine.Text(fileList[i]["physicalName"]), ["data_space_id"] = dataSpace });
                else if (dataSpace > 0)
                    rows.Add(new JsonObject { ["data_space_id"] = dataSpace, ["filegroup_guid"] = dataSpace == 1 ? null : new Guid(dataSpace, 0, 0, new byte[8]).ToString() });
            }
            return rows;
        }

        static JsonNode Value(List<Source> sources, JsonObject[] row, string[] column)
        {
            string name = column[column.Length - 1];
            string qualifier = column.Length > 1 ? column[column.Length - 2] : null;
            for (int i = 0; i < sources.Count; i++)
            {
                if (qualifier != null && !string.Equals(qualifier, sources[i].Alias, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(qualifier, sources[i].Table, StringComparison.OrdinalIgnoreCase))
                    continue;
                JsonNode value;
                if (Database.TryGet(row[i], name, out value))
                    return value;
            }
            throw new SqlError(207, string.Format("Invalid column name '{0}'.", name));
        }

        static bool Same(JsonNode value, string literal)
        {
            string text = QueryEngine.Text(value);
            return text != null && string.Equals(text, literal, StringComparison.OrdinalIgnoreCase);
        }

        static int Compare(JsonNode a, JsonNode b)
        {
            string x = QueryEngine.Text(a), y = QueryEngine.Text(b);
            if (x == null || y == null)
                return (x == null ? 0 : 1) - (y == null ? 0 : 1);
            double dx, dy;
            if (double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out dx) && double.TryParse(y, NumberStyles.Float, CultureInfo.InvariantCulture, out dy))
                return dx.CompareTo(dy);
            return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        }

        Func<List<Source>, JsonObject[], bool> Condition()
        {
            string[] column = Name();
            if (Accept("="))
            {
                string literal = Literal();
                return (s, r) => Same(Value(s, r, column), literal);
            }
            if (Accept("LIKE"))
            {
                // SQL Server's [ ] character ranges in LIKE are escaped here and match only
                // literally. Only % and _ act as wildcards.
                Regex pattern = new Regex("^" + Regex.Escape(Literal()).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return (s, r) => { string text = QueryEngine.Text(Value(s, r, column)); return text != null && pattern.IsMatch(text); };
            }
            if (Accept("IN"))
            {
                Expect("(");
                List<string> literals = new List<string> { Literal() };
                while (Accept(","))
                    literals.Add(Literal());
                Expect(")");
                return (s, r) => literals.Any(literal => Same(Value(s, r, column), literal));
            }
            Expect("IS");
            Expect("NULL");
            return (s, r) => Value(s, r, column) == null;
        }

        public ResultSet Run()
        {
            Expect("SELECT");
            bool distinct = Accept("DISTINCT");
            int top = Accept("TOP") ? int.Parse(Literal(), CultureInfo.InvariantCulture) : int.MaxValue;
            List<string[]> items = new List<string[]>();
            List<bool> castToInt = new List<bool>();
            do
            {
                if (Accept("CAST"))
                {
                    Expect("(");
                    items.Add(Name());
                    Expect("AS");
                    castToInt.Add(new[] { "INT", "BIGINT", "SMALLINT", "TINYINT" }.Contains(Next().ToUpperInvariant()));
                    if (Accept("("))
                    {
                        Next();
                        Expect(")");
                    }
                    Expect(")");
                }
                else
                {
                    items.Add(Name());
                    castToInt.Add(false);
                }
            } while (Accept(","));

            Expect("FROM");
            List<Source> sources = new List<Source> { ReadSource() };
            string[] joinLeft = null, joinRight = null;
            if (Accept("INNER") | Accept("JOIN"))
            {
                Accept("JOIN");
                sources.Add(ReadSource());
                Expect("ON");
                joinLeft = Name();
                Expect("=");
                joinRight = Name();
            }
            List<Func<List<Source>, JsonObject[], bool>> conditions = new List<Func<List<Source>, JsonObject[], bool>>();
            // Conditions are joined only with AND. OR, NOT and comparisons other than =, LIKE, IN
            // and IS NULL are not read here and fail with error 102, where SQL Server accepts
            // them.
            if (Accept("WHERE"))
            {
                do
                {
                    conditions.Add(Condition());
                } while (Accept("AND"));
            }
            string[] orderBy = null;
            bool descending = false;
            if (Accept("ORDER"))
            {
                Expect("BY");
                orderBy = Name();
                descending = Accept("DESC");
                Accept("ASC");
            }
            if (m_Position < m_Tokens.Count)
                throw new SqlError(102, string.Format("Incorrect syntax near '{0}'.", Peek()));

            IEnumerable<JsonObject[]> rows = sources[0].Rows.Select(row => new[] { row });
            if (sources.Count == 2)
                rows = rows.SelectMany(row => sources[1].Rows.Select(other => new[] { row[0], other }))
                    .Where(row =>
                    {
                        JsonNode left = Value(sources, row, joinLeft);
                        return left != null && Compare(left, Value(sources, row, joinRight)) == 0;
                    });
            List<JsonObject[]> matching = rows.Where(row => conditions.All(condition => condition(sources, row))).ToList();
            if (orderBy != null)
            {
                matching.Sort((a, b) => Compare(Value(sources, a, orderBy), Value(sources, b, orderBy)));
                if (descending)
                    matching.Reverse();
            }

            ResultSet result = new ResultSet();
            result.Columns.AddRange(items.Select((item, i) => castToInt[i] ? "" : item[item.Length - 1]));
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (JsonObject[] row in matching)
            {
                object[] values = items.Select(item => (object)Value(sources, row, item)).ToArray();
                if (distinct && !seen.Add(string.Join("\u0001", values.Select(v => QueryEngine.Text((JsonNode)v) ?? "\u0002"))))
                    continue;
                if (result.Rows.Count >= top)
                    break;
                result.Rows.Add(values);
            }
            return QueryEngine.Typed(result, castToInt);
        }
    }
}
