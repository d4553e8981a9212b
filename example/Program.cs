using System.Threading;
using CyleRa.Helper;
using CyleRa.Models;

// 连接 MES 的 MQTT 服务器，进站、上传 CTP/CTQ 采集项、出站
SendDateMQTT station = SendDateMQTT.Instance;
// 0 is the track-in action and 1 the track-out; the upload goes between them.
station.EnterandExitSendMessge(0);
station.CollectionSendMessge(new CPQCPTDate()
{
    CTP_PreWeighing_Value = "152.3",
    CTP_Filling_Value = "38.6",
    CTQ_PostWeighing_Value = "190.9",
});
station.EnterandExitSendMessge(1);

// 等待服务器回送已订阅主题的消息，写入 MQTT 日志
Thread.Sleep(1000);
