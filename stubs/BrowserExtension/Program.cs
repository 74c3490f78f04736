// Stand-in for the browser extension: sends one JSON message (the fields of the socket
// plug-in's BrowserMessage), given as the first argument, to the plug-in's WebSocket.
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

var uri = new Uri(args.Length > 1 ? args[1] : "ws://127.0.0.1:51231/");
using var socket = new ClientWebSocket();
socket.ConnectAsync(uri, CancellationToken.None).Wait();
// On .NET Core the plug-in's WebSocket library drops a connection whose first message comes while it opens.
Thread.Sleep(200);
socket.SendAsync(Encoding.UTF8.GetBytes(args[0]), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
// A browser keeps its socket open; the plug-in drops a message that arrives as the socket closes.
Thread.Sleep(500);
socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "sent", CancellationToken.None).Wait();
Console.WriteLine("sent");
