using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;

namespace Baidu.VR
{
    /// <summary>
    /// The client of the classroom service (the teacher's console). It connects over TCP, sends one
    /// connect line, then reads one JSON object a line, {"action": "...", "data": ...}, on a
    /// background thread and hands each to the callback. The service's host and port come from
    /// VRX_CLASSROOM_HOST and VRX_CLASSROOM_PORT (this machine, port 7710, by default).
    /// </summary>
    public class SocketClientSingleton
    {
        public static string host = Environment.GetEnvironmentVariable("VRX_CLASSROOM_HOST") ?? "127.0.0.1";
        public static int port = int.Parse(Environment.GetEnvironmentVariable("VRX_CLASSROOM_PORT") ?? "7710");

        /// <summary>
        /// Set when the service sends "exit"; SocketClient polls it on the main thread.
        /// </summary>
        public static volatile bool exitFlag = false;

        private static SocketClientSingleton mInstance;

        private TcpClient mClient;
        private StreamWriter mWriter;

        public static SocketClientSingleton Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new SocketClientSingleton();
                }
                return mInstance;
            }
        }

        public static bool IsInstanceValid
        {
            get { return mInstance != null; }
        }

        public void Start(string lessonName, Action<string, string, string> callback)
        {
            closeSocket();
            try
            {
                mClient = new TcpClient(host, port);
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("Classroom service at " + host + ":" + port + " not reached: " + e.Message);
                return;
            }
            NetworkStream stream = mClient.GetStream();
            mWriter = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            JsonData connect = new JsonData();
            connect["action"] = "connect";
            connect["lessonName"] = lessonName;
            reportStatus(connect.ToJson());

            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            new Thread(() => Read(reader, callback)) { IsBackground = true }.Start();
        }

        private void Read(StreamReader reader, Action<string, string, string> callback)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    JsonData message = JsonMapper.ToObject(line);
                    string action = (string)message["action"];
                    if (action == "exit")
                    {
                        exitFlag = true;
                        continue;
                    }
                    string data = "";
                    if (message.ContainsKey("data") && message["data"] != null)
                    {
                        data = message["data"].IsString ? (string)message["data"] : message["data"].ToJson();
                    }
                    callback(action, line, data);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is JsonException)
            {
                // Said only when the connection was not closed here.
                if (mClient != null)
                    Console.Error.WriteLine("Classroom service connection ended: " + e.Message);
            }
        }

        public void reportStatus(string json)
        {
            lock (this)
            {
                if (mWriter != null)
                {
                    mWriter.WriteLine(json);
                }
            }
        }

        public void closeSocket()
        {
            lock (this)
            {
                if (mClient != null)
                {
                    mClient.Close();
                    mClient = null;
                    mWriter = null;
                }
            }
        }
    }
}
