using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Baidu.VR;
using LitJson;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A clean world with SocketClient, VRX and SceneSwitch on one GameObject, as a lesson scene joins
/// them, and the notifications VRX hands its listeners. The classroom service is a listener of the
/// test on loopback.
/// </summary>
public class LessonScene : IDisposable
{
    protected readonly TcpListener service = new TcpListener(IPAddress.Loopback, 0);
    protected readonly List<string> notified = new List<string>();
    protected TcpClient peer;
    protected StreamReader fromLesson;

    public LessonScene()
    {
        EngineHost.Clear();
        EngineHost.SetBuildScenes("Lobby", "Workshop", "Lab");
        SocketClientSingleton.exitFlag = false;
        service.Start();
        SocketClientSingleton.port = ((IPEndPoint)service.LocalEndpoint).Port;
    }

    protected VRX Build<T>() where T : VRX
    {
        GameObject root = new GameObject("VRX");
        root.AddComponent<SocketClient>();
        VRX vrx = root.AddComponent<T>();
        root.AddComponent<SceneSwitch>();
        return Join(vrx);
    }

    /// <summary>The lesson scene as the example joins it, with the lock screen and pause handler.</summary>
    protected VRX BuildExample(string lesson = "")
    {
        Classroom.ClassroomSocketClient.lesson = lesson;
        return Join(Classroom.Program.BuildLesson());
    }

    VRX Join(VRX vrx)
    {
        vrx.AddListener((type, id) => notified.Add(type + " " + id));
        Frames(2);
        notified.Clear();
        return vrx;
    }

    protected static void Send(string action, string data)
    {
        SocketClient.Instance.ActionNotify(action, "", data);
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineHost.RunFrame();
    }

    /// <summary>Runs frames until the condition holds, for two seconds at most.</summary>
    protected static void FramesUntil(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++) { System.Threading.Thread.Sleep(10); Frames(1); }
    }

    /// <summary>Accepts the lesson's connection to the service and reads its connect line.</summary>
    protected void AcceptLesson()
    {
        peer = service.AcceptTcpClient();
        fromLesson = new StreamReader(peer.GetStream());
        Assert.Equal("connect", (string)JsonMapper.ToObject(fromLesson.ReadLine())["action"]);
    }

    protected void SendToLesson(string line)
    {
        new StreamWriter(peer.GetStream()) { AutoFlush = true }.WriteLine(line);
    }

    public void Dispose()
    {
        EngineHost.Clear();
        SocketClientSingleton.Instance.closeSocket();
        peer?.Dispose();
        service.Stop();
    }
}
