/*
 * Builds the command-line text that runs an export procedure stored in the given VBA project file.
 */
using System;

namespace Ixteno.Ixvinia;

public static class MacroCommand
{
    public static string Create(string path)
    {
        // The path is wrapped in quotes and the text ends with a newline, so quotes or line breaks
        // would cut the argument short.
        if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0)
            throw new ArgumentException("Invalid macro path", nameof(path));
        return "\x03\x03_.-VBARUN " + "\"" + path.Replace('\\', '/') + "!modIdExport.ExportPipesForIdActs\"\n";
    }
}
