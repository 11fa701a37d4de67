/*
 * Reports how long the user has been idle by asking Windows for the tick of the last keyboard or
 * mouse input and subtracting it from the current tick count.
 */
using System;
using System.Runtime.InteropServices;

namespace XMPPClienteRallevia
{
    class IdleTime
    {
    [DllImport("user32.dll")]

    static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

    public struct LASTINPUTINFO

    {

        public uint cbSize;

        public uint dwTime;

    }

    //Mostra a quantidade de milissegundos desde a última atividade do mouse/teclado

     public int GetIdleTime()
     {
        IdleTime.LASTINPUTINFO LastInput;

        LastInput = new IdleTime.LASTINPUTINFO();

        // GetLastInputInfo requires cbSize to hold the structure size before the call.
        LastInput.cbSize = (uint)Marshal.SizeOf(LastInput);

        LastInput.dwTime = 0;

        int idleTime = 0;

        int SystemUptime = System.Environment.TickCount;

        if (GetLastInputInfo(ref LastInput))
        {
            // Both values are milliseconds since boot: TickCount 90000 and dwTime 85000 give 5000;
            // a failed call returns 0.
            idleTime = SystemUptime - (int)LastInput.dwTime;
  
            return idleTime;
        }
        else
        {
            return 0;
        }
  
     }
    }
}
