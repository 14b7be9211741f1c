// A plain stand-in for the teacher's classroom console, not the real one. It listens on this
// machine at VRX_CLASSROOM_PORT (7710 by default), the setting the lesson's SocketClientSingleton
// uses, prints every line a client sends (the connect line, the reports) and sends each line typed
// on its input, `<action> <json or text>`, to every connected client as one message line
// {"action":...,"data":...}. The data starts at the first '{', '[' or '"': a JSON object or
// array, or text in quotes (e.g. `set volume {"volume":30}`, `extra data "some text"`, `reset angle`, `exit`).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;

public static class Program
{
    static readonly List<StreamWriter> clients = new List<StreamWriter>();

    static void Main()
    {
        int port = int.Parse(Environment.GetEnvironmentVariable("VRX_CLASSROOM_PORT") ?? "7710");
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("Classroom console on 127.0.0.1:" + port + "; type <action> <json or text>");
        new Thread(() => Accept(listener)) { IsBackground = true }.Start();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "")
                continue;
            int start = line.IndexOfAny(new[] { '{', '[', '"' });
            string action = start < 0 ? line : line.Substring(0, start).Trim();
            JsonData message = new JsonData();
            message["action"] = action;
            if (start >= 0 && line[start] == '"')
            {
                message["data"] = line.Substring(start).Trim('"');
            }
            else if (start >= 0)
            {
                try
                {
                    message["data"] = JsonMapper.ToObject(line.Substring(start));
                }
                catch (JsonException e)
                {
                    Console.WriteLine("not sent, the data is not JSON: " + e.Message);
                    continue;
                }
            }
            lock (clients)
            {
                foreach (StreamWriter client in clients)
                    client.WriteLine(message.ToJson());
                Console.WriteLine("sent to " + clients.Count + " client(s): " + message.ToJson());
            }
        }
        listener.Stop();
    }

    static void Accept(TcpListener listener)
    {
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            NetworkStream stream = client.GetStream();
            StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            lock (clients)
                clients.Add(writer);
            new Thread(() => Read(new StreamReader(stream, Encoding.UTF8), writer)) { IsBackground = true }.Start();
        }
    }

    static void Read(StreamReader reader, StreamWriter writer)
    {
        try
        {
            string line;
            while ((line = reader.ReadLine()) != null)
                Console.WriteLine("client: " + line);
        }
        catch (IOException)
        {
        }
        lock (clients)
            clients.Remove(writer);
        Console.WriteLine("client left");
    }
}
