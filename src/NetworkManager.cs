/*
 * Carries a two-player match over TCP, acting as either the server or the client according to
 * isServer. Outgoing messages are sent through TcpServerNetwork or TcpClientNetwork with a "/"
 * terminator. Incoming text is parsed by Receive into label and value entries in receiveBuffer,
 * which other code reads. When isUseAI is set, Send and Disconnect do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using UnityEngine.SceneManagement;

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager instance;
    GameManager gameManager;

    /// <summary>
    /// One parsed message: the text before the colon, and the comma-separated values after it.
    /// </summary>
    public class ReceiveBuffer
    {
        public string label;
        public string[] value;
    }

    /// <summary>
    /// The host a client connects to when isServer is false.
    /// </summary>
    public string ipAddress {get;set;} = "fe80::d8a2:f3f0:f140:1086";

    // サーバー確認
    public bool isServer {get;set;}

    // 接続中
    public bool isConnecting{get;set;}

    IPHostEntry ipHostInfo;
    IPAddress myIPAddress;

    public List<ReceiveBuffer> receiveBuffer {get;set;} = new List<ReceiveBuffer>();

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }

        // Takes the first address that DNS returns for this machine; both the server bind and the
        // debug connection use it.
        ipHostInfo = Dns.GetHostEntry(Dns.GetHostName());
		myIPAddress  = ipHostInfo.AddressList[0];

        port = 55403;
    }

    // 自分のIPアドレス取得
    public IPAddress GetMyIPAddress()
    {
        return myIPAddress;
    }

    // ポート
    public int port {get;set;}

    // 空きポート
    private static int FindFreePort()
    {
        using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
        {
            socket.Bind(new IPEndPoint(IPAddress.Any, 0));
            return ((IPEndPoint)socket.LocalEndPoint)?.Port ?? -1;
        }
    }

    void Start()
    {
        gameManager = GameManager.instance;
    }
    
    void Update()
    {
    }

    //　デバック用接続
    public void DebugConnect()
    {
        Debug.LogWarning("デバック用の接続を使用しています。");
        TcpServerNetwork.StartServer(myIPAddress, port);
        TcpClientNetwork.StartClient(myIPAddress.ToString(), port);
    }

    // 接続
    public void Connect()
    {
        StartCoroutine(ConnectCoroutine());
    }

    /// <summary>
    /// Clears any earlier messages before starting the server or client, then yields one frame.
    /// </summary>
    IEnumerator ConnectCoroutine()
    {
        receiveBuffer = new List<ReceiveBuffer>();
        if (isServer)
        {
            TcpServerNetwork.StartServer(myIPAddress, port);
        }
        else
        {
            TcpClientNetwork.StartClient(ipAddress, port);
        }
        yield return null;
    }

    // 送信データ
    public void Send(string message)
    {
        if (gameManager.isUseAI)
        {
            return;
        }
        Debug.Log($"送信 : {message}");

        if (isServer)
        {
            TcpServerNetwork.WriteAsync(message + "/");
        }
        else
        {
            TcpClientNetwork.WriteAsync(message + "/");
        }
    }

    /// <summary>
    /// Joins one read's bytes to the text kept from earlier reads of the same connection (UTF-8,
    /// decoded across reads) and returns the whole messages, up to the last "/"; "Disconnect",
    /// sent with no "/", is returned once it is whole. The rest stays in received.
    /// </summary>
    public static string TakeMessages(System.Text.Decoder decoder, byte[] bytes, int length, ref string received)
    {
        char[] chars = new char[decoder.GetCharCount(bytes, 0, length)];
        decoder.GetChars(bytes, 0, length, chars, 0);
        received += new string(chars);
        string message = received.Substring(0, received.LastIndexOf('/') + 1);
        received = received.Substring(message.Length);
        if (received == "Disconnect")
        {
            message += received;
        }
        return message;
    }

    // 受信データ変換
    public void Receive(string message)
    {
        Debug.Log($"受信 : {message}");

        List<string> sortedMessage = new List<string>();
        foreach (string s in message.Split("/"))
        {
            if (s == "")
            {
                break;
            }
            sortedMessage.Add(s);
        }

        foreach (string str in sortedMessage)
        {
            var temp = str.Split(":");
            ReceiveBuffer receive = new ReceiveBuffer();
            receive.label = temp[0];
            receive.value = temp.Length > 1 ? temp[1].Split(",") : new string[0];

            receiveBuffer.Add(receive);
        }
    }

    // クライアントデータ取得
    public IPAddress GetClientData()
    {
        TcpClient client;
        if (isServer)
        {
            client = TcpServerNetwork.GetTcpClient();
        }
        else
        {
            client = TcpClientNetwork.GetTcpClient();
        }
        return ((System.Net.IPEndPoint)client.Client.RemoteEndPoint).Address;
    }

    // 接続完了
    public void ConnectionComplete()
    {
        if (SceneManager.GetActiveScene().name != "LobbyScene")
        {
            return;
        }

        LobbyManager.instance.ConnectionComplete();
    }

    // 切断
    public void Disconnect()
    {
        if (gameManager.isUseAI)
        {
            return;
        }

        if (isServer)
        {
            TcpServerNetwork.WriteAsync("Disconnect");
        }
        else
        {
            TcpClientNetwork.WriteAsync("Disconnect");
        }
        isConnecting = false;
    }
}
