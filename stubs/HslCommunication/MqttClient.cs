// Stand-in for HslCommunication.MQTT (not served by NuGet here): only what CyleRa calls,
// handing the MQTT work on to MQTTnet, synchronously over its async calls.
using System;
using System.Buffers;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MQTTnet;

namespace HslCommunication.MQTT
{
    /// <summary>
    /// Only level 0 is declared in this stub, whereas HslCommunication's enum also has
    /// at-least-once and exactly-once levels.
    /// </summary>
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
    }

    public class MqttCredential
    {
        public MqttCredential(string name, string pwd)
        {
            UserName = name;
            Password = pwd;
        }

        public string UserName { get; }

        public string Password { get; }
    }

    public class MqttConnectionOptions
    {
        public string ClientId { get; set; }

        public string IpAddress { get; set; }

        public int Port { get; set; }

        public MqttCredential Credentials { get; set; }
    }

    public class MqttApplicationMessage
    {
        public string Topic { get; set; }

        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }

        public byte[] Payload { get; set; }

        public bool Retain { get; set; }

        public override string ToString() => Topic + ": " + Encoding.UTF8.GetString(Payload);
    }

    public class MqttClient
    {
        private readonly MqttConnectionOptions options;
        private readonly IMqttClient client = new MqttClientFactory().CreateMqttClient();

        public MqttClient(MqttConnectionOptions options)
        {
            this.options = options;
            client.ApplicationMessageReceivedAsync += e =>
            {
                OnMqttMessageReceived?.Invoke(this, new MqttApplicationMessage
                {
                    Topic = e.ApplicationMessage.Topic,
                    Payload = e.ApplicationMessage.Payload.ToArray(),
                });
                return Task.CompletedTask;
            };
        }

        /// <summary>
        /// 收到订阅主题的消息时触发
        /// </summary>
        public event Action<MqttClient, MqttApplicationMessage> OnMqttMessageReceived;

        public bool IsConnected => client.IsConnected;

        public OperateResult ConnectServer() => OperateResult.From(() =>
        {
            client.ConnectAsync(new MqttClientOptionsBuilder()
                .WithTcpServer(options.IpAddress, options.Port)
                .WithClientId(options.ClientId)
                .WithCredentials(options.Credentials.UserName, options.Credentials.Password)
                .Build()).GetAwaiter().GetResult();
        });

        public OperateResult ConnectClose() => OperateResult.From(() =>
        {
            if (client.IsConnected)
            {
                client.DisconnectAsync().GetAwaiter().GetResult();
            }
        });

        public OperateResult PublishMessage(MqttApplicationMessage message) => OperateResult.From(() =>
        {
            var result = client.PublishAsync(new MqttApplicationMessageBuilder()
                .WithTopic(message.Topic)
                .WithQualityOfServiceLevel((MQTTnet.Protocol.MqttQualityOfServiceLevel)message.QualityOfServiceLevel)
                .WithPayload(message.Payload)
                .WithRetainFlag(message.Retain)
                .Build()).GetAwaiter().GetResult();
            if (!result.IsSuccess)
            {
                throw new InvalidOperationException(result.ReasonString ?? result.ReasonCode.ToString());
            }
        });

        public OperateResult SubscribeMessage(string topic) => OperateResult.From(() =>
        {
            var result = client.SubscribeAsync(topic).GetAwaiter().GetResult();
            var refused = result.Items.FirstOrDefault(i => i.ResultCode > MqttClientSubscribeResultCode.GrantedQoS2);
            if (refused != null)
            {
                throw new InvalidOperationException(refused.ResultCode.ToString());
            }
        });
    }
}
