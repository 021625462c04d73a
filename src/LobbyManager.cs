/*
 * Runs the network lobby before a match. It opens or joins a room through NetworkManager,
 * exchanges player names, and sends and receives decks as messages such as DeckAdd followed by a
 * card name. ReceiveCoroutine handles NetworkManager.receiveBuffer one message per frame, tracking
 * the opponent's name, ready flag and incoming deck_2P. Pressing ready shuffles and streams
 * deck_1P, then sends Ready. BattleReady waits for both ready flags, and BattleStart waits until
 * the deck stream has ended and the buffer is empty before loading the battle scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LobbyManager : MonoBehaviour
{
    public static LobbyManager instance;

    NetworkManager networkManager;
    GameManager gameManager;
    Transform canvas;

    [SerializeField]
    GameObject connectPanel;

    [SerializeField]
    GameObject ready1P;
    [SerializeField]
    GameObject ready2P;

    [SerializeField]
    Text name1P;
    [SerializeField]
    Text name2P;
    [SerializeField]
    Text ip1p;
    [SerializeField]
    Text ip2p;

    InputField connectPort;
    InputField connectIPAddress;

    [SerializeField]
    GameObject loadingPanel;
    [SerializeField]
    Text loadingText;

    [SerializeField]
    FriendButton friendButton;
    [SerializeField]
    Transform friendListTransform;

    /// <summary>
    /// Ready flags for the local player (1P) and the opponent (2P); Update mirrors them onto the
    /// ready indicators.
    /// </summary>
    bool isReady_1P, isReady_2P;
    /// <summary>
    /// True between a received DeckReset and DeckEnd, while deck_2P is still being filled.
    /// </summary>
    bool isReceiveDeck = false;
    /// <summary>
    /// Once either flag is set, further connect presses are ignored.
    /// </summary>
    bool isServerRunning, isClientRunning;
    string enemyName;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        canvas = GameObject.Find("Canvas").transform;
        networkManager = NetworkManager.instance;
        gameManager = GameManager.instance;

        foreach (Transform t in friendListTransform)
        {
            Destroy(t.gameObject);
        }
        foreach (var f in gameManager.friendList)
        {
            Instantiate(friendButton, friendListTransform, false).Init(f.Key);
        }

        connectPanel.transform.Find("MyIPAddress").GetComponent<Text>().text = networkManager.GetMyIPAddress().ToString();
        connectPort = connectPanel.transform.Find("ConnectPort").GetComponent<InputField>();
        connectPort.text = networkManager.port.ToString();
        connectIPAddress = connectPanel.transform.Find("ConnectIPAddress").GetComponent<InputField>();

        // The connect panel opens only when no connection is already in progress.
        if (!networkManager.isConnecting) connectPanel.SetActive(true);
        
        loadingPanel.SetActive(false);

        name1P.text = gameManager.playerName;
        ip1p.text = networkManager.GetMyIPAddress().ToString();

        // The receive loop runs for the whole life of this object.
        StartCoroutine(ReceiveCoroutine());
    }

    void Update()
    {
        ready1P.SetActive(isReady_1P);
        ready2P.SetActive(isReady_2P);
    }

    public void ReadButton()
    {
        // Ready can be pressed only once, so the deck is sent a single time.
        if (isReady_1P) return;
        isReady_1P = true;
        // The shuffle happens before sending, so the opponent receives the deck in its final
        // order.
        GameManager.instance.DeckShuffle();
        StartCoroutine(SendDeck());
    }

    IEnumerator BattleStart()
    {
        // Waits for the opponent's full deck, then for the buffer to empty, so no message is left
        // unhandled when the scene changes.
        while (isReceiveDeck)
        {
            yield return null;
        }
        while (networkManager.receiveBuffer.Count != 0)
        {
            yield return null;
        }
        TransitionManager.instance.TransitionScene("BattleScene");
    }

    IEnumerator SendDeck()
    {
        // DeckReset clears the receiver's deck_2P. One DeckAdd is sent per frame.
        networkManager.Send("DeckReset:");
        foreach (var card in gameManager.deck_1P)
        {
            networkManager.Send("DeckAdd:" + card);
            yield return null;
        }
        networkManager.Send("DeckEnd:");

        // Ready is sent after DeckEnd, so the peer receives the whole deck before it sees the
        // ready signal.
        networkManager.Send("Ready:");
        StartCoroutine(BattleReady());
    }

    IEnumerator ReceiveCoroutine()
    {
        while (true)
        {
            // Yielding at the top limits handling to one message per frame.
            yield return null;
            while (networkManager.receiveBuffer.Count == 0)
            {
                yield return null;
            }
            // The message is read from the front and removed only after it has been handled.
            var receive = networkManager.receiveBuffer[0];

            if (receive.label == "Name")
            {
                enemyName = receive.value[0];
                name2P.text = enemyName;
                // An opponent is added to the friend list only the first time, keyed by name and
                // storing the client data as text.
                if (!gameManager.friendList.ContainsKey(enemyName))
                {
                    gameManager.friendList.Add(enemyName, networkManager.GetClientData().ToString());
                }
            }
            if (receive.label == "Ready")
            {
                isReady_2P = true;
            }
            if (receive.label == "DeckReset")
            {
                isReceiveDeck = true;
                gameManager.deck_2P = new List<string>();
            }
            if (receive.label == "DeckAdd")
            {
                var cardName = receive.value[0];
                // Card names missing from the database are dropped.
                if (cardName != null && DatabaseManager.instance.GetCardDatabase().ContainsKey(cardName))
                {
                    gameManager.deck_2P.Add(cardName);
                }
            }
            if (receive.label == "DeckEnd")
            {
                isReceiveDeck = false;
            }

            networkManager.receiveBuffer.RemoveAt(0);
        }
    }

    public IEnumerator BattleReady()
    {
        while(!(isReady_1P && isReady_2P))
        {
            yield return null;
        }
        StartCoroutine(BattleStart());
    }

    //相手の接続が完了したときに呼ばれる
    public void ConnectionComplete()
    {
        // Called once the peer connects; sends the local name, which the peer's Name handler
        // displays.
        connectPanel.SetActive(false);
        networkManager.Send("Name:" + gameManager.playerName);
        ip2p.text = networkManager.GetClientData().ToString();
    }

    //NetworkManagerに接続指示を出す
    public void ConnectServerButton()
    {
        if (isServerRunning || isClientRunning) return;
        // int.Parse throws on non-numeric port text, which happens before the running flag is set.
        networkManager.port = int.Parse(connectPort.text);

        isServerRunning = true;
        loadingPanel.SetActive(true);
        loadingText.text = "ルームを作成中";

        networkManager.isServer = true;
        networkManager.Connect();
    }

    //NetworkManagerに通信を開始させるとともに接続するように指示を出す
    public void ConnectClientButton()
    {
        if (isServerRunning || isClientRunning) return;
        networkManager.port = int.Parse(connectPort.text);

        isClientRunning = true;

        loadingPanel.SetActive(true);
        loadingText.text = "ルームを検索中";
        networkManager.isServer = false;
        networkManager.ipAddress = connectIPAddress.text;
        networkManager.Connect();
    }

    public void DisconnectButton()
    {
        // Closes the connection before leaving for the menu.
        networkManager.Disconnect();
        TransitionManager.instance.TransitionScene("MenuScene");
    }

    public void FriendIpAddress(string ipAddress)
    {
        // Only fills the address field; joining still needs ConnectClientButton.
        connectIPAddress.text = ipAddress;
    }
}
