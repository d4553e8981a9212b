/*
 * Serves as the track-in and track-out payload: the same station ids as CollectionUpload plus
 * action and action_time. The tests expect action "0" for entry and "1" for exit, with action_time
 * parseable as a date.
 */
namespace CyleRa.Models
{
    /// <summary>
    /// 进出站数据
    /// </summary>
    public class EnterandExit
    {
        public string bu_id { get; set; }
        public string district_id { get; set; }
        public string factory_id { get; set; }
        public string production_line_id { get; set; }
        public string production_processes_id { get; set; }
        public string work_center_id { get; set; }
        public string station_id { get; set; }
        public string device_name { get; set; }
        public string action { get; set; }
        public string action_time { get; set; }
    }
}
