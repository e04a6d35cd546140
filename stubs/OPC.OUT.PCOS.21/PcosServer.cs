// Stand-in for the OPC DA server "OPC.OUT.PCOS.21" and the MP2300Siec controller behind it, which
// cannot be had here: it holds the variables of the controller's resource TestResource, and the
// two axes jog at the speeds last written. Connect finds it in the program's folder by its ProgId.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using OPCDA.NET;

namespace PcosServer
{
    [ProgId("OPC.OUT.PCOS.21")]
    public class PcosServer : IOpcItemServer
    {
        private const int OPC_E_UNKNOWNITEMID = unchecked((int)0xC0040007);
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private double movedAt;
        private object jogSpeed1 = 0L, jogSpeed2 = 0L;
        private double position1, position2;

        /// <summary>
        /// Advances both axes at their jog speeds (degrees per second) up to now.
        /// </summary>
        private void Move()
        {
            double now = clock.Elapsed.TotalSeconds;
            position1 += Convert.ToDouble(jogSpeed1) * (now - movedAt);
            position2 += Convert.ToDouble(jogSpeed2) * (now - movedAt);
            movedAt = now;
        }

        public int Read(string itemID, out object value)
        {
            Move();
            switch (itemID)
            {
                case "TestResource.PLC_SYS_TICK_CNT": value = (int)clock.ElapsedMilliseconds; return 0;
                case "TestResource.position1": value = position1; return 0;
                case "TestResource.position2": value = position2; return 0;
                case "TestResource.Jog_Speed1": value = jogSpeed1; return 0;
                case "TestResource.Jog_Speed2": value = jogSpeed2; return 0;
                default: value = null; return OPC_E_UNKNOWNITEMID;
            }
        }

        public int Write(string itemID, object value)
        {
            Move();
            switch (itemID)
            {
                case "TestResource.Jog_Speed1": jogSpeed1 = value; return 0;
                case "TestResource.Jog_Speed2": jogSpeed2 = value; return 0;
                default: return OPC_E_UNKNOWNITEMID;
            }
        }
    }
}
