// Stand-in for the setup's properties reader (CvDotNetCoreStub), which can't be had here.
// Reads "key<separator>value" lines; a key that is not there (or a missing file) gives null.
using System;
using System.Collections.Generic;
using System.IO;

namespace CvDotNetCoreStub
{
    public class CvProperties
    {
        private readonly Dictionary<string, string> m_Values = new Dictionary<string, string>();

        public CvProperties(string path, string separator)
        {
            if (!File.Exists(path))
                return;
            foreach (string line in File.ReadAllLines(path))
            {
                int index = line.IndexOf(separator, StringComparison.Ordinal);
                if (index > 0)
                    m_Values[line.Substring(0, index).Trim()] = line.Substring(index + separator.Length).Trim();
            }
        }

        public string GetValue(string key)
        {
            string value;
            return m_Values.TryGetValue(key, out value) ? value : null;
        }
    }
}
