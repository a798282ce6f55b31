/*
 * Wraps the native bulk USB calls exported by emUSBBULK.dll. InitializeBulk passes a fixed VID and
 * PID pair to the library, then stores the number of available devices in the shared NumDevices
 * field. Open and WriteData are thin wrappers: WriteData always targets device Id 0 and reports
 * success only when the whole buffer was accepted.
 */
using System;
using System.Runtime.InteropServices;

namespace Pump_Updater
{

    public static class emBULK
    {
        /// <summary>
        /// Set only by InitializeBulk, so it holds the count from its most recent call and stays 0
        /// until then.
        /// </summary>
        public static Int32 NumDevices;

        [DllImport("emUSBBULK.dll", CallingConvention = CallingConvention.Cdecl), System.Security.SuppressUnmanagedCodeSecurity]
        public extern static void USBBULK_SetUSBId(UInt16 VID, UInt16 PID);

        [DllImport("emUSBBULK.dll", CallingConvention = CallingConvention.Cdecl), System.Security.SuppressUnmanagedCodeSecurity]
        public extern static UInt16 USBBULK_GetUSBVid();

        [DllImport("emUSBBULK.dll", CallingConvention = CallingConvention.Cdecl), System.Security.SuppressUnmanagedCodeSecurity]
        public extern static UInt16 USBBULK_GetUSBPid();

        [DllImport("emUSBBULK.dll", CallingConvention = CallingConvention.Cdecl), System.Security.SuppressUnmanagedCodeSecurity]
        public unsafe extern static void USBBULK_GetUSBVidPid(out UInt16* pVID, out UInt16* pPID);

        [DllImport("emUSBBULK.dll", CallingConvention = CallingConvention.Cdecl), System.Security.SuppressUnmanagedCodeSecurity]
        public extern static Int32 USBBULK_GetNumAvailableDevices();

        // Generic functions for all devices
        [DllImport("emUSBBULK.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static bool USBBULK_Open();

        [DllImport("emUSBBULK.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static Int32 USBBULK_ResetDevice(UInt32 Id);

        [DllImport("emUSBBULK.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void USBBULK_SetTimeoutEx(UInt32 Id, Int32 Timeout);

        [DllImport("emUSBBULK.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static Int32 USBBULK_WriteEx(UInt32 Id, [MarshalAs(UnmanagedType.LPArray)] Byte[] buffer, Int32 NumBytes);

        [DllImport("emUSBBULK.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void USBBULK_CloseEx(UInt32 Id);

        public static bool InitializeBulk()
        {
            // The IDs are set before the device count is read.
            emBULK.USBBULK_SetUSBId(0x1FE9, 0x200);
            NumDevices = emBULK.USBBULK_GetNumAvailableDevices();
            // Exactly one device is required. Zero devices gives false, and so do two or more, so
            // the code never has to choose between several devices.
            if(NumDevices == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool Open()
        {
            return emBULK.USBBULK_Open();
        }

        public static bool WriteData(byte[] buffer, int count)
        {
            // Id 0 is the device at index 0. The returned value is compared with count, so a
            // return of 60 for a 64-byte request yields false.
            int length = emBULK.USBBULK_WriteEx(0, buffer, count);
            return length == count;
        }
        
    }
}
