using System;
using System.IO;

namespace Framework.Library
{
    public static class Helper
    {
        /// <summary>
        /// Folder of the host program, plug-ins are installed under it
        /// </summary>
        public static string BaseFolder
        {
            get
            {
                // The trailing separator is trimmed so callers can append @"\name" without
                // doubling it.
                return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            }
        }
    }
}
