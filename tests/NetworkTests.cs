/*
 * These tests drive the lobby through its UI, host on a free loopback port and connect a raw
 * TcpClient that speaks the game's slash-terminated "Kind:payload/" messages. Peer keeps every
 * byte it has read in one string, so each check searches the whole history of the session.
 * HostAndJoin types into the lobby's port field, so it needs the lobby scene loaded. The first
 * test runs name and deck exchange, ready, one turn each way, surrender and disconnect, then hosts
 * again on the same port. The second checks that a join with no listener logs a SocketException
 * and that DebugConnect links the game to itself.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Battle;

/// <summary>The lobby hosts on its own address and a TCP peer in the test plays the other side.</summary>
public class NetworkTests
{
    /// <summary>
    /// The test's side of a connection. After each write, Send sleeps 10 ms and runs three frames,
    /// so the game has read the bytes before the test checks its state.
    /// </summary>
    class Peer : IDisposable
    {
        readonly TcpClient client;
        readonly NetworkStream stream;
        string received = "";

        public Peer(int port)
        {
            // Retries every 20 ms while the host is not yet listening. The first 100
            // SocketExceptions are swallowed; the 101st escapes the constructor.
            for (int tries = 0; client == null; tries++)
            {
                try { client = new TcpClient("127.0.0.1", port); }
                catch (SocketException) when (tries < 100) { Thread.Sleep(20); }
            }
            stream = client.GetStream();
        }

        /// <summary>Sends the message, in two writes when split (a byte count) is given.</summary>
        public void Send(string message, int split = 0)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            // A split sends the first split bytes, waits, then sends the rest. With split 0 the
            // whole message goes in the second write.
            if (split > 0)
            {
                stream.Write(bytes, 0, split);
                Thread.Sleep(10);
                Game.Frames(3);
            }
            stream.Write(bytes, split, bytes.Length - split);
            Thread.Sleep(10);
            Game.Frames(3);
        }

        /// <summary>Everything the game has sent so far.</summary>
        public string Received()
        {
            var buffer = new byte[4096];
            // The 20 ms pause lets pending bytes arrive. The loop appends everything available to
            // received, which is never cleared, so Contains checks also match messages from
            // earlier calls.
            Thread.Sleep(20);
            while (stream.DataAvailable) received += Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
            return received;
        }

        public void Dispose() => client.Dispose();
    }

    /// <summary>
    /// Binding to port 0 makes the OS choose an unused port. The listener is stopped right away so
    /// the game can bind that port.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Waits 10 frames after Host so the game is listening before Peer connects. It returns once
    /// the connect panel is hidden and NetworkManager reports isConnecting.
    /// </summary>
    static Peer HostAndJoin(int port)
    {
        Game.Find("Canvas/ConnectPanel/ConnectPort").GetComponent<InputField>().text = port.ToString();
        Game.Click("Canvas/ConnectPanel/HostButton");
        Game.Frames(10);
        var peer = new Peer(port);
        Game.Until(() => !Game.Find("Canvas/ConnectPanel").activeSelf && NetworkManager.instance.isConnecting);
        return peer;
    }

    [Fact]
    public void HostAPeerMirrorItsActionsAndHostAgainAfterItDisconnects()
    {
        Game.NewGame();
        // Forty copies of one card give an exact count of DeckAdd messages to expect from the
        // game.
        GameManager.instance.deck_1P = Enumerable.Repeat("ゴースト", 40).ToList();
        Game.Click("Canvas/LobbyButton");
        Game.WaitFor("LobbyScene");
        Assert.Equal(NetworkManager.instance.GetMyIPAddress().ToString(), Game.Find("Canvas/ConnectPanel/MyIPAddress").GetComponent<Text>().text);
        int port = FreePort();
        Peer peer = HostAndJoin(port);

        // Split 7 ends the first write after the 5 bytes of "Name:" and 2 of the 3 UTF-8 bytes of
        // 相, so the game must join a character that arrives in two reads.
        peer.Send("Name:相手/", split: 7);
        Game.Until(() => Game.Find("Canvas/2P/Name").GetComponent<Text>().text == "相手");
        // The friend list maps the peer's name to the address it connected from.
        Assert.Equal("127.0.0.1", GameManager.instance.friendList["相手"]);
        Game.Until(() => peer.Received().Contains("Name:" + GameManager.instance.playerName + "/"));
        // The deck goes as one DeckReset, forty DeckAdd and one DeckEnd, then Ready. The game
        // sends its own deck back in the same form.
        peer.Send("DeckReset:/");
        for (int i = 0; i < 40; i++) peer.Send("DeckAdd:ミツビー/");
        peer.Send("DeckEnd:/");
        peer.Send("Ready:/");
        Game.Until(() => GameManager.instance.deck_2P?.Count == 40 && Game.Find("Canvas/2P/Ready").activeSelf);
        Game.Click("Canvas/ReadyButton");
        Game.Click("Canvas/ReadyButton");
        Game.WaitFor("BattleScene");
        Assert.Equal(40, GameManager.instance.deck_2P.Count(c => c == "ミツビー"));
        // Splitting on '/' turns the received history into single messages. The deck must arrive
        // as exactly 40 adds and one reset.
        Game.Until(() => peer.Received().Split('/').Count(m => m == "DeckAdd:ゴースト") == 40);
        Assert.Single(peer.Received().Split('/'), m => m == "DeckReset:");

        UntilMain();
        Play(B.transform_1P_Hand.GetChild(0).GetComponent<CardController>());
        Game.Click("Canvas/TurnEndButton");
        Game.Until(() => B.gamePhase == BattleManager.GamePhase.Main_2P);
        // Playing a card and ending the turn in the UI must reach the peer as UseHand and TurnEnd
        // messages.
        Game.Until(() => peer.Received().Contains("UseHand:ゴースト/") && peer.Received().Contains("TurnEnd:/"));

        peer.Send("UseHand:ミツビー/");
        // A UseHand message from the peer must put its card on the 2P field.
        Game.Until(() => Names(B.transform_2P_Field).SequenceEqual(new[] { "ミツビー" }) && B.playerData_2P.health == 21);
        peer.Send("Attack:0,0/");
        Game.Until(() => B.transform_1P_Field.childCount == 0);
        // Four cards are created straight into the 2P hand, so the hand holds the two cards that
        // the peer's Trash message names. The count of 6 is checked at the next main phase.
        for (int i = 0; i < 4; i++) B.CreateCard(B.transform_2P_Hand, "ミツビー", CardPlayer._2P);
        peer.Send("TurnEnd:/");
        peer.Send("Trash:ミツビー,ミツビー/");
        UntilMain();
        Assert.Equal(6, B.transform_2P_Hand.childCount);

        Game.Click("Canvas/SettingsButton");
        Game.Click("Canvas/SettingsPanel/SurrenderButton");
        Game.Until(() => peer.Received().Contains("Surrender:/"));
        // A plain "Disconnect", with no trailing slash, is enough to end the connection.
        peer.Send("Disconnect");
        Game.Until(() => !NetworkManager.instance.isConnecting);
        peer.Dispose();
        Game.Seconds(2);
        // Two seconds after the peer leaves, a click goes back to the lobby.
        Input.PressButton(0);
        Game.WaitFor("LobbyScene");
        // The peer's name is recorded in the friend list only once.
        Assert.Single(Game.Find("Canvas/FriendList").transform.Cast<Transform>());
        using Peer again = HostAndJoin(port);
        Game.Until(() => again.Received().Contains("Name:"));
    }

    [Fact]
    public void DebugConnectServesAndJoinsItsOwnAddress()
    {
        Game.NewGame();
        Game.Click("Canvas/LobbyButton");
        Game.WaitFor("LobbyScene");
        string log = "";
        // The Unity log is captured so the test can see the exception text from the failed join.
        Application.LogCallback logged = (text, stack, type) => log += text + "\n";
        Application.logMessageReceived += logged;
        Game.Find("Canvas/ConnectPanel/ConnectPort").GetComponent<InputField>().text = FreePort().ToString();
        Game.Find("Canvas/ConnectPanel/ConnectIPAddress").GetComponent<InputField>().text = "127.0.0.1";
        // Nobody listens on the fresh port, so the join fails and logs a SocketException.
        Game.Click("Canvas/ConnectPanel/JoinButton");
        Game.Until(() => log.Contains("SocketException: "));
        Application.logMessageReceived -= logged;
        NetworkManager.instance.port = FreePort();

        NetworkManager.instance.DebugConnect();
        // DebugConnect must open both ends inside the game: the client is connected and the server
        // has accepted it.
        Game.Until(() => NetworkManager.instance.isConnecting && TcpClientNetwork.GetTcpClient()?.Connected == true && TcpServerNetwork.GetTcpClient() != null);
        Thread.Sleep(50);
        NetworkManager.instance.isServer = true;
        NetworkManager.instance.Send("Name:自分");
        // The name the game sends to itself comes back in through its own receiving side and lands
        // in the friend list.
        Game.Until(() => GameManager.instance.friendList.ContainsKey("自分"));
        NetworkManager.instance.Disconnect();
    }
}
