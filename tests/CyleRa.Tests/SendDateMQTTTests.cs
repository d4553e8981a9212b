/*
 * Drives the SendDateMQTT singleton against an in-process MQTTnet broker bound to loopback on the
 * singleton's own port, then inspects what arrives. Broker records every publish with its client
 * id, topic and text. WaitFor polls a condition every 50 ms and fails after 10 s. Each networked
 * test starts a broker first and then calls Reconnect, so the station's client connects to that
 * broker. The collection attribute keeps these tests from running in parallel, since they share
 * the station and the port.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CyleRa.Helper;
using CyleRa.Models;
using MQTTnet;
using MQTTnet.Server;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyleRa.Tests
{
    // SendDateMQTT 是单例，测试的服务器占用它的端口：这些测试依次执行
    [Collection("SendDateMQTT")]
    public class SendDateMQTTTests
    {
        /// <summary>
        /// Instance is process-wide, so connection state carries over from one test to the next,
        /// which is why every networked test reconnects before sending.
        /// </summary>
        private readonly SendDateMQTT station = SendDateMQTT.Instance;

        // 进程内 MQTT 服务器，记下每条发布的客户端、主题和内容
        private sealed class Broker : IAsyncDisposable
        {
            /// <summary>
            /// The interceptor fills this queue from server threads while the test reads it, hence
            /// a concurrent queue; enqueue order is the arrival order that the ordering test
            /// asserts.
            /// </summary>
            public readonly ConcurrentQueue<(string ClientId, string Topic, string Payload)> Published = new();
            private MqttServer server;

            public async Task<Broker> Start()
            {
                server = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder()
                    .WithDefaultEndpoint()
                    .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
                    .WithDefaultEndpointPort(SendDateMQTT.Instance.MQTTServerPort)
                    .Build());
                // Interception fires for each incoming publish whether or not anyone has
                // subscribed, so nothing needs to listen on the station's topics.
                server.InterceptingPublishAsync += e =>
                {
                    Published.Enqueue((e.ClientId, e.ApplicationMessage.Topic, e.ApplicationMessage.ConvertPayloadToString()));
                    return Task.CompletedTask;
                };
                await server.StartAsync();
                return this;
            }

            public async ValueTask DisposeAsync()
            {
                await server.StopAsync();
                server.Dispose();
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Asserting inside the loop turns a hang into a "timed out" failure once 10000 ms
                // have passed.
                Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Reusing the station's own address, port and ClientId means the broker sees client id
        /// 602VIW01, which the tests assert.
        /// </summary>
        private void Reconnect() =>
            station.Connect(station.MQTTServerAddress, station.MQTTServerPort, "admin", "YOUR_MQTT_PASSWORD", station.ClientId);

        [Fact]
        public void MessagesCarryTheStationIdsActionAndCollectionValues()
        {
            // No broker is started here; the test only parses the JSON that the Messge methods
            // return.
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
            // 23 is the number of CPQCPTDate properties: all of them appear as keys even though
            // only two are set here.
            Assert.Equal(23, items.Count());
            Assert.Equal("152.3", (string)items["CTP_PreWeighing_Value"]);
            Assert.Equal("5.81", (string)items["CTQ_Cell_Thickness"]);
        }

        [Fact]
        public async Task TrackInCollectionAndTrackOutArriveInOrderFromTheStation()
        {
            await using Broker broker = await new Broker().Start();
            Reconnect();
            station.EnterandExitSendMessge(0);
            station.CollectionSendMessge(new CPQCPTDate() { CTP_Filling_Value = "38.6" });
            station.EnterandExitSendMessge(1);
            // Action 3 is sent, yet the expected topics hold only three station messages, so the
            // test expects action 3 to publish nothing.
            station.EnterandExitSendMessge(3);
            // EVE/end goes out last as a sentinel: once the broker has it, the earlier publishes
            // from the same connection have been intercepted, and the order check can run.
            station.PublishMessage("EVE/end", "end");

            WaitFor(() => broker.Published.Any(m => m.Topic == "EVE/end"));
            var sent = broker.Published.ToArray();
            // Track messages are expected on Topic and the collection upload on Topic1.
            Assert.Equal(new[] { station.Topic, station.Topic1, station.Topic, "EVE/end" }, sent.Select(m => m.Topic));
            Assert.All(sent, m => Assert.Equal("602VIW01", m.ClientId));
            Assert.Equal("0", (string)JObject.Parse(sent[0].Payload)["action"]);
            Assert.Equal("38.6", (string)JObject.Parse(sent[1].Payload)["taglist"][0]["collection_items"]["CTP_Filling_Value"]);
            Assert.Equal("1", (string)JObject.Parse(sent[2].Payload)["action"]);
        }

        [Fact]
        public async Task AFailedSendIsLoggedAndTheNextOneReconnects()
        {
            await using Broker broker = await new Broker().Start();
            Reconnect();
            // Stopping the broker under a connected client makes the following sends fail.
            await broker.DisposeAsync();
            // mark is the log length before the failures, so only text written from here on is
            // searched.
            int mark = LoggerHelpTests.Read("logmqtt").Length;
            WaitFor(() =>
            {
                // Sending inside the condition keeps retrying until the log shows both the
                // connection failure and the failed publish on Topic.
                station.EnterandExitSendMessge(0);
                string log = LoggerHelpTests.Read("logmqtt").Substring(mark);
                return log.Contains("MQTT 无法连接到服务器") && log.Contains("[" + station.Topic + "] 失败: ");
            });

            // The broker restarts on the same port and Reconnect is not called again, so the next
            // send is expected to reconnect by itself.
            await broker.Start();
            station.EnterandExitSendMessge(1);
            WaitFor(() => broker.Published.Any(m => m.Topic == station.Topic && m.ClientId == "602VIW01"
                && (string)JObject.Parse(m.Payload)["action"] == "1"));
        }

        [Fact]
        public async Task AMessageOnASubscribedTopicIsLogged()
        {
            await using Broker broker = await new Broker().Start();
            Reconnect();
            station.SubscribeMessage(station.Topic1);

            string payload = "MES " + Guid.NewGuid();
            using IMqttClient mes = new MqttClientFactory().CreateMqttClient();
            await mes.ConnectAsync(new MqttClientOptionsBuilder()
                .WithTcpServer(station.MQTTServerAddress, station.MQTTServerPort).WithClientId("MES").Build());
            await mes.PublishStringAsync(station.Topic1, payload);
            // Splitting on \n requires the 收到服务器信息[ prefix and the payload to appear on the same
            // log line.
            WaitFor(() => LoggerHelpTests.Read("logmqtt").Split('\n').Any(l => l.Contains("收到服务器信息[") && l.Contains(payload)));
        }
    }
}
