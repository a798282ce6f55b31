/*
 * Runs a device update from this form. At start-up and on Connect it looks for exactly one bulk
 * USB device and one serial port that is announcing update mode, then lets the user pick an
 * S-record file, which is read through once to check it. Start Update runs DoUpdate on a
 * background worker: it packs records into blocks of contiguous addresses up to the buffer size,
 * sends a data command for each block over the serial link and its bytes over the bulk link, then
 * asks for a flash write. Progress and the result come back on the UI thread through the worker's
 * events, which update the status strip and buttons. The static portUSB class holds the one chosen
 * serial port for the whole program.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Pump_Updater
{
    public partial class PumpUpdateForm : Form
    {
        /// <summary>
        /// Target address of the first byte in xmitBuffer. It is sent with each block.
        /// </summary>
        uint baseAddress = 0;
        /// <summary>
        /// Collects the data of consecutive records so they go to the device as one block of at
        /// most 4096 bytes.
        /// </summary>
        Byte [] xmitBuffer = new Byte[4096];
        /// <summary>
        /// Count of bytes in xmitBuffer, and so the length of the next block. Zero means the next
        /// record starts a new block.
        /// </summary>
        int xmitBufferIndex = 0;
        /// <summary>
        /// The record being read. writeBuffer uses it to set the base address of the block that
        /// follows.
        /// </summary>
        Srec record;

        public static string pumpUpdaterVersion = " v1.0.4";

        /// <summary>
        /// Status from the last pump command. An error raised in the loop includes it in its text.
        /// </summary>
        PumpCmd.ReturnCodes cmdStatus = PumpCmd.ReturnCodes.CMD_SUCCESS;

        public string SelectedPump;
        /// <summary>
        /// True when the next click on the update button starts a download, false when it stops
        /// one.
        /// </summary>
        internal bool buttonState = true;
        internal bool connected = false;

        #region Initialization
        /// <summary>
        /// InitializeComponent has to run first, because the later steps set up the worker and
        /// write to the controls it creates. InitializeApp then looks for a device once at
        /// start-up.
        /// </summary>
        public PumpUpdateForm()
        {
            InitializeComponent();
            InitializeBackgroundWorker();
            InitializeApp();

            this.Text += pumpUpdaterVersion;
        }
 
        /// <summary>
        /// Probes again for the device. FindPort skips its scan when a port has already been found.
        /// </summary>
        private void buttonConnect_Click(object sender, EventArgs e) /* connect button */
        {
            StatusClear();
            InitializeApp();
        }

        internal SrecordFile SrecFile;

        private void buttonFileOpen_Click(object sender, EventArgs e)    /* open file button */
        {
            UpdaterFileOpenDialog();
        }

        #region file open support

        /// <summary>
        /// FileOk is raised only when the user accepts a file, so the file is only read after a
        /// real choice.
        /// </summary>
        private void openFileDialogDownload_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UpdaterFileOpen();
        }

        #endregion

        #region update support

        private void buttonUpdate_Click(object sender, EventArgs e) /* update button */
        {
            StartStopUpdate();
        }

        internal string Message;

        #endregion

        #region reboot support

        private void buttonReboot_Click(object sender, EventArgs e) /* reboot button */
        {
            RebootDevice();
        }

        #endregion

        private void OnExit(object sender, FormClosingEventArgs e)
        {
            Shutdown();
        }

        private void PumpUpdateForm_Load(object sender, EventArgs e)
        {
        }

        #endregion

        #region background worker

        private void backgroundWorkerDownload_DoWork(object sender, System.ComponentModel.DoWorkEventArgs eventArgs)
        {
            DoUpdate(sender, eventArgs);
        }

        /// <summary>
        /// Runs on the UI thread once DoUpdate ends. Message holds the last stage that DoUpdate
        /// reached, or the full exception text if the worker failed.
        /// </summary>
        private void backgroundWorkerDownload_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Stop disables the button while the worker is busy; it is enabled again here.
            buttonUpdate.Enabled = true;
            if (e.Cancelled)
            {
                Message = "Download cancelled";
            }
            else if (e.Error != null)
            {
                Message = e.Error.ToString();
                textBoxProgress.Text = e.Error.Message;
            }
            else
            {
                textBoxProgress.Text = string.Format("Downloaded file: {0} bytes", SrecFile.FileSize);
                buttonUpdate.ForeColor = Color.Green;
                // StartStopUpdate set this to false when the download began, so this flips it back
                // to true.
                buttonState = !buttonState;
                buttonUpdate.Text = "Complete";
                buttonUpdate.Enabled = false;
            }
            StatusMessage(Message);

            // The reboot button appears after every outcome: success, cancel or error.
            buttonReboot.Visible = true;
            buttonReboot.Enabled = true;
        }

        /// <summary>
        /// Runs on the UI thread. The worker reports only when the percentage goes up, so this runs
        /// at most once for each new percent value.
        /// </summary>
        private void backgroundWorkerDownload_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            progressBarDownload.Value = e.ProgressPercentage;
            textBoxProgress.Text = string.Format("Downloading file: {0}%  [{1} bytes of {2}]", SrecFile.PercentRead, SrecFile.BytesRead, SrecFile.FileSize);
        }

        /// <summary>
        /// Runs on the worker thread. Failures are rethrown so they reach RunWorkerCompleted as
        /// e.Error. The finally block closes the file on every path, including a cancel.
        /// </summary>
        private void DoUpdate(object sender, System.ComponentModel.DoWorkEventArgs eventArgs)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            int PercentProgress = 0;
            UInt32 NextAddress = 0;

            // Message shows how far the update got, so a later failure can be reported against
            // that stage.
            Message = "Connect to pump";

            try
            {
                if (!SrecFile.Open())
                    throw new Exception("Failed to open update file " + SrecFile.FileName);

                if (!emBULK.Open())
                    throw new Exception("Failed to open USB data connection");

                if (!portUSB.Open())
                    throw new Exception("Failed to open serial port " + portUSB.PortName);

                Message = "Downloading update...";

                // The reset is sent before any data block. Each run, including a resumed one,
                // sends it again and starts from the first record of a new Srec, in an empty block.
                cmdStatus = PumpCmd.Send_Reset();
                xmitBufferIndex = 0;

                record = new Srec(SrecFile);
                do
                {
                    // Cancellation is checked once per record, so a Stop takes effect between
                    // records and never in the middle of a block.
                    if (worker.CancellationPending)
                    {
                        eventArgs.Cancel = true;
                        return;
                    }

                    if (SrecFile.PercentRead > PercentProgress)
                    {
                        PercentProgress = SrecFile.PercentRead;
                        worker.ReportProgress(PercentProgress);
                    }

                    try
                    {
                        // This sets the base address only for the first block. For later blocks,
                        // writeBuffer sets it before the index is reset.
                        if (xmitBufferIndex == 0)
                            baseAddress = record.Address;

                        // A block is sent when the next record is not contiguous or would not fit
                        // in the buffer. For example, records at 0x1000 and 0x1010, each 16 bytes
                        // long, share one block. A record at 0x2000 then sends those 32 bytes with
                        // base 0x1000. With 4080 bytes in the buffer, a 32-byte record also forces
                        // a send, because 4112 is more than 4096.
                        if ((xmitBufferIndex != 0 && record.Address != NextAddress)
                            || (xmitBufferIndex + record.DataLength) > xmitBuffer.Length)
                        {
                            writeBuffer();
                            xmitBufferIndex = 0;
                        }

                        record.TargetData.CopyTo(xmitBuffer, xmitBufferIndex);

                        xmitBufferIndex += (int)record.DataLength;

                        NextAddress = record.Address + record.DataLength;
                    }
                    catch (Exception ex)
                    {
                        // The error is wrapped so its text carries the last pump status.
                        throw new Exception(
                            string.Format("Update error: {0};  Status={1}", ex.Message, cmdStatus));
                    }
                }
                while (record.GetNext());

                // Sends the last partial block, which the loop leaves in the buffer.
                if (xmitBufferIndex > 0)
                    writeBuffer();

                // Reports the final percentage, because the loop only reports before it handles
                // each record.
                worker.ReportProgress(SrecFile.PercentRead);

                Message = "Writing flash...";

                cmdStatus = PumpCmd.Send_WriteFlash();
                if (cmdStatus != PumpCmd.ReturnCodes.CMD_SUCCESS)
                    throw new Exception("Error writing flash memory");

                Message = "Update complete";
                eventArgs.Result = "Done";
            }

            catch (Exception ex)
            {
                eventArgs.Result = ex.Message;
                // Only the message is kept, so e.Error in RunWorkerCompleted holds that text and
                // not the inner exception.
                throw new Exception(ex.Message);
            }
            finally
            {
                SrecFile.Close();
            }
        }

        /// <summary>
        /// Sends one block as a handshake. The data command carries the length and base address,
        /// the raw bytes follow on the bulk link, and then the pump's reply is read. A failure at
        /// any step throws, which ends the update.
        /// </summary>
        private void writeBuffer()
        {
            // BitConverter uses the machine's byte order, so both values are sent in that order.
            // The int length takes four bytes.
            Byte[] addressBytes = BitConverter.GetBytes(baseAddress);
            Byte[] lengthBytes = BitConverter.GetBytes(xmitBufferIndex);

            cmdStatus = PumpCmd.Send_SendData(lengthBytes, addressBytes);

            if (cmdStatus == PumpCmd.ReturnCodes.CMD_SUCCESS)
            {
                if (emBULK.WriteData(xmitBuffer, xmitBufferIndex))
                {
                    cmdStatus = PumpCmd.Read_Response();

                    if (cmdStatus != PumpCmd.ReturnCodes.CMD_SUCCESS)
                        throw new Exception(cmdStatus.ToString());

                    // The record that caused this send goes next at index 0, so its address
                    // becomes the base of the new block.
                    baseAddress = record.Address;
                }
                else
                {
                    throw new Exception("Send data block failed");
                }
            }
            else
            {
                throw new Exception("Bad pump status");
            }
        }


        #endregion
        #region initialization

        /// <summary>
        /// Progress reports and CancelAsync only work on the worker once these flags are set.
        /// </summary>
        private void InitializeBackgroundWorker()
        {
            backgroundWorkerDownload.WorkerReportsProgress = true;
            backgroundWorkerDownload.WorkerSupportsCancellation = true;
        }

        private void InitializeApp()
        {
            emBULK.InitializeBulk();
            portUSB.FindPort();
            InitializePumps();
        }

        /// <summary>
        /// Connects only when exactly one bulk device and one port are found. Finding none or more
        /// than one leaves the Connect button in place so the user can try again.
        /// </summary>
        private void InitializePumps()
        {
            if (emBULK.NumDevices == 0
                || portUSB.NumPorts == 0)
            {
                textBoxConnect.ForeColor = Color.DarkOrange;
                textBoxConnect.Text = " Put device in 'Update Software' and click 'Connect'";
                StatusError("No device found for Update");
            }
            else if (emBULK.NumDevices > 1 || portUSB.NumPorts > 1)
            {
                textBoxConnect.ForeColor = Color.DarkOrange;
                textBoxConnect.Text = " Unplug extra device(es) and click 'Connect'";

                StatusError("Only 1 device May Be Connected for Update");
            }
            else
            {
                connected = true;
                textBoxConnect.ForeColor = Color.Green;
                textBoxConnect.Text = " Device is connected in 'Update Software' mode";
                buttonConnect.Enabled = false;
                buttonConnect.Visible = false;
                StatusMessage("Device Connected for Update", Color.Green);

                toolStripStatusLabel2.Text = portUSB.PortName;

                // Swaps the Connect button for the file-open button, which sits in the same place
                // on the form.
                buttonConnect.Visible = buttonConnect.Enabled = false;
                buttonFileOpen.Visible = buttonFileOpen.Enabled = true;
            }

            textBoxConnect.Refresh();

        }

        #endregion

        #region file operations
        private void UpdaterFileOpenDialog()
        {
            try
            {
                // open an update file
                openFileDialogDownload.CheckFileExists = true;
                openFileDialogDownload.DefaultExt = "srec";
                openFileDialogDownload.SupportMultiDottedExtensions = true;
                openFileDialogDownload.ShowDialog();

            }
            catch (Exception ex)
            {
                StatusError(string.Format("Exception: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Reads the whole file once to check it, and shows any failure as a read error. The file
        /// is closed afterwards and opened again by DoUpdate.
        /// </summary>
        private void UpdaterFileOpen()
        {
            string fileName = textBoxUpdateFile.Text = openFileDialogDownload.FileName;
            try
            {
                SrecFile = new SrecordFile(fileName);

                if (SrecFile.Open())
                {
                    if (!SrecFile.ReadAll())
                        throw new Exception();

                    textBoxConnect.ForeColor = Color.DarkBlue;
                    StatusMessage("File Read Successfully - press Start Update");
                }
                else
                {
                    throw new Exception();
                }


                // Start Update is enabled only when exactly one bulk device is present.
                if (emBULK.NumDevices == 1)
                {
                    buttonUpdate.Visible = true;
                    buttonUpdate.Enabled = true;
                }
            }
            catch
            {
                StatusError("File Read Error");
            }
            SrecFile.Close();
        }

        #endregion file operations
        #region update operations
        /// <summary>
        /// Starting a download turns the button into a Stop button and blocks choosing another file
        /// while the worker runs.
        /// </summary>
        private void StartStopUpdate()
        {
            if (buttonState)
            {
                buttonState = false;

                buttonUpdate.Text = "Stop Update";
                buttonUpdate.ForeColor = Color.Red;
                buttonUpdate.Refresh();

                buttonFileOpen.Enabled = false;

                StatusMessage("Downloading file. Press 'Stop Update' to cancel.", Color.Green);
            
                backgroundWorkerDownload.RunWorkerAsync();
            }
            else
            {
                buttonState = true;

                buttonUpdate.Text = "Resume Update";
                buttonUpdate.ForeColor = Color.Green;
                // While the worker is still busy this is false. RunWorkerCompleted enables it
                // again later.
                buttonUpdate.Enabled = !backgroundWorkerDownload.IsBusy;
                buttonUpdate.Refresh();

                // Cancellation is only requested. The worker stops at its next check between
                // records, so a block already being sent finishes first. Resume stays disabled
                // until then, as the worker cannot start again while busy.
                backgroundWorkerDownload.CancelAsync();

            }
        }

        #endregion update operations

        #region reboot operations
        /// <summary>
        /// The outcome is shown first. Then the port is closed and the UI thread pauses for 2.5
        /// seconds before the application restarts, which starts device detection again.
        /// </summary>
        private void RebootDevice()
        {
            PumpCmd.ReturnCodes status = PumpCmd.Send_Reboot();

            if (status == PumpCmd.ReturnCodes.CMD_SUCCESS)
                StatusMessage("Device Rebooting...");
            else if (status == PumpCmd.ReturnCodes.ReceiveTimeout)
                StatusError("Device failed to respond");
            else
                StatusError("Device reboot error");

            portUSB.Close();

            Thread.Sleep(2500);
            Application.Restart();
        }

        #endregion

        #region Shutdown operations
        /// <summary>
        /// Runs while the form is closing. It releases the serial port and asks a running download
        /// to stop.
        /// </summary>
        private void Shutdown()
        {
            portUSB.Close();
            backgroundWorkerDownload.CancelAsync();
        }
        #endregion




        #region StatusMessage support
        public void StatusMessage(string text)
        {
            StatusMessage(text, Color.DarkBlue);
        }

        void StatusMessage(string text, Color color)
        {
            StatusOut(text, color);
        }

        public void StatusError(string text)
        {
            StatusOut(text, Color.DarkRed);
        }

        public void StatusClear()
        {
            StatusOut(string.Empty, Color.DarkBlue);
        }

        /// <summary>
        /// Refresh repaints the strip at once, so a message shows even when the UI thread is
        /// blocked right after, as in RebootDevice.
        /// </summary>
        void StatusOut(string text, Color color)
        {
            toolStripStatusLabel1.ForeColor = color;
            toolStripStatusLabel1.Text = text;

            this.statusStrip1.Invalidate();
            this.statusStrip1.Refresh();
        }

        void ModeMessage(string text)
        {
            ModeOut(text, Color.DarkSlateGray);
        }

        void ModeOut(string text, Color color)
        {
            toolStripStatusLabel2.ForeColor = color;
            toolStripStatusLabel2.Text = text;

            this.statusStrip1.Invalidate();
            this.statusStrip1.Refresh();
        }

        #endregion StatusMessage support
    }

    /// <summary>
    /// Keeps the one serial port for the program in static fields. After FindPort, NumPorts is 1
    /// and PortName is set; Close clears both again.
    /// </summary>
    public static class portUSB
    {
        private static string portName;

        public static string PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        private static SerialPort comPort;

        public static SerialPort ComPort
        {
            get { return comPort; }
            set { comPort = value; }
        }

        private static int numPorts;

        public static int NumPorts
        {
            get { return numPorts; }
            set { numPorts = value; }
        }

        /// <summary>
        /// Scans only while no port is known. Each port is opened and cleared, then after 150 ms
        /// any text it has sent is read. The first port whose text begins with the expected update
        /// banner is kept, and the scan ends. A port that throws, for example because it is already
        /// in use, is passed over.
        /// </summary>
        public static bool FindPort()
        {
            if (NumPorts == 0)
            {
                string[] availPortNames = SerialPort.GetPortNames();
                string result;
                SerialPort port;
                byte[] rcvBytes = new byte[16];

                foreach (string pName in availPortNames)
                {
                    port = new SerialPort(pName);

                    port.NewLine = "\r";

                    rcvBytes = new byte[16];

                    try
                    {
                        port.Encoding = Encoding.UTF8;
                        port.Open();
                        port.DiscardInBuffer();

                        Thread.Sleep(150);

                        result = port.ReadExisting();

                        if (result.StartsWith("ZALDERIX Update\r"))
                        {
                            // With NewLine set to a carriage return, this sends a single carriage
                            // return to the device.
                            port.WriteLine("");

                            portUSB.PortName = pName;

                            portUSB.NumPorts = 1;

                            port.DiscardOutBuffer();
                            port.DiscardInBuffer();

                            port.Close();
                            port.Dispose();
                            break;
                        }
                        else
                        {
                            port.Close();
                            port.Dispose();
                        }
                    }
                    catch
                    {
                        // do nothing
                    }
                }
            }
            return (portUSB.NumPorts == 1);
        }

        /// <summary>
        /// Creates and opens the port only once, and later calls reuse it. The read timeout of 2000
        /// ms is set after opening, and any failure returns false.
        /// </summary>
        public static bool Open()
        {
            if (portUSB.PortName != string.Empty)
            {
                try
                {
                    if (portUSB.ComPort == null)
                    {
                        portUSB.ComPort = new SerialPort(portUSB.PortName);

                        portUSB.ComPort.Encoding = Encoding.UTF8;
                        portUSB.ComPort.DataBits = 8;
                        portUSB.ComPort.Handshake = Handshake.None;
                        // DiscardNull keeps its default, false: Mono's setter throws NotImplementedException.
                        portUSB.ComPort.Open();
                        portUSB.ComPort.ReadTimeout = 2000;
                        portUSB.ComPort.DiscardOutBuffer();
                        portUSB.ComPort.DiscardInBuffer();
                    }
                }
                catch
                {
                    // A port that failed to open is not kept, so the next call tries again.
                    portUSB.ComPort = null;
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the stored port so the next Open builds a new one for the given name.
        /// </summary>
        public static bool Open(string comPortName)
        {
            portUSB.PortName = comPortName;
            portUSB.ComPort = null;
            return portUSB.Open();
        }

        /// <summary>
        /// Closing also resets NumPorts, which lets FindPort scan again. When no port is open,
        /// ComPort is null, so the call throws and returns false, and the fields keep their values.
        /// </summary>
        public static bool Close()
        {
            try
            {
                portUSB.ComPort.Close();
                portUSB.ComPort = null;
                portUSB.NumPorts = 0;
                portUSB.PortName = string.Empty;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }

}
