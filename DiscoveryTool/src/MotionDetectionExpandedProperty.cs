/*
 * Keeps an IP address with a growing list of boolean command results and hands them out one per
 * call in a repeating cycle. The constructor seeds the first result, and AddCMDResultList appends
 * more.
 */
using System.Collections.Generic;
using System.Linq;

namespace DiscoveryTool
{
    class MotionDetectionExpandedProperty
    {
        private string m_IPAddress;
        List<bool> m_CMDResultList = new List<bool>();
        /// <summary>
        /// Position of the next result to return; starts at 0.
        /// </summary>
        private int index;

        public MotionDetectionExpandedProperty(string ipAddress, bool result)
        {
            m_IPAddress = ipAddress;
            m_CMDResultList.Add(result);
        }

        public string GetIPAddress()
        {
            return m_IPAddress;
        }

        public bool GetCMDResultList()
        {
            bool output = m_CMDResultList.ElementAt(index);
            // With three results, calls return items 0, 1 and 2, then index wraps back to 0.
            if (index == m_CMDResultList.Count - 1)
            {
                index = 0;
                return output;
            }
            else
            {
                index++;
                return output;
            }
        }

        public void AddCMDResultList(bool result)
        {
            m_CMDResultList.Add(result);
        }
    }
}
