/*
 * Holds one cell's CTP/CTQ readings as strings, so a value such as "152.3" travels exactly as
 * written and is never parsed. The tests show that CollectionMessge turns this object into the
 * collection_items map of a collection upload, with one entry per property and the property name
 * as its key. That gives 23 keys, and properties left unset still appear.
 */
namespace CyleRa.Models
{
    /// <summary>
    /// CTP/CTQ 采集项数据
    /// </summary>
    public class CPQCPTDate
    {
        /// <summary>
        /// The property names are used verbatim as JSON keys, and the tests read
        /// items["CTP_PreWeighing_Value"] and items["CTQ_Cell_Thickness"], so renaming a property
        /// changes the key that MES receives.
        /// </summary>
        public string CTP_PreWeighing_Value { get; set; }
        public string CTP_Liquid_Retention_Value { get; set; }
        public string CTP_Filling_Value { get; set; }
        public string CTP_Liquid_Loss_Value { get; set; }
        public string CTP_Helium_Filling_Value { get; set; }
        public string CTP_Belljar_Vacuum_Value { get; set; }
        public string CTP_Belljar_Vacuum_Time { get; set; }
        public string CTP_Belljar_HighPressure_Value { get; set; }
        public string CTP_Belljar_HighPressure_Time { get; set; }
        public string CTP_Belljar_Cycles_Number { get; set; }
        public string CTP_Pre_Helium_Value { get; set; }
        public string CTP_Post_Helium_Value { get; set; }
        public string CTP_Flat_Pressure { get; set; }
        public string CTP_Cell_Thickness_Pressure { get; set; }
        public string CTQ_PostWeighing_Value { get; set; }
        public string CTQ_Cell_Thickness { get; set; }
        public string CTQ_Finalpress_Rubber_Height { get; set; }
        public string CTP_PreInjection_Pressure { get; set; }
        public string CTQ_Electrolyte_Inventory { get; set; }
        public string CTP_PreNailing_Stroke { get; set; }
        public string CTP_PreHelium_Vacuum_Pressure { get; set; }
        public string CTP_FinalNailing_Stroke { get; set; }
        public string CTQ_Finalpress_Rubber_Thickness { get; set; }
    }
}
