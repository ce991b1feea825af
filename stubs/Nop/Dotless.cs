// Stand-in for dotless, the LESS compiler, which no registry here serves. It compiles the part of
// LESS that the plug-in's template uses: "@name: value;" variables and their uses, to plain CSS.
using System.Text.RegularExpressions;

namespace dotless.Core
{
    public static class Less
    {
        public static string Parse(string source)
        {
            var variables = new Dictionary<string, string>();
            var css = Regex.Replace(source, @"^\s*@([\w-]+)\s*:\s*([^;]*);[ \t]*\r?\n?", m =>
            {
                variables[m.Groups[1].Value] = m.Groups[2].Value.Trim();
                return string.Empty;
            }, RegexOptions.Multiline);
            return Regex.Replace(css, @"@([\w-]+)", m => variables.TryGetValue(m.Groups[1].Value, out var value) ? value : m.Value);
        }
    }
}
