/*
 * Edits one key of an INI file as a plain list of lines. It reads the file, or starts empty, and
 * finds the first section header matching when case and surrounding spaces are ignored. It then
 * replaces the key's line there, adds the key at the section's end, or appends a new section
 * holding the key. Every line is written back.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PubMethod
{
    /// <summary>
    /// ini文件操作
    /// </summary>
    public class iniHelp
    {
        /// <summary>
        /// 写入ini：在[section]下写入key=value，文件或节不存在时创建，键已存在时替换其值，其余行保持不变
        /// </summary>
        /// <param name="iniPath">ini文件路径</param>
        /// <param name="section">节名</param>
        /// <param name="key">键名</param>
        /// <param name="value">值</param>
        /// <param name="extra">调用方传入""，不使用</param>
        public static void Write(string iniPath, string section, string key, string value, string extra)
        {
            List<string> lines = File.Exists(iniPath) ? new List<string>(File.ReadAllLines(iniPath)) : new List<string>();
            string line = key + "=" + value;
            int start = lines.FindIndex(l => string.Equals(l.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(line);
            }
            else
            {
                int end = start + 1;
                while (end < lines.Count && !lines[end].TrimStart().StartsWith("["))
                {
                    end++;
                }
                int pos = lines.FindIndex(start + 1, end - start - 1,
                    l => l.IndexOf('=') > 0 && string.Equals(l.Substring(0, l.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase));
                if (pos < 0)
                {
                    lines.Insert(end, line);
                }
                else
                {
                    lines[pos] = line;
                }
            }
            File.WriteAllLines(iniPath, lines);
        }
    }
}
