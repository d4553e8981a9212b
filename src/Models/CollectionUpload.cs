/*
 * Serves as the collection-upload payload: the station's hierarchy ids and device name, followed
 * by taglist. The lower-case property names become the JSON keys the tests read, such as
 * production_line_id and taglist[0].collection_items.
 */
using System.Collections.Generic;

namespace CyleRa.Models
{
    /// <summary>
    /// 采集项上传数据
    /// </summary>
    public class CollectionUpload
    {
        public string bu_id { get; set; }
        public string district_id { get; set; }
        public string factory_id { get; set; }
        public string production_line_id { get; set; }
        public string production_processes_id { get; set; }
        public string work_center_id { get; set; }
        public string station_id { get; set; }
        public string device_name { get; set; }
        public List<Collection> taglist { get; set; }
    }
}
