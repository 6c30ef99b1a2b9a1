/*
 * Bundles one device with a list of command strings and a list of their boolean results, set
 * through the constructor and read back through getters.
 */
using System.Collections.Generic;


namespace DiscoveryTool
{
    class DetailedResult
    {
        iAPIDevice device = new iAPIDevice();
        List<string> iAPI_CMDList = new List<string>();
        List<bool> iAPI_CMDResultList = new List<bool>();

        public DetailedResult()
        {

        }
        
        /// <summary>
        /// Keeps the caller's lists by reference, so the caller's later changes show through the
        /// getters.
        /// </summary>
        public DetailedResult(List<string> pIAPI_CMDList, List<bool> pIAPI_CMDResultList, iAPIDevice dev)
        {
            this.iAPI_CMDList = pIAPI_CMDList;
            this.iAPI_CMDResultList = pIAPI_CMDResultList;
            this.device = dev;
        }



        public iAPIDevice GetIAPIDevice()
        {
            return this.device;
        }

        public List<string> GetiAPICMDList()
        {
            return this.iAPI_CMDList;
        }

        public List<bool> GetiAPICMDResultList()
        {
            return this.iAPI_CMDResultList;
        }
    }
}
