using System;
using System.IO;

namespace ADMIN
{
    public static class Log
    {
        /// <summary>
        /// Appends the time and the exception to log.txt in the program's folder.
        /// </summary>
        public static void AddException(Exception ex)
        {
            File.AppendAllText(PROCKI.exePathB + "log.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + ex + Environment.NewLine);
        }
    }
}
