/*
 * Writes lines made by Record into a file and reads them back through SrecordFile and Srec. S1, S2
 * and S3 records must give their address and data in order while other record types are passed
 * over. ReadAll must refuse each kind of malformed line and a file without data, and Open must
 * fail for a missing file.
 */
using System.IO;
using Xunit;

namespace Pump_Updater.Tests
{
    public class SrecordFileTests : Helpers
    {
        /// <summary>
        /// Each call overwrites test.srec and returns it unopened.
        /// </summary>
        SrecordFile Write(params string[] lines)
        {
            string path = Path.Combine(folder, "test.srec");
            File.WriteAllLines(path, lines);
            return new SrecordFile(path);
        }

        bool ReadAll(params string[] lines)
        {
            SrecordFile file = Write(lines);
            Assert.True(file.Open());
            // ReadAll turns a FormatException into false; the finally closes the file in every
            // case.
            try { return file.ReadAll(); }
            finally { file.Close(); }
        }

        [Fact]
        public void DataRecords_GiveTheirAddressAndData_AndTheOthersArePassedOver()
        {
            SrecordFile file = Write(Record(0, 0, 0x41), Record(1, 0x1234, 1, 2), Record(5, 1),
                Record(2, 0x123456, 3), Record(3, 0x12345678, 4, 5, 6), Record(9, 0x1234));
            Assert.True(file.Open());
            // The constructor already passes over the S0 line and stands on the S1 record.
            Srec record = new Srec(file);
            Assert.Equal(0x1234u, record.Address);
            Assert.Equal(new byte[] { 1, 2 }, record.TargetData);
            Assert.True(record.GetNext());
            Assert.Equal(0x123456u, record.Address);
            Assert.Equal(1u, record.DataLength);
            Assert.True(record.GetNext());
            Assert.Equal(0x12345678u, record.Address);
            Assert.Equal(new byte[] { 4, 5, 6 }, record.TargetData);
            Assert.False(record.GetNext());
            // GetNext reads through S9 to the end, so every byte, line ends included, counts
            // toward PercentRead.
            Assert.Equal(100, file.PercentRead);
            file.Close();
        }

        [Fact]
        public void ReadAll_RefusesBadFiles()
        {
            string good = Record(1, 0x100, 1, 2, 3);
            Assert.True(ReadAll(Record(0, 0, 0x41), good, Record(9, 0)));
            // The checksum pair is replaced by 00.
            Assert.False(ReadAll(good.Substring(0, good.Length - 2) + "00"));     // checksum
            Assert.False(ReadAll(good, "hello"));                                  // no S-record
            // The count 05 is followed by six bytes; the checksum F3 is right (05+01+00+01+02+03 =
            // 0C, complement F3), so only the count fails.
            Assert.False(ReadAll("S1050100010203F3"));                              // byte count
            // S4 has zero address bytes in the table, so the type is refused.
            Assert.False(ReadAll(good.Replace("S1", "S4")));                       // reserved type
            // G replaces the first hex digit of the first data byte, and byte.Parse throws.
            Assert.False(ReadAll(good.Substring(0, 8) + "G" + good.Substring(9))); // hex digit
            // The first ReadDataRecord call finds no data record.
            Assert.False(ReadAll(Record(0, 0, 0x41), Record(9, 0)));               // no data
        }

        [Fact]
        public void Open_FailsForAMissingFile()
        {
            // Open catches the failure and returns false.
            Assert.False(new SrecordFile(Path.Combine(folder, "missing.srec")).Open());
        }
    }
}
