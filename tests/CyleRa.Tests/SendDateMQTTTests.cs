using System;
using System.Linq;
using CyleRa.Helper;
using CyleRa.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyleRa.Tests
{
    // SendDateMQTT 是单例：这些测试依次执行
    [Collection("SendDateMQTT")]
    public class SendDateMQTTTests
    {
        private readonly SendDateMQTT station = SendDateMQTT.Instance;

        [Fact]
        public void MessagesCarryTheStationIdsActionAndCollectionValues()
        {
            JObject track = JObject.Parse(station.EnterandExitMessge("0"));
            Assert.Equal("EVE8BU", (string)track["bu_id"]);
            Assert.Equal("60J", (string)track["factory_id"]);
            Assert.Equal("602VIW01", (string)track["device_name"]);
            Assert.Equal("0", (string)track["action"]);
            Assert.True(DateTime.TryParse((string)track["action_time"], out _));

            JObject upload = JObject.Parse(station.CollectionMessge(new CPQCPTDate()
            {
                CTP_PreWeighing_Value = "152.3",
                CTQ_Cell_Thickness = "5.81",
            }));
            Assert.Equal("MW-602", (string)upload["production_line_id"]);
            JToken items = upload["taglist"][0]["collection_items"];
            Assert.Equal(23, items.Count());
            Assert.Equal("152.3", (string)items["CTP_PreWeighing_Value"]);
            Assert.Equal("5.81", (string)items["CTQ_Cell_Thickness"]);
        }
    }
}
