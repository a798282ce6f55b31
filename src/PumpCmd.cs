using System;

namespace Pump_Updater
{
    /// <summary>
    /// The pump's commands over portUSB.ComPort: one command byte (Send Data adds 4 length and
    /// 4 address bytes), answered by one status byte.
    /// </summary>
    public static class PumpCmd
    {
        /// <summary>
        /// The status bytes that the pump replies with, then what the host adds itself.
        /// </summary>
        public enum ReturnCodes
        {
            CMD_SUCCESS = 0,
            CMD_UNKNOWN = 1,
            CMD_BAD_LENGTH = 2,
            CMD_BAD_DATA = 3,
            ReceiveTimeout = 0x100,
            PortError
        }

        const byte CmdReset = (byte)'R';
        const byte CmdSendData = (byte)'D';
        const byte CmdWriteFlash = (byte)'W';
        const byte CmdReboot = (byte)'B';

        /// <summary>
        /// Starts a new download; the pump drops the blocks it has kept.
        /// </summary>
        public static ReturnCodes Send_Reset()
        {
            return Send(new byte[] { CmdReset });
        }

        /// <summary>
        /// Announces a block of bulk data: its length, then its address, 4 bytes each.
        /// </summary>
        public static ReturnCodes Send_SendData(byte[] length, byte[] address)
        {
            byte[] command = new byte[9];
            command[0] = CmdSendData;
            length.CopyTo(command, 1);
            address.CopyTo(command, 5);
            return Send(command);
        }

        public static ReturnCodes Send_WriteFlash()
        {
            return Send(new byte[] { CmdWriteFlash });
        }

        public static ReturnCodes Send_Reboot()
        {
            return Send(new byte[] { CmdReboot });
        }

        /// <summary>
        /// Reads the pump's status byte, waiting at most the port's ReadTimeout.
        /// </summary>
        public static ReturnCodes Read_Response()
        {
            try
            {
                int status = portUSB.ComPort.ReadByte();
                return status < 0 ? ReturnCodes.PortError : (ReturnCodes)status;
            }
            catch (TimeoutException)
            {
                return ReturnCodes.ReceiveTimeout;
            }
            catch
            {
                return ReturnCodes.PortError;
            }
        }

        private static ReturnCodes Send(byte[] command)
        {
            try
            {
                // Whatever came before the command, such as the update-mode banner, is no reply.
                portUSB.ComPort.DiscardInBuffer();
                portUSB.ComPort.Write(command, 0, command.Length);
            }
            catch
            {
                return ReturnCodes.PortError;
            }
            return Read_Response();
        }
    }
}
