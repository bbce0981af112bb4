using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace MysticMayhem
{
    /// <summary>
    /// Reads a comma-separated file one row at a time. The file is opened through TitleContainer,
    /// so a path with backslashes is found relative to the game folder on any system. Fields are
    /// returned as written, without trimming or quote handling.
    /// </summary>
    public class CSVReader : IDisposable
    {
        private readonly StreamReader reader;

        public CSVReader(string path)
        {
            reader = new StreamReader(TitleContainer.OpenStream(path));
        }

        /// <summary>
        /// The fields of the next row, or null at the end of the file.
        /// </summary>
        public string[] GetCSVLine()
        {
            string line = reader.ReadLine();
            return (line == null) ? null : line.Split(',');
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
