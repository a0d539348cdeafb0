// Stand-in for the setup's registry and password libraries (AppMgrCppSharp), which can't be had here.
// The registry lives under $CSRA_REGISTRY: key "A/B" of instance I is the file I/A/B.properties, with
// "name=value" lines. The password cipher keeps passwords in the clear.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AppMgrCppSharp
{
    /// <summary>
    /// Keeps each registry key as a file of name=value lines in the folder of the instance last
    /// passed to setInstanceFocus. A get returns the first matching name, a set replaces or appends
    /// it and rewrites the whole file, and getting or deleting a missing name throws
    /// ArgumentException. The password calls copy their input unchanged, returning 0 from decrypt
    /// and 1 from the conversions.
    /// </summary>
    public static class CVFocusCppSharp
    {
        internal static string Instance = "";

        public static void setInstanceFocus(string instanceName)
        {
            Instance = instanceName ?? "";
        }
    }

    public class CVPlatformInfoCppSharp
    {
        private static string KeyFile(string key)
        {
            string root = Environment.GetEnvironmentVariable("CSRA_REGISTRY") ?? "";
            return Path.GetFullPath(Path.Combine(root, CVFocusCppSharp.Instance, key + ".properties"));
        }

        private static List<KeyValuePair<string, string>> Read(string file)
        {
            if (!File.Exists(file))
                return new List<KeyValuePair<string, string>>();
            return File.ReadAllLines(file).Where(line => line.Contains('='))
                .Select(line => new KeyValuePair<string, string>(line.Substring(0, line.IndexOf('=')), line.Substring(line.IndexOf('=') + 1)))
                .ToList();
        }

        private static void Write(string file, List<KeyValuePair<string, string>> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, values.Select(kvp => kvp.Key + "=" + kvp.Value));
        }

        public void getValue(string key, string name, ref string value)
        {
            string file = KeyFile(key);
            foreach (KeyValuePair<string, string> kvp in Read(file))
            {
                if (kvp.Key == name)
                {
                    value = kvp.Value;
                    return;
                }
            }
            throw new ArgumentException(string.Format("Value [{0}] not found under key [{1}]", name, key));
        }

        public void getValue(string key, string name, ref ulong value)
        {
            string text = null;
            getValue(key, name, ref text);
            if (!ulong.TryParse(text, out value))
                throw new ArgumentException(string.Format("Value [{0}] under key [{1}] is not a number", name, key));
        }

        public void setValue(string key, string name, string value)
        {
            string file = KeyFile(key);
            List<KeyValuePair<string, string>> values = Read(file);
            int index = values.FindIndex(kvp => kvp.Key == name);
            if (index >= 0)
                values[index] = new KeyValuePair<string, string>(name, value);
            else
                values.Add(new KeyValuePair<string, string>(name, value));
            Write(file, values);
        }

        public void deleteField(string key, string name)
        {
            string file = KeyFile(key);
            List<KeyValuePair<string, string>> values = Read(file);
            if (values.RemoveAll(kvp => kvp.Key == name) == 0)
                throw new ArgumentException(string.Format("Value [{0}] not found under key [{1}]", name, key));
            Write(file, values);
        }
    }

    public class CVPasswordCppSharp
    {
        public int decrypt(string encrypted, ref string clear)
        {
            clear = encrypted;
            return 0;
        }

        public int ConvertV3ToV8(string v3, ref string v8)
        {
            v8 = v3;
            return 1;
        }

        public int ConvertV8ToV3(string v8, ref string v3)
        {
            v3 = v8;
            return 1;
        }
    }
}
