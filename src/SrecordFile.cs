using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Pump_Updater
{
    /// <summary>
    /// An S-record file (.srec/.s19), read line by line. BytesRead counts the bytes taken from the
    /// file so far, so that PercentRead can drive the progress bar.
    /// </summary>
    public class SrecordFile
    {
        // Address bytes for each record type S0 to S9; S4 is reserved and has none.
        static readonly int[] addressBytes = { 2, 2, 3, 4, 0, 2, 3, 4, 3, 2 };

        private FileStream stream;

        public SrecordFile(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }

        public long FileSize { get; private set; }

        public long BytesRead { get; private set; }

        public int PercentRead
        {
            get { return FileSize == 0 ? 0 : (int)(BytesRead * 100 / FileSize); }
        }

        /// <summary>
        /// Starts reading at the top of the file; false when the file can't be opened.
        /// </summary>
        public bool Open()
        {
            try
            {
                Close();
                stream = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                FileSize = stream.Length;
                BytesRead = 0;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void Close()
        {
            if (stream != null)
                stream.Close();
            stream = null;
        }

        /// <summary>
        /// Reads to the end; true only when every line is a well-formed S-record and at least one
        /// of them is a data record.
        /// </summary>
        public bool ReadAll()
        {
            uint address;
            byte[] data;
            try
            {
                if (!ReadDataRecord(out address, out data))
                    return false;
                while (ReadDataRecord(out address, out data))
                {
                }
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads on to the next data record (S1, S2 or S3) and passes over the others; false at
        /// the end of the file. A line that is no well-formed S-record throws FormatException.
        /// </summary>
        internal bool ReadDataRecord(out uint address, out byte[] data)
        {
            string line;
            while ((line = ReadLine()) != null)
            {
                int type = line.Length > 4 && line[0] == 'S' ? line[1] - '0' : -1;
                if (type < 0 || type > 9 || addressBytes[type] == 0 || line.Length % 2 != 0)
                    throw new FormatException("Not an S-record: " + line);

                // Byte count, address, data and checksum, as hex pairs after the type.
                byte[] bytes = new byte[line.Length / 2 - 1];
                int sum = 0;
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = byte.Parse(line.Substring(2 + 2 * i, 2), NumberStyles.AllowHexSpecifier);
                    sum += bytes[i];
                }
                if (bytes[0] != bytes.Length - 1 || bytes[0] <= addressBytes[type])
                    throw new FormatException("Wrong byte count: " + line);
                if ((sum & 0xFF) != 0xFF)
                    throw new FormatException("Bad checksum: " + line);

                if (type >= 1 && type <= 3)
                {
                    address = 0;
                    for (int i = 1; i <= addressBytes[type]; i++)
                        address = address << 8 | bytes[i];
                    data = new byte[bytes.Length - addressBytes[type] - 2];
                    Array.Copy(bytes, addressBytes[type] + 1, data, 0, data.Length);
                    return true;
                }
            }
            address = 0;
            data = null;
            return false;
        }

        // One line without its line end; null at the end of the file.
        private string ReadLine()
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                BytesRead++;
                if (b == '\n')
                    return line.ToString();
                if (b != '\r')
                    line.Append((char)b);
            }
            return line.Length > 0 ? line.ToString() : null;
        }
    }
}
