using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MessagePack;
using MessagePack.Resolvers;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

public class ConnectionTests
{
	// Stands in for a Colyseus server: records each binary message.
	public class Recorder : WebSocketBehavior
	{
		public static readonly List<byte[]> received = new List<byte[]>();

		protected override void OnMessage(MessageEventArgs e)
		{
			lock (received)
			{
				received.Add(e.RawData);
			}
		}
	}

	static object[] Decode(byte[] bytes)
	{
		return MessagePackSerializer.Deserialize<object[]>(bytes, ContractlessStandardResolver.Options);
	}

	[Fact]
	public void SendsWaitForTheOpenSocketAndArriveInOrder()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		WebSocketServer server = new WebSocketServer("ws://127.0.0.1:" + port);
		server.AddWebSocketService<Recorder>("/");
		server.Start();
		try
		{
			Colyseus.Connection connection = new Colyseus.Connection(new Uri("ws://127.0.0.1:" + port + "/"));
			connection.Send(new object[] { 10, "a" });
			connection.Send(new object[] { 13 });
			Assert.False(connection.IsOpen);

			connection.Connect();
			Assert.True(connection.IsOpen);
			connection.Send(new object[] { 1, true });

			for (int i = 0; i < 100 && Recorder.received.Count < 3; i++)
			{
				Thread.Sleep(20);
			}
			lock (Recorder.received)
			{
				Assert.Equal(new object[] { 10, "a" }, Decode(Recorder.received[0]));
				Assert.Equal(new object[] { 13 }, Decode(Recorder.received[1]));
				Assert.Equal(new object[] { 1, true }, Decode(Recorder.received[2]));
			}
			connection.Close();
		}
		finally
		{
			server.Stop();
		}
	}
}
