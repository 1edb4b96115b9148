using System;
using System.IO;
using System.Linq;
using System.Text;

namespace VbCommon
{
    /// <summary>
    /// Writes C headers that gather other headers.
    /// </summary>
    public static class HeaderFileUtil
    {
        /// <summary>
        /// An include guarded header including every .h under the directory but the header itself.
        /// </summary>
        public static string GenerateHeaderIncludeFile(string directory, string guardName, string headerFileName)
        {
            var includes = Directory.GetFiles(directory, "*.h", SearchOption.AllDirectories)
                .Select(x => Path.GetRelativePath(directory, x).Replace('\\', '/'))
                .Where(x => x != headerFileName)
                .OrderBy(x => x, StringComparer.Ordinal);
            var builder = new StringBuilder();
            builder.AppendLine($"#ifndef {guardName}_H");
            builder.AppendLine($"#define {guardName}_H");
            foreach (var include in includes)
            {
                builder.AppendLine($"#include \"{include}\"");
            }
            builder.AppendLine("#endif");
            return builder.ToString();
        }
    }
}
