/*
 * Builds JSON reports about a production device and publishes them to an MQTT broker through a
 * single shared HslCommunication client. Callers use the singleton Instance, whose constructor
 * connects at once. They then call EnterandExitSendMessge for track-in/track-out events or
 * CollectionSendMessge for measured process values. Each send reconnects if the link is down,
 * subscribes to the target topic, builds the payload and publishes it. Every failure is caught and
 * logged rather than thrown, so callers never see an exception from these paths.
 */
using HslCommunication;
using HslCommunication.MQTT;
using CyleRa.Models;
using Newtonsoft.Json;
using NPOI.OpenXmlFormats.Dml.Chart;
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Text;

namespace CyleRa.Helper
{
    /// <summary>
    /// Only one instance exists, because the constructor is private and Instance creates it lazily
    /// under a lock.
    /// </summary>
    public class SendDateMQTT
    {
        // 锁对象用于线程安全的单例实现
        private static readonly object _lock = new object();

        // 单例实例
        private static SendDateMQTT _instance;
        /// <summary>
        /// The one client shared by all sends; Connect replaces it, so it always refers to the most
        /// recently created connection.
        /// </summary>
        private HslCommunication.MQTT.MqttClient mqttClient =null;

        /// <summary>
        /// Uses double-checked locking: the outer null test skips the lock after creation, and the
        /// inner test stops two threads that both passed the outer test from building two
        /// instances. The first access blocks while the constructor connects to the broker.
        /// </summary>
        public static SendDateMQTT Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new SendDateMQTT();
                        }
                    }
                }
                return _instance;
            }
        }

        //本地测试
        public string MQTTServerAddress = "127.0.0.1";
        /// <summary>
        /// These identity fields are copied into every payload, so changing them after the first
        /// send changes all later messages.
        /// </summary>
        public int MQTTServerPort = 2883;
        public string ClientId = "602VIW01";
        /// <summary>
        /// Topic carries track-in/out events and Topic1 carries the collected CTP/CTQ values.
        /// </summary>
        public string Topic = "EVE/60J/TrackInOut/602VIW01";
        public string Topic1 = "EVE/60J/CTPCTQ/602VIW01";
        public string BU_id = "EVE8BU";
        public string District_id = "JM";
        public string Factory_id = "60J";
        public string Production_line_id = "MW-602";
        public string Work_center_id = "602VIE01";
        public string Device_name = "602VIW01";
        /// <summary>
        /// Set once when the instance is created; EnterandExitMessge overwrites it with the current
        /// time before each event is serialized.
        /// </summary>
        public string Action_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");


        // 私有构造函数防止外部实例化
        private SendDateMQTT()
        {
            // Connects during construction, so the client exists before any send method checks
            // IsConnected; a failed connect is only logged, and later sends retry.
            Connect(MQTTServerAddress, MQTTServerPort, "admin", "YOUR_MQTT_PASSWORD", ClientId);
        }
      
        /// <summary>
        /// Writes to FileName//&lt;today as yyyy-MM-dd&gt;//Mylog.txt, creating the dated folder
        /// first because StreamWriter cannot create missing directories. The true argument appends,
        /// so each call adds one timestamped line.
        /// </summary>
        public static void LogMessage(string Message, string FileName)
        {
            string directoryPath = FileName + "//" + DateTime.Now.ToString("yyyy-MM-dd");
            string filepath = FileName + "//" + DateTime.Now.ToString("yyyy-MM-dd") + "//Mylog.txt";
            if (!System.IO.Directory.Exists(directoryPath))
            {
                System.IO.Directory.CreateDirectory(directoryPath);
            }
            string logMessage = $"{DateTime.Now}: {Message}";
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(filepath, true))
            {
                writer.WriteLine(logMessage);
            }
        }
        
        /// <summary>
        /// Station 0 publishes action "0" and Station 1 publishes action "1". Any other value,
        /// including the default 3, only reconnects and subscribes without publishing anything.
        /// </summary>
        public void EnterandExitSendMessge(int Station = 3)
        {
            try
            {
                // Reconnecting here lets a send succeed after the broker dropped the link, since
                // Connect discards the old client and builds a new one.
                if(!mqttClient.IsConnected)
                {
                    Connect(MQTTServerAddress, MQTTServerPort, "admin", "YOUR_MQTT_PASSWORD", ClientId);
                }
                // Subscribing to the same topic before publishing means the broker can deliver the
                // message back to this client, where MqttClient_OnMqttMessageReceived logs it.
                SubscribeMessage(Topic);
                if (Station == 0)
                {
                    //进站
                    
                    PublishMessage(Topic, EnterandExitMessge("0"));
                }
                else if (Station == 1)
                {
                    //出站
                    PublishMessage(Topic, EnterandExitMessge("1"));
                }

            }
            catch (Exception ex)
            {
                LoggerHelp.WriteError("发送进出站数据错误，" + ex.Message, ex);
            }

        }

        /// <summary>
        /// Serializes the supplied measurements and publishes them on Topic1. If cPQCPTDate is
        /// null, CollectionMessge catches the failure and returns an empty string, which is still
        /// published.
        /// </summary>
        public void CollectionSendMessge(CPQCPTDate cPQCPTDate)
        {
            try
            {
                if (!mqttClient.IsConnected)
                {
                    Connect(MQTTServerAddress, MQTTServerPort, "admin", "YOUR_MQTT_PASSWORD", ClientId);
                }
                SubscribeMessage(Topic1);

                PublishMessage(Topic1, CollectionMessge(cPQCPTDate));
            }
            catch (Exception ex)
            {
                LoggerHelp.WriteError("发送采集项数据错误，" + ex.Message, ex);
            }
        }

        //连接
        public void Connect(string ip, int port, string name, string pwd,string clientId = "ClientId")
        {
            try
            {
                if (mqttClient != null)
                {
                    LoggerHelp.WriteMqtt("MQTT 服务器关闭失败");
                    mqttClient.ConnectClose();
                }
                mqttClient = new HslCommunication.MQTT.MqttClient(new MqttConnectionOptions()
                {
                    ClientId = clientId,
                    IpAddress = ip,
                    Port = port,
                    Credentials = new MqttCredential(name, pwd),
                });
                // The handler is attached before ConnectServer so that no message arriving right
                // after the connection is missed.
                mqttClient.OnMqttMessageReceived += MqttClient_OnMqttMessageReceived;
                
                OperateResult connect = mqttClient.ConnectServer();
                if (connect.IsSuccess)
                {
                    LoggerHelp.WriteMqtt("MQTT 连接服务器成功");
                }
                else
                {
                    LoggerHelp.WriteMqtt("MQTT 无法连接到服务器");
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.WriteError("MQTT 无法连接到服务器: " + ex.Message);
            }

        }
        // ---------------------------- 公共方法 ----------------------------
        // Public Methods
        /// <summary>
        /// 发送消息到指定的 MQTT 主题。
        /// Publishes a message to the specified MQTT topic.
        /// </summary>
        /// <param name="topic">目标主题 / Target topic</param>
        /// <param name="Message">消息内容 / Message content</param>
        public void PublishMessage(string topic, string Message)
        {
            try
            {
                // QoS AtMostOnce sends with no acknowledgement, so a message can be lost without
                // an error. Retain false means the broker does not keep the message for
                // subscribers that join later.
                OperateResult operateResult = mqttClient.PublishMessage(new MqttApplicationMessage
                {
                    Topic = topic,
                    QualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce,
                    Payload = Encoding.UTF8.GetBytes(Message),
                    Retain = false,
                });
                // A failed publish is reported through OperateResult rather than an exception; it
                // is only logged, and the caller gets no result.
                if (operateResult.IsSuccess)
                {
                    LoggerHelp.WriteMqtt("发送消息到主题 [" + topic + "]: " + Message);
                }
                else
                {
                    LoggerHelp.WriteMqtt("发送消息到主题 [" + topic + "] 失败: " + operateResult.Message);
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.WriteError("MQTT 无法连接到服务器: " + ex.Message);
            }

        }
        
        //订阅
        public void SubscribeMessage(string Topic)
        {
            try
            {
                // Called before every publish. The result is only logged, so a failed subscribe
                // never stops the publish that follows.
                OperateResult subscribe = mqttClient.SubscribeMessage(Topic);
                if (subscribe.IsSuccess)
                {
                    LoggerHelp.WriteMqtt("订阅成功[" + Topic + "]");
                }
                else
                {
                    LoggerHelp.WriteMqtt("订阅失败[" + Topic + "]");
                }
            }
            catch (Exception ex)
            {
                LoggerHelp.WriteError("订阅失败[" + ex.Message + "]");
            }
        }

        /// <summary>
        /// 当收到 MQTT 消息时触发的事件处理方法。
        /// Event handler triggered when an MQTT message is received.
        /// </summary>
        /// <param name="client">MQTT 客户端 / MQTT client</param>
        /// <param name="message">收到的消息 / Received message</param>
        private static void MqttClient_OnMqttMessageReceived(HslCommunication.MQTT.MqttClient client, MqttApplicationMessage message)
        {
            LoggerHelp.WriteMqtt("收到服务器信息[" + message.ToString() + "]");
        }

        /// <summary>
        /// The action string is passed through unchanged. Empty strings for production_processes_id
        /// and station_id are not null, so the Ignore setting still writes them into the JSON.
        /// </summary>
        public string EnterandExitMessge(string action)
        {
            string jsonString = string.Empty;
            try
            {
                // Refreshed here so each event carries the time its payload was built, not the
                // time the singleton was created.
                Action_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                EnterandExit enterandExit = new EnterandExit()
                {
                    bu_id = BU_id,
                    district_id = District_id,
                    factory_id = Factory_id,
                    production_line_id = Production_line_id,
                    production_processes_id = "",
                    work_center_id = Work_center_id,
                    station_id = "",
                    device_name = Device_name,
                    action = action,
                    action_time = Action_time
                };

                // 转换为 JSON 字符串
                jsonString = JsonConvert.SerializeObject(enterandExit, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore, // 忽略空值
                    Formatting = Formatting.None
                });
            }
            catch (Exception ex)
            {
                LoggerHelp.WriteError("方法：上传MQTTServer数据，上传失败: " + ex.Message, ex);
            }
            // Returns an empty string if serialization throws, and the caller publishes that
            // as-is.
            return jsonString;
        }

        /// <summary>
        /// Builds one taglist entry that maps fixed tag names to the matching string properties of
        /// cPQCPTDate, then serializes it compactly with null-valued properties omitted.
        /// </summary>
        public string CollectionMessge(CPQCPTDate cPQCPTDate)
        {
            string jsonString = string.Empty;
            try
            {
                // production_processes_id and station_id are sent as empty strings, matching the
                // enter/exit payload.
                CollectionUpload collectionUpload = new CollectionUpload()
                {
                    bu_id = BU_id,
                    district_id = District_id,
                    factory_id = Factory_id,
                    production_line_id = Production_line_id,
                    production_processes_id = "",
                    work_center_id = Work_center_id,
                    station_id = "",
                    device_name = Device_name,
                    taglist = new List<Collection>()
                    {
                            new Collection()
                            {
                                // device_time is the time the JSON is built, not a time taken from
                                // the measurement record.
                                device_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                collection_items = new Dictionary<string, string>
                                {
                                    { "CTP_PreWeighing_Value", cPQCPTDate.CTP_PreWeighing_Value },
                                    { "CTP_Liquid_Retention_Value", cPQCPTDate.CTP_Liquid_Retention_Value },
                                    { "CTP_Filling_Value", cPQCPTDate.CTP_Filling_Value },
                                    { "CTP_Liquid_Loss_Value", cPQCPTDate.CTP_Liquid_Loss_Value },
                                    { "CTP_Helium_Filling_Value", cPQCPTDate.CTP_Helium_Filling_Value },
                                    { "CTP_Belljar_Vacuum_Value", cPQCPTDate.CTP_Belljar_Vacuum_Value },
                                    { "CTP_Belljar_Vacuum_Time", cPQCPTDate.CTP_Belljar_Vacuum_Time },
                                    { "CTP_Belljar_HighPressure_Value", cPQCPTDate.CTP_Belljar_HighPressure_Value },
                                    { "CTP_Belljar_HighPressure_Time", cPQCPTDate.CTP_Belljar_HighPressure_Time },
                                    { "CTP_Belljar_Cycles_Number", cPQCPTDate.CTP_Belljar_Cycles_Number },
                                    { "CTP_Pre_Helium_Value", cPQCPTDate.CTP_Pre_Helium_Value },
                                    { "CTP_Post_Helium_Value", cPQCPTDate.CTP_Post_Helium_Value },
                                    { "CTP_Flat_Pressure", cPQCPTDate.CTP_Flat_Pressure },
                                    { "CTP_Cell_Thickness_Pressure", cPQCPTDate.CTP_Cell_Thickness_Pressure },
                                    { "CTQ_PostWeighing_Value", cPQCPTDate.CTQ_PostWeighing_Value },
                                    { "CTQ_Cell_Thickness", cPQCPTDate.CTQ_Cell_Thickness },
                                    { "CTQ_Finalpress_Rubber_Height", cPQCPTDate.CTQ_Finalpress_Rubber_Height },
                                    { "CTP_PreInjection_Pressure", cPQCPTDate.CTP_PreInjection_Pressure },
                                    { "CTQ_Electrolyte_Inventory", cPQCPTDate.CTQ_Electrolyte_Inventory },
                                    { "CTP_PreNailing_Stroke", cPQCPTDate.CTP_PreNailing_Stroke },
                                    { "CTP_PreHelium_Vacuum_Pressure", cPQCPTDate.CTP_PreHelium_Vacuum_Pressure },
                                    { "CTP_FinalNailing_Stroke", cPQCPTDate.CTP_FinalNailing_Stroke },
                                    { "CTQ_Finalpress_Rubber_Thickness", cPQCPTDate.CTQ_Finalpress_Rubber_Thickness }
                                }
                            }
                        }
                    };
                // 转换为 JSON 字符串
                jsonString = JsonConvert.SerializeObject(collectionUpload, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore, // 忽略空值
                    Formatting = Formatting.None
                });
            }
            catch (Exception ex)
            {
                // Any exception, such as a null cPQCPTDate, leaves jsonString empty, and that
                // empty string is returned.
                LoggerHelp.WriteError("生成Json数据失败: " + ex.Message, ex);
            }
            return jsonString;

        }
    }
}
