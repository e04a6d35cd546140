// Stand-in for the OPC DA client library (assembly OPCDA.NET; namespaces OPC, OPCDA, OPCDA.NET),
// which cannot be had here: only the members that src/ calls. A server is a class in the program's
// folder with a [ProgId] that implements IOpcItemServer; Interaction.CreateObject activates it as
// COM would activate a registered server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;

namespace OPC
{
    public static class HRESULTS
    {
        public static bool Failed(int hResult)
        {
            return hResult < 0;
        }
    }
}

namespace OPCDA
{
    public enum OPCDATASOURCE
    {
        OPC_DS_CACHE = 1
    }
}

namespace OPCDA.NET
{
    /// <summary>
    /// What a server offers: read and write of one item by its ID, each returning an HRESULT.
    /// </summary>
    public interface IOpcItemServer
    {
        int Read(string itemID, out object value);
        int Write(string itemID, object value);
    }

    public class OpcServer
    {
        internal IOpcItemServer Server;

        public void Connect(string progId)
        {
            Server = (IOpcItemServer)Interaction.CreateObject(progId);
        }

        public void Disconnect()
        {
            Server = null;
        }
    }

    public class OpcServerBrowser
    {
        /// <summary>
        /// The ProgIDs of the servers in the program's folder, where Connect looks for them.
        /// </summary>
        public void GetServerList(out string[] serverList)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            var progIds = new List<string>();
            foreach (string file in Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (Exception)
                {
                    continue;   // not a .NET assembly, or one that does not load here
                }
                progIds.AddRange(types
                    .Where(t => t.IsClass && typeof(IOpcItemServer).IsAssignableFrom(t))
                    .Select(t => (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute)))
                    .Where(a => a != null)
                    .Select(a => a.Value));
            }
            serverList = progIds.ToArray();
        }
    }

    public class OpcGroup
    {
        /// <summary>
        /// Milliseconds a cached value stays fresh before a cache read asks the server again.
        /// </summary>
        public int UpdateRate;
    }

    public class OPCItemState
    {
        public object DataValue;
        internal int Error;
        internal int ReadAt;
    }

    /// <summary>
    /// A group on a connected server whose reads come from its cache.
    /// </summary>
    public class SyncIOGroup : IDisposable
    {
        private readonly OpcServer srv;
        private readonly Dictionary<string, OPCItemState> cache = new Dictionary<string, OPCItemState>();
        public OpcGroup OpcGrp = new OpcGroup();

        public SyncIOGroup(OpcServer srv)
        {
            this.srv = srv;
        }

        public int Read(OPCDATASOURCE src, string itemID, out OPCItemState state)
        {
            if (!cache.TryGetValue(itemID, out state) || Environment.TickCount - state.ReadAt >= OpcGrp.UpdateRate)
            {
                state = new OPCItemState { ReadAt = Environment.TickCount };
                state.Error = srv.Server.Read(itemID, out state.DataValue);
                cache[itemID] = state;
            }
            return state.Error;
        }

        public int Write(string itemID, object value)
        {
            return srv.Server.Write(itemID, value);
        }

        public void Dispose()
        {
            cache.Clear();
        }
    }
}
