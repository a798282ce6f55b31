/*
 * Sends PumpCmd's commands to a pump process over the port that portUSB finds and opens, and
 * checks the status byte or host-side code that each returns.
 */
using System;
using Xunit;

namespace Pump_Updater.Tests
{
    public class PumpCmdTests : Helpers
    {
        void ConnectPort()
        {
            // FindPort must succeed before Open can open the port.
            Assert.True(portUSB.FindPort());
            Assert.True(portUSB.Open());
        }

        [Fact]
        public void Reboot_AnswersAndTheRestartFindsThePumpAgain()
        {
            StartPump(0);
            ConnectPort();
            Assert.Equal(PumpCmd.ReturnCodes.CMD_SUCCESS, PumpCmd.Send_Reboot());
            portUSB.Close();
            // After Reboot and Close, the pump must be found again.
            Assert.True(portUSB.FindPort());
        }

        [Fact]
        public void APumpThatDoesNotAnswer_TimesOut()
        {
            var pump = StartPump(0);
            ConnectPort();
            // STOP freezes the process, so no status byte comes and the read hits the port's
            // timeout; Dispose sends CONT before TERM.
            Signal(pump, "STOP");
            Assert.Equal(PumpCmd.ReturnCodes.ReceiveTimeout, PumpCmd.Send_Reboot());
        }

        [Fact]
        public void WithNoPortOpen_TheCommandsFail()
        {
            // Helpers closed the port, so writing the command fails.
            Assert.Equal(PumpCmd.ReturnCodes.PortError, PumpCmd.Send_Reset());
        }

        [Fact]
        public void ThePumpRefusesOversizedBlocksAndShortData()
        {
            StartPump(0);
            ConnectPort();
            emBULK.InitializeBulk();
            byte[] address = BitConverter.GetBytes(0x1000);
            Assert.Equal(PumpCmd.ReturnCodes.CMD_SUCCESS, PumpCmd.Send_Reset());
            // A block of 4097 bytes is refused as CMD_BAD_LENGTH.
            Assert.Equal(PumpCmd.ReturnCodes.CMD_BAD_LENGTH, PumpCmd.Send_SendData(BitConverter.GetBytes(4097), address));

            Assert.Equal(PumpCmd.ReturnCodes.CMD_SUCCESS, PumpCmd.Send_SendData(BitConverter.GetBytes(64), address));
            Assert.True(emBULK.WriteData(new byte[64], 32));
            // Read_Response reads the pump's answer to the block without sending a command.
            Assert.Equal(PumpCmd.ReturnCodes.CMD_BAD_DATA, PumpCmd.Read_Response());
        }
    }
}
