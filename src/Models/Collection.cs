/*
 * Forms one taglist entry: device_time plus the name-to-value map that carries the CPQCPTDate
 * readings.
 */
using System.Collections.Generic;

namespace CyleRa.Models
{
    /// <summary>
    /// 采集项
    /// </summary>
    public class Collection
    {
        public string device_time { get; set; }
        public Dictionary<string, string> collection_items { get; set; }
    }
}
