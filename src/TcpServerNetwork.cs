/*
 * Hosts a match by listening on the given address and port for one TCP peer. It then runs the same
 * receive loop as the client side, on a thread-pool task. StartServer returns once it listens and
 * the task is queued. The static listener, client and stream are replaced on every start and shared
 * with WriteAsync.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class TcpServerNetwork
{
    private static TcpListener listener = null;
    private static TcpClient client = null;
    private static NetworkStream stream = null;

    public static TcpClient GetTcpClient()
    {
        return client;
    }

    public static void StartServer(IPAddress ipAddress,int port)
    {
        //接続中なら新規に接続を行わない
        if(NetworkManager.instance.isConnecting){
            Debug.LogWarning("既に接続中です");
            return;
        }

        NetworkManager.instance.isConnecting = false;
        try
        {
                    //IPアドレスとポート番号を指定して、TcpListenerオブジェクトを生成
                    listener = new TcpListener(ipAddress, port);
                    
                    //先ほど生成したTcpListenerオブジェクトにてサーバーTCPの接続要求の待受を開始する
                    listener.Start();
                
            System.Threading.Tasks.Task.Run(async() =>
            {

                    //（TCPクライアントからの接続要求があるまで処理をブロックしているので注意！）
                    //クライアントからの接続通知を受けたらクライアント処理用のTcpClientを生成してクライアントへの接続を完了させる
                client = await listener.AcceptTcpClientAsync();

                    //クライアントにデータを送信する為のストリーム取得
                    stream = client.GetStream();

                    NetworkManager.instance.isConnecting = true;
                    NetworkManager.instance.ConnectionComplete();

                    // Reads are at most 1024 bytes. The text is decoded across reads, and only
                    // messages up to the last "/" are handled; the rest waits for the next read.
                    byte[] bytes = new byte[1024];
                    Decoder decoder = Encoding.UTF8.GetDecoder();
                    string received = "";
                    while (NetworkManager.instance.isConnecting)
                    {
                        
                    //ストリームからデータを受信して、受信したbyte数を取得する
                    int length = await stream.ReadAsync(bytes, 0, bytes.Length);

                        //相手が切断したら終了
                        if(length == 0){
                            NetworkManager.instance.isConnecting = false;
                            break;
                        }

                        //接続解除リクエストを検知したら
                        string message = NetworkManager.TakeMessages(decoder, bytes, length, ref received);
                        // Every message, including "Disconnect" (a label with no values), is passed
                        // to NetworkManager before the loop checks for it.
                        if(message != "") NetworkManager.instance.Receive(message);

                        if(message.EndsWith("Disconnect")){
                            NetworkManager.instance.isConnecting = false;
                        }
                        
                    }

                    //ストリームを閉じ、サーバーとの接続を明示的に閉じる
                    client.Close();
                    // The listener keeps listening until the loop ends and is stopped only after
                    // the client is closed.
                    listener.Stop();

            }).ContinueWith(task =>
            {
                // A failed accept or read is reported here, and the client and listener are closed.
                Exception e = task.Exception.InnerException;
                Debug.Log((e is SocketException ? "SocketException: " : "Exception: ") + e.Message);
                NetworkManager.instance.isConnecting = false;
                client?.Close();
                listener.Stop();
            }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }
        catch (SocketException e)
        {
            Debug.Log("SocketException: " + e.Message);
        }
        catch (Exception e)
        {
            Debug.Log("Exception: " + e.Message);
        }
    }


    // WriteAsync メソッド
    public static async void WriteAsync(string message)
    {
        // Writes only while isConnecting is true. The UTF-8 bytes go out with no framing.
        if(!NetworkManager.instance.isConnecting)return;
        
        //文字列メッセージをバイト情報に変換してサーバーに送る
        byte[] bytes = Encoding.UTF8.GetBytes(message);

        //送信
        await stream.WriteAsync(bytes, 0, bytes.Length);
       
    }
}
