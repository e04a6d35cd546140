using System;
using OPC;
using OPCDA.NET;

namespace OPC_Blitz2008_1
{
    /// <summary>
    /// This class represents the OPC client and wraps around the OPC server functionality.
    /// </summary>
    public class OpcClient
    {
        //Define a private OPC server member
        private OpcServer m_OpcSrv;

        /// <summary>
        /// Default constructor, minimum initialization.
        /// </summary>
        public OpcClient()
        {
            // Null means not connected; Connect sets it and Disconnect clears it.
            this.m_OpcSrv=null;
        }

        /// <summary>
        /// Queries the local Windows registry for a list of registered 
        /// OPC servers.
        /// </summary>
        /// <returns>an array of available OPC servers on registry</returns>
        public string[] BrowseOPCServers()
        {
            // Filled by GetServerList and handed back as returned by the browser.
            String[] myServer;
            
            OpcServerBrowser browser = new OpcServerBrowser();
            browser.GetServerList(out myServer);

            //return array of registered OPC servers in setting string format
            return myServer;
        }

        /// <summary>
        /// Allows client to establishes connection with an OPC server.
        /// </summary>
        /// <param name="name">OPC server name; the client always connects to the fixed local server.</param>
        /// <returns>an empty string on success, 
        /// otherwise returns an error description string.</returns>
        public String Connect(String name)
        {
            // The name argument is not used; the fixed server id below is always the one
            // connected.
            try
            {
                //Define an OPC server srv and connected to active OPC server
                this.m_OpcSrv = new OpcServer();
                string srwOPCServerName;
                srwOPCServerName = "OPC.OUT.PCOS.21";
                this.m_OpcSrv.Connect(srwOPCServerName);   //locahost discovery of OPC Server
                // An empty string is the success signal, so callers test for "" rather than
                // catching exceptions.
                return "";  //success
            }
            catch (Exception e)
            {
                // A failed connect leaves the client in the not-connected state, so a later
                // Connect starts clean.
                this.m_OpcSrv = null;
                return e.Message;  //failure
            }
        }

        /// <summary>
        /// Terminates active OPC server instance and 
        /// releases related resources.
        /// </summary>
        public void Disconnect()
        {
            //disconnect from OPC active server.
            this.m_OpcSrv.Disconnect();
            // Requires a prior successful Connect, since m_OpcSrv is dereferenced without a null
            // check; afterwards the client is back to not connected.
            this.m_OpcSrv = null;
        }

    }
}
