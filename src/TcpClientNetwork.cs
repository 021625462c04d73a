/*
 * Connects to a peer as the TCP client and runs the receive loop on a thread-pool task.
 * StartClient returns as soon as the task is queued. The task connects, tells NetworkManager, and
 * passes on the received text (UTF-8) up to each "/"; a failed connect or read is logged and closes
 * the client. WriteAsync uses the same static stream, which the task stores only after connecting,
 * and sends nothing until then: StartClient forgets the earlier connection's stream before the task
 * starts.
 */
using System;
using System.Text;
using System.Net.Sockets;
using UnityEngine;

public class TcpClientNetwork
{
    private static TcpClient client = null;
    private static NetworkStream stream = null;

    public static TcpClient GetTcpClient()
    {
        return client;
    }

    public static void StartClient(string ipAddress,int port)
    {
        //接続中なら新規に接続を行わない
        if(NetworkManager.instance.isConnecting){
            Debug.LogWarning("既に接続中です");
            return;
        }

        stream = null;
        NetworkManager.instance.isConnecting = false;
        try
        {
            // The TcpClient constructor connects synchronously, so it runs inside the task and
            // does not block the calling thread.
            System.Threading.Tasks.Task.Run(async() =>
            {
                //TcpClientオブジェクトを生成し、コンストラクタにサーバーのIPアドレスとポート番号を渡して、接続を開始
                client = new TcpClient(ipAddress, port);
                
                //サーバーにデータを送信する為のストリームを取得
                stream = client.GetStream();

                NetworkManager.instance.isConnecting = true;
                NetworkManager.instance.ConnectionComplete();

                //バイト型配列を用意
                // The text is decoded across reads, and only messages up to the last "/" are
                // handled; the rest waits for the next read.
                byte[] bytes = new byte[1024];
                Decoder decoder = Encoding.UTF8.GetDecoder();
                string received = "";
                while(NetworkManager.instance.isConnecting){

                    //ストリームからデータを受信して、受信したbyte数を取得する
                    int length = await stream.ReadAsync(bytes, 0, bytes.Length);

                    //相手が切断したら終了
                    if(length == 0){
                        NetworkManager.instance.isConnecting = false;
                        break;
                    }

                    //接続解除リクエストを検知したら
                    string message = NetworkManager.TakeMessages(decoder, bytes, length, ref received);

                    // The message is passed on before the check, so NetworkManager also receives
                    // "Disconnect" itself, as a label with no values.
                    if(message != "") NetworkManager.instance.Receive(message);

                    if(message.EndsWith("Disconnect")){
                        NetworkManager.instance.isConnecting = false;
                    }
                    
                }

                //ストリームを閉じ、サーバーとの接続を明示的に閉じる
                client.Close();

            }).ContinueWith(task =>
            {
                // A failed connect or read is reported here, and the client is closed.
                Exception e = task.Exception.InnerException;
                Debug.Log((e is SocketException ? "SocketException: " : "Exception: ") + e.Message);
                NetworkManager.instance.isConnecting = false;
                client?.Close();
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
        // Sends nothing while isConnecting is false or before this connection's stream is stored.
        // Messages are sent with no length prefix or separator.
        if(!NetworkManager.instance.isConnecting || stream == null)return;
        
        //文字列メッセージをバイト情報に変換してサーバーに送る
        byte[] bytes = Encoding.UTF8.GetBytes(message);

        //送信
        await stream.WriteAsync(bytes, 0, bytes.Length);
       
    }
}
