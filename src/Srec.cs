namespace Pump_Updater
{
    /// <summary>
    /// The current data record of an open SrecordFile. It stands on the first data record once
    /// made; GetNext moves on to the next one.
    /// </summary>
    public class Srec
    {
        private readonly SrecordFile file;

        public Srec(SrecordFile file)
        {
            this.file = file;
            GetNext();
        }

        public uint Address { get; private set; }

        public uint DataLength
        {
            get { return (uint)TargetData.Length; }
        }

        public byte[] TargetData { get; private set; }

        /// <summary>
        /// Moves to the next data record; false at the end of the file.
        /// </summary>
        public bool GetNext()
        {
            uint address;
            byte[] data;
            if (!file.ReadDataRecord(out address, out data))
                return false;
            Address = address;
            TargetData = data;
            return true;
        }
    }
}
