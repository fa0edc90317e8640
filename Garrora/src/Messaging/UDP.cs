/*
 * Sends and receives short ASCII text messages over UDP. MessageClient puts a random integer token
 * and "|" before each message and sends it as one datagram. MessageServer.Listen() creates the
 * socket, then binds it to the first IPv4 address of the host that is neither loopback nor
 * link-local. It then loops, receiving up to 256 bytes per datagram, removing the token, and
 * passing the text and sender endpoint to OnReceivedMessage. A token seen again within five
 * seconds is dropped. RequestStop sets the stop flag and closes the socket to end the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Linq;

namespace Garrora.Messaging
{
	public class UDP
	{
		public UDP()
		{
		}

		public enum MessageType
		{
			MessageForUser,
			ObjectUpdated
		}

		public struct MessageInfo
		{
			public MessageType messageType;
			public Type objectType;
			public int ID;
			public string message;
		}

		public class SocketExceptionEventArgs : EventArgs
		{
			public SocketException Ex;

			public SocketExceptionEventArgs(SocketException ex)
			{
				Ex = ex;
			}
		}

		public class MessageServer
		{
			public delegate void ReceivedMessage(string s, string senderAddress);
			public ReceivedMessage OnReceivedMessage = null;

			int _port;
			public int Port { get { return _port; } }
			Socket soUdp = null;
			bool threadStopRequested = false;

			private class Token
			{
				public int TokenValue { get; set; }
				public DateTime ArrivalTime { get; set; }
			}

			private EventHandler<SocketExceptionEventArgs> _SocketException;
			public event EventHandler<SocketExceptionEventArgs> SocketException
			{
				// Removing the handler before adding it keeps any one handler from being
				// registered twice.
				add { _SocketException -= value; _SocketException += value; }
				remove { _SocketException -= value; }
			}

			public MessageServer() : this(1234)
			{
			}

			public MessageServer(int port)
			{
				_port = port;
			}

			/// <summary>
			/// Splits at the first "|": for "42|hi" it returns "42" and leaves message as "hi";
			/// with no "|" it returns the whole text and empties message.
			/// </summary>
			public string ReadUDPParam(ref string message)
			{
				string param = "";

				if (message.Contains("|"))
				{
					int index = message.IndexOf("|");
					param = message.Substring(0, index);
					message = message.Substring(index + 1, message.Length - 1 - index);
				}
				else
				{
					param = message;
					message = "";
				}

				return param;
			}

			public void RequestStop()
			{
				threadStopRequested = true;

				if (soUdp != null)
					soUdp.Close();
			}

			public void Listen(IPAddress IPv4)
			{
				try
				{
					List<Token> tokens = new List<Token>();

					IPEndPoint iep = new IPEndPoint(IPv4, _port);

					soUdp.Bind(iep);

					while (threadStopRequested == false)
					{
						// A datagram longer than 256 bytes raises a MessageSize error, which the
						// catch below skips; any other socket error leaves the loop through the
						// outer catch.
						byte[] buffer = new byte[256];

						EndPoint ep = new IPEndPoint(IPv4, _port);
						try
						{
							soUdp.ReceiveFrom(buffer, ref ep);
						}
						catch (SocketException ex)
						{
							if (ex.SocketErrorCode != SocketError.MessageSize)
								throw;
							continue;
						}

						// All 256 bytes are decoded, so unused bytes become "\0" characters in s.
						string s = Encoding.ASCII.GetString(buffer);

						// Stale tokens are purged before lookup, so a token counts as a repeat
						// only within five seconds of its first arrival.
						tokens.RemoveAll(o => (DateTime.Now - o.ArrivalTime).TotalSeconds > 5);

						if (OnReceivedMessage != null)
						{
							if (s.Contains("|"))
							{
								string param = ReadUDPParam(ref s);

								//will contain a null delimiter which we don't want to pass through
								s = s.Replace("\0", String.Empty);

								int tokenInt = 0;
								// A numeric prefix is treated as a token for repeat checks; a
								// non-numeric prefix is still stripped and the text passed on.
								if (int.TryParse(param, out tokenInt))
								{
									Token token = tokens.Find(o => o.TokenValue == tokenInt);

									// If the token is already in the list, the message is dropped
									// without a callback.
									if (token == null)
									{
										Token newToken = new Token();
										newToken.ArrivalTime = DateTime.Now;
										newToken.TokenValue = tokenInt;

										tokens.Add(newToken);

										OnReceivedMessage(s, ep.ToString());
									}
								}
								else
								{
									OnReceivedMessage(s, ep.ToString());
								}
							}
							else
							{
								OnReceivedMessage(s, ep.ToString());
							}
						}
					}
				}
				catch (SocketException)
				{
				}
			}

			public void Listen()
			{
				soUdp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

				IPHostEntry IPv4;

				try
				{
					IPv4 = Dns.GetHostEntry(Dns.GetHostName());
				}
				catch (Exception ex)
				{
					throw ex;
				}

				List<IPAddress> addresses = new List<IPAddress>();

				//169.254.x.x addresses are link-local and are skipped
				Int32 minValue = BitConverter.ToInt32(Enumerable.Reverse(IPAddress.Parse("169.254.0.0").GetAddressBytes()).ToArray(), 0);
				Int32 maxValue = BitConverter.ToInt32(Enumerable.Reverse(IPAddress.Parse("169.254.255.255").GetAddressBytes()).ToArray(), 0);

				foreach (IPAddress IPaddr in IPv4.AddressList)
				{
					if (IPaddr.AddressFamily == AddressFamily.InterNetwork)
					{
						Int32 addr = BitConverter.ToInt32(Enumerable.Reverse(IPaddr.GetAddressBytes()).ToArray(), 0);

						if (addr >= minValue && addr <= maxValue)
						{
							//skip
						}
						else
						{
							if (!IPaddr.Equals(IPAddress.Parse("127.0.0.1")))
							{
								addresses.Add(IPaddr);
							}
						}
					}
				}

				// With no usable address, the method returns with the socket created but never
				// bound.
				if (addresses.Count == 0)
				{
					return;
				}

				Listen(addresses[0]);
			}
		}

		//used to send messages to listening servers
		public class MessageClient
		{
			int _port;

			public MessageClient() : this(1234)
			{
			}

			public MessageClient(int port)
			{
				_port = port;
			}

			public void Send(string serverName, string textToSend)
			{
				try
				{
					//preface the message with an integer
					Random rndGen;
					rndGen = new Random(DateTime.Now.Millisecond);
					// The token is between 0 and 999998.
					int tokenId = rndGen.Next(999999);

					textToSend = tokenId.ToString() + "|" + textToSend;

					UdpClient client = new UdpClient(serverName, _port);
					Byte[] sendBytes = new Byte[256];
					// The 256-byte array is replaced here, so the datagram is exactly as long as
					// the encoded text.
					sendBytes = Encoding.ASCII.GetBytes(textToSend.ToCharArray());
					client.Send(sendBytes, sendBytes.Length);
					client.Close();
				}
				catch (Exception)
				{
					//delivery failures are ignored
				}
			}
		}
	}
}
