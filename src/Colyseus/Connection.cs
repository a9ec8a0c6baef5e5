/*
 * Wraps a WebSocket so callers can send object arrays as MsgPack bytes even before the socket
 * opens. Sends made while closed are queued and flushed in order when the open event fires, and
 * the close event marks the connection closed again. The remaining types are plain carriers for
 * event payloads, numeric message codes and a room listing entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Colyseus
{
	public class Connection : WebSocket
	{
		public Uri uri;
		public bool IsOpen;

		/// <summary>
		/// Serialized payloads waiting for the socket to open; Send fills it while IsOpen is false
		/// and _OnOpen drains it oldest first.
		/// </summary>
		protected Queue<byte[]> _enqueuedCalls = new Queue<byte[]>();

		public Connection (Uri uri)
			: base (uri)
		{
			this.uri = uri;

			// Both handlers are wired at construction, so IsOpen follows the base socket's open
			// and close events from the start.
			this.OnOpen += _OnOpen;
			this.OnClose += _OnClose;
		}

		/// <summary>
		/// Serializes the whole array into one MsgPack byte array, then either queues it or sends
		/// it at once depending on IsOpen.
		/// </summary>
		public void Send(object[] data)
		{
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			GameDevWare.Serialization.MsgPack.Serialize (data, stream);

			var bytes = stream.ToArray();

			if (!this.IsOpen) {
				_enqueuedCalls.Enqueue(bytes);

			} else {
				base.Send (bytes);
			}
		}

		protected void _OnOpen(object sender, EventArgs e)
		{
			this.IsOpen = true;

			// Queued messages leave in the order Send was called; after the flush the queue is
			// empty.
			if (this._enqueuedCalls.Count > 0) {
				do {
					base.Send(this._enqueuedCalls.Dequeue());

				} while (this._enqueuedCalls.Count > 0);
			}
		}

		protected void _OnClose(object sender, EventArgs e)
		{
			this.IsOpen = false;
		}
	}

	public class ErrorEventArgs : EventArgs
	{
		public string message;

		public ErrorEventArgs(string message)
		{
			this.message = message;
		}
	}

	public class MessageEventArgs : EventArgs
	{
		public object message;

		public MessageEventArgs(object message)
		{
			this.message = message;
		}
	}

	public class RoomUpdateEventArgs : EventArgs
	{
		public GameDevWare.Serialization.IndexedDictionary<string, object> state;
        public bool isFirstState;

        /// <summary>
        /// isFirstState defaults to false, so only a caller that passes true marks the initial full
        /// state.
        /// </summary>
        public RoomUpdateEventArgs(GameDevWare.Serialization.IndexedDictionary<string, object> state, bool isFirstState = false)
		{
			this.state = state;
            this.isFirstState = isFirstState;
		}
	}

	public class Protocol
	{
		/// <summary>
		/// Message codes fall into ranges: user identity (1), room traffic (10 to 15), room listing
		/// (20) and errors (50).
		/// </summary>
		public static int USER_ID = 1;

		public static int JOIN_ROOM = 10;
		public static int JOIN_ERROR = 11;
		public static int LEAVE_ROOM = 12;
		public static int ROOM_DATA = 13;
		public static int ROOM_STATE = 14;
		public static int ROOM_STATE_PATCH = 15;

		public static int ROOM_LIST = 20;

		public static int BAD_REQUEST = 50;
	}

	public class RoomAvailable
	{
		public string roomId { get; set; }
		public UInt32 clients { get; set; }
		public UInt32 maxClients { get; set; }
		public object metadata { get; set; }
	}
}
