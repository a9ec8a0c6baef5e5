// Stand-in for the Colyseus client's WebSocket (Colyseus.WebSocket): not Colyseus's code, a small
// client that hands the work on to WebSocketSharp.
using System;

namespace Colyseus
{
	public class WebSocket
	{
		readonly WebSocketSharp.WebSocket socket;

		public event EventHandler OnOpen;
		public event EventHandler OnClose;

		public WebSocket(Uri url)
		{
			socket = new WebSocketSharp.WebSocket(url.ToString());
			socket.OnOpen += (sender, e) => OnOpen?.Invoke(this, e);
			socket.OnClose += (sender, e) => OnClose?.Invoke(this, e);
		}

		/// <summary>
		/// Returns once the socket is open or has failed to open.
		/// </summary>
		public void Connect()
		{
			socket.Connect();
		}

		public void Close()
		{
			socket.Close();
		}

		public void Send(byte[] buffer)
		{
			socket.Send(buffer);
		}
	}
}
