/*
 * Runs one two-player card battle from the first deal to the result screen, driven by the Game
 * coroutine that steps through the GamePhase values for each side's turn. The 1P side is played
 * through buttons and card clicks on this machine, while the 2P side either runs through AIManager
 * or replays actions taken from networkManager.receiveBuffer. The shared flags isStackCard and
 * isAttackCard hold the turn flow and the turn-end button back while a card resolves or an attack
 * plays out. Player state is kept in the two PlayerData objects, and Update copies it onto the
 * avatar texts and cost icons every frame. The game ends when either player's health reaches zero
 * or a draw is attempted from an empty deck.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Single shared instance set in Awake, so that other scripts can reach the battle state
    /// without holding a reference to it.
    /// </summary>
    public static BattleManager instance;

    //インスペクターで割り当てるオブジェクト
    [SerializeField] private DamageObj damageObj;
    [SerializeField] private DamageText damageText;
    [SerializeField] private CardController cardObject;
    [SerializeField] private BattleEffect effectObject;
    [SerializeField] private Sprite[] attackEffect;
    [SerializeField] private Image[] costIcon1P;
    [SerializeField] private Image[] costIcon2P;
    [SerializeField] private Sprite[] costSprite;
    [SerializeField] private CanvasGroup turnEndPanel;
    [SerializeField] private CanvasGroup winnerPanel;
    [SerializeField] private CanvasGroup loserPanel;
    [SerializeField] private GameObject trashButton;
    [SerializeField] private GameObject settingsPanel;
    [SerializeField] private MessagePanel messagePanel;
    

    //カードトラッシュ用
    private bool isTrashSelected = false;
    /// <summary>
    /// Card most recently clicked by the player; End_1P reads it and resets it to null after
    /// toggling that card's discard selection.
    /// </summary>
    public CardController nowSelectCardController { get; set; }
    //スタックのカードを使っているかどうか
    public bool isStackCard { get; set; } = false;
    //攻撃中かどうか
    public bool isAttackCard { get; set; } = false;
    //スクリプト
    private AbilityManager abilityManager;
    private NetworkManager networkManager;
    private GameManager gameManager;
    private AudioManager audioManager;
    private SacrificeManager sacrificeManager;

    //キャンバス
    private Text health_1Ptext;
    private Text cost_1Ptext;
    private Text health_2Ptext;
    private Text cost_2Ptext;
    private Transform canvasTransform;
    private Transform effectPanel;
    //オブジェクト
    [HideInInspector]
    public Transform transform_1P_Hand;
    [HideInInspector]
    public Transform transform_1P_Field;
    [HideInInspector]
    public Transform transform_2P_Hand;
    [HideInInspector]
    public Transform transform_2P_Field;
    [HideInInspector]
    public GameObject searchPanel;
    private GameObject turnEndButton;

    //プレイヤーデータ
    public PlayerData playerData_1P = new PlayerData();
    public PlayerData playerData_2P = new PlayerData();
    
    //フェーズ状態
    [HideInInspector]
    public GamePhase gamePhase;
    public enum GamePhase
    {
        Setup,
        Standby_1P,
        Draw_1P,
        Main_1P,
        End_1P,
        Standby_2P,
        Draw_2P,
        Main_2P,
        End_2P,
        Result,
    }//ターンエンドフラグ
    /// <summary>
    /// Set by TurnEndButton to leave the 1P main-phase wait loop inside Game; the standby steps and
    /// the start of Main_1P clear it so that a stale press does not end the next turn.
    /// </summary>
    private bool turnEndFlag = false;
    //経過ターン数
    private int turnCount = 0;

    // シングルトンパターン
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
        
        //オブジェクト,コンポーネント取得
        canvasTransform = GameObject.Find("Canvas").transform;
        effectPanel = canvasTransform.Find("EffectPanel").transform;
        transform_1P_Hand = canvasTransform.Find("1P_Hand").transform;
        transform_1P_Field = canvasTransform.Find("1P_Field").transform;
        transform_2P_Hand = canvasTransform.Find("2P_Hand").transform;
        transform_2P_Field = canvasTransform.Find("2P_Field").transform;
        searchPanel = canvasTransform.Find("SearchPanel").gameObject;

        health_1Ptext = canvasTransform.Find("1P_Avatar/Health").transform.GetComponent<Text>();
        cost_1Ptext = canvasTransform.Find("1P_Avatar/Cost").transform.GetComponent<Text>();

        health_2Ptext = canvasTransform.Find("2P_Avatar/Health").transform.GetComponent<Text>();
        cost_2Ptext = canvasTransform.Find("2P_Avatar/Cost").transform.GetComponent<Text>();

        turnEndButton = canvasTransform.Find("TurnEndButton").gameObject;
    }

    void Start()
    {
        trashButton.SetActive(false);
        settingsPanel.SetActive(false);

        //スクリプト取得
        abilityManager = AbilityManager.instance;
        networkManager = NetworkManager.instance;
        gameManager = GameManager.instance;
        audioManager = AudioManager.instance;
        sacrificeManager = SacrificeManager.instance;
        audioManager.PlayBGM("maou_battle");

        //プレイヤーデータ初期化
        playerData_1P.health = 20;
        playerData_2P.health = 20;
        playerData_1P.maxCost = 0;
        playerData_2P.maxCost = 0;
        playerData_1P.cost = playerData_1P.maxCost;
        playerData_2P.cost = playerData_2P.maxCost;
        playerData_1P.deck = new List<string>(gameManager.deck_1P);
        playerData_2P.deck = new List<string>(gameManager.deck_2P);
        playerData_1P.deckOut = false;
        playerData_2P.deckOut = false;
        // The whole battle flow runs inside this coroutine, and Surrender stops it with
        // StopAllCoroutines.
        StartCoroutine(Game());
    }

    void Update()
    {
        //テキスト書き換え
        health_1Ptext.text = playerData_1P.health.ToString();
        cost_1Ptext.text = playerData_1P.cost.ToString() + " / " + playerData_1P.maxCost.ToString();

        health_2Ptext.text = playerData_2P.health.ToString();
        cost_2Ptext.text = playerData_2P.cost.ToString() + " / " + playerData_2P.maxCost.ToString();
        //コストアイコン書き換え
        for (int i = 0; i < costIcon1P.Length; i++)
        {
            Sprite icon = costSprite[0];

            if (i < playerData_1P.maxCost)
            {
                icon = costSprite[1];
            }
            if (i < playerData_1P.cost)
            {
                icon = costSprite[2];
            }

            costIcon1P[i].sprite = icon;
        }
        for (int i = 0; i < costIcon2P.Length; i++)
        {
            Sprite icon = costSprite[0];

            if (i < playerData_2P.maxCost)
            {
                icon = costSprite[1];
            }
            if (i < playerData_2P.cost)
            {
                icon = costSprite[2];
            }

            costIcon2P[i].sprite = icon;
        }

        // The turn can only be ended during 1P's main phase, and only while no card is resolving
        // and no attack is playing out.
        turnEndButton.SetActive(gamePhase == GamePhase.Main_1P && !isStackCard && !isAttackCard);
    }

    public void TurnEndButton(){
        turnEndFlag = true;
        // Sends the "TurnEnd" label, which is the same label Main_2P treats as the end of the
        // opponent's turn.
        networkManager.Send("TurnEnd:");
    }
    /// <summary>
    /// Checks whether a card can be played: nothing may be resolving or attacking, the sacrifice
    /// requirement must be met, and the card's cost must not exceed the player's current cost.
    /// </summary>
    public bool GetCanUseCard(CardModel card, CardPlayer cardPlayer){
        PlayerData myPlayerData = null;
        if(cardPlayer == CardPlayer._1P){myPlayerData = playerData_1P;}
        else if(cardPlayer == CardPlayer._2P){myPlayerData = playerData_2P;}

        if(isStackCard || isAttackCard){return false;}
        if(!sacrificeManager.CheckCanSacrifice(card.sacrifice, card, cardPlayer)){return false;}

        return card.cost <= myPlayerData.cost;
    }

    //トークンを生成する関数
    public CardController CreateToken(Transform target, CardEntiy token, CardPlayer cardPlayer){
        CardController cardController = Instantiate(cardObject, target);
        cardController.Init(token, cardPlayer);
        cardController.isToken = true;
        AudioManager.instance.PlaySE("paper");

        return cardController;
    }

    //カードを生成する関数
    public CardController CreateCard(Transform target, string cardName, CardPlayer cardPlayer)
    {
        // A null name is what DrawCard returns when the deck is empty, so a draw from an empty
        // deck creates no card.
        if (cardName != null)
        {
            CardController cardController = Instantiate(cardObject, target);
            cardController.Init(cardName, cardPlayer);

            if (target == transform_1P_Hand)
            {
                gameManager.SortGameObject(transform_1P_Hand);
            }
            else if (target == transform_2P_Hand)
            {
                // The opponent's hand cards are shown face down.
                cardController.isBack = true;
            }else if(target == transform_2P_Field || target == transform_1P_Field)
            {
                // Cards with haste that enter a field get act set to 1, the same value Standby
                // gives every field card, so they can act on the turn they arrive.
                if (cardController.model.parameter.haste)
                {
                    cardController.model.act = 1;
                }
            }

            cardController.transform.GetComponent<HighlightZoom>().Highlight(0.3f,1,1.05f);

            return cardController;
        }
        else
        {
            return null;
        }
    }
    //カードドローに関する関数
    private string DrawCard(PlayerData playerData)
    {
        // An empty deck does not end the game here; it only sets deckOut, which IsGameEnd then
        // picks up.
        if(playerData.deck.Count == 0){
            Debug.Log("デッキアウト処理");
            playerData.deckOut = true;
            return null;
        }else{
            // Cards are drawn from the front of the list.
            string card = playerData.deck[0];
            playerData.deck.RemoveAt(0);
            AudioManager.instance.PlaySE("paper");
            return card;
        }
    }

    //デッキシャフルに関する関数
    private void DeckShuffle(List<string> deck)
    {
        // Splits the deck into a front half, which takes the extra card when the count is odd, and
        // a back half, then interleaves the two starting with the front. For example, [A,B,C,D,E]
        // gives front [A,B,C] and back [D,E], which produces [A,D,B,E,C]. The result depends only
        // on the input order.
        int halfNumber = deck.Count/2 + deck.Count % 2;
        List<string> front = deck.GetRange(0, halfNumber);
        List<string> back = deck.GetRange(halfNumber, deck.Count - halfNumber);

        int frontNumber = 0;
        int backNumber = 0;
        // Each pass writes at most one card from each half into the next free slot, whose index is
        // frontNumber + backNumber. Once the shorter half runs out, the rest of the longer half is
        // copied in order.
        while(front.Count > frontNumber || back.Count > backNumber){
            if(front.Count > frontNumber){
                deck[frontNumber + backNumber] = front[frontNumber];
                frontNumber++;
            }
            if(back.Count > backNumber){
                deck[frontNumber + backNumber] = back[backNumber];
                backNumber++;
            }
        }
    }
    //サーチ選択終了に使うボタン
    public void SearchEndButton(){
        // Signals AbilityManager that the player has finished choosing on the search panel.
        abilityManager.selectEndFlag = true;
    }
    //ゲーム進行周りの関数
    private IEnumerator Game(){
        gamePhase = GamePhase.Setup;
        yield return Setup();
        // One pass through the loop is a full round: 1P's turn, then 2P's turn. Between the main
        // steps the loop checks IsGameEnd and breaks out to the result screen.
        while(true)
        {
            // In the first round, when neither AI play nor networkManager.isServer holds, 1P's
            // turn is skipped so that 2P moves first.
            if(turnCount != 0 || gameManager.isUseAI || networkManager.isServer){
                gamePhase = GamePhase.Standby_1P;
                yield return Standby_1P();
                gamePhase = GamePhase.Draw_1P;
                yield return DrawCard_1P(1);
                if(IsGameEnd()){break;}
                gamePhase = GamePhase.Main_1P;
                CheckCanUse();
                turnEndFlag = false;
                // Waits frame by frame until the turn-end button is pressed or the game ends
                // during the main phase.
                while(!turnEndFlag){
                    if(IsGameEnd()){break;}
                    yield return null;
                }
                if(IsGameEnd()){break;}
                gamePhase = GamePhase.End_1P;
                CheckCanUse();
                yield return End_1P();
                if(IsGameEnd()){break;}
                // Waits for any card resolution or attack still running before the turn-end banner
                // plays.
                while(isStackCard || isAttackCard){
                    yield return null;
                }
                yield return TurnEndEffect();
            }
            gamePhase = GamePhase.Standby_2P;
            yield return Standby_2P();
            gamePhase = GamePhase.Draw_2P;
            yield return DrawCard_2P(1);
            if(IsGameEnd()){break;}
            gamePhase = GamePhase.Main_2P;
            // An AI opponent plays its main and end phases through AIManager; otherwise the
            // opponent's actions come from the network buffer, and the hand-limit discard is
            // handled by End_2P.
            if(gameManager.isUseAI){
                yield return AIManager.instance.Main_AI();
            }else{
                yield return Main_2P();
            }

            gamePhase = GamePhase.End_2P;

            if(gameManager.isUseAI){
                yield return AIManager.instance.End_AI();
            }

            if(IsGameEnd()){break;}
            if(!gameManager.isUseAI){yield return End_2P();}
            if(IsGameEnd()){break;}
            while(isStackCard || isAttackCard){
                yield return null;
            }
            yield return TurnEndEffect();
            turnCount++;
        }
        //リザルト画面に移行
        gamePhase = GamePhase.Result;
        // 1P is checked first, so when both sides have lost at the same time, the losing screen is
        // shown.
        if(playerData_1P.deckOut || playerData_1P.health <= 0){
            StartCoroutine(Loser());
        }else if(playerData_2P.deckOut || playerData_2P.health <= 0){
            StartCoroutine(Winner());
        }
    }

    //ターン終了処理 1P
    private IEnumerator End_1P(){
        // The hand limit is 6. With 8 cards in hand, over is 2, and exactly two cards must be
        // selected before the trash button is accepted.
        var over = Mathf.Max(0, transform_1P_Hand.childCount - 6);
        if (over == 0)
            yield break;

        FieldManager.instance.handZoom = true;
        trashButton.SetActive(true);
        messagePanel.SetHeader("手札超過により"+over.ToString()+"枚手札から捨てるカードを選択");
        nowSelectCardController = null;
        isTrashSelected = false;
        while(true){
            yield return null;

            if(nowSelectCardController != null){
                // Only cards in 1P's hand can be toggled; a click on any other card is dropped.
                if(nowSelectCardController.transform.parent == transform_1P_Hand){
                    nowSelectCardController.isSelected = !nowSelectCardController.isSelected;
                }
                nowSelectCardController = null;
            }

            if(isTrashSelected){
                var nowSelectCount = 0;
                foreach (Transform child in transform_1P_Hand){
                    if(child.GetComponent<CardController>().isSelected){
                        nowSelectCount++;
                    }
                }
                // The trash button is only accepted when the selected count matches over exactly;
                // otherwise the press is cleared and selection goes on.
                if(nowSelectCount == over){break;}
                isTrashSelected = false;
            }
        }
        trashButton.SetActive(false);
        messagePanel.SetHeader("");
        
        List<string> cardList = new List<string>();
        foreach (Transform child in transform_1P_Hand){
            if(child.GetComponent<CardController>().isSelected){
                cardList.Add(child.GetComponent<CardController>().model.name);
            }
        }
        // Sends the discarded card names joined by commas, then removes the selected cards
        // locally.
        networkManager.Send("Trash:"+string.Join(",", cardList));
        yield return Trash();
    }

    //ターン終了処理 2P
    private IEnumerator End_2P(){
        var over = Mathf.Max(0, transform_2P_Hand.childCount - 6);
        if (over == 0)
            yield break;
        
        // Blocks until a message arrives and treats the first buffered entry as the opponent's
        // list of discarded names.
        while (networkManager.receiveBuffer.Count == 0)
            yield return null;

        var cardNameList = new List<string>(networkManager.receiveBuffer[0].value);
        foreach (var cardName in cardNameList){
            foreach (Transform child in transform_2P_Hand){
                // For each name, the first matching card that is not yet selected gets marked, so
                // a name listed twice marks two separate copies.
                if(cardName == child.GetComponent<CardController>().model.name && !child.GetComponent<CardController>().isSelected){
                    child.GetComponent<CardController>().isSelected = true;
                    break;
                }
            }
        }
        networkManager.receiveBuffer.RemoveAt(0);
        yield return Trash();
    }
    
    //カードトラッシュ
    public void TrashButton(){isTrashSelected = true;}
    /// <summary>
    /// Removes the selected cards from both hands, so it relies on the isSelected flags having been
    /// set only for cards meant to be discarded.
    /// </summary>
    public IEnumerator Trash(){
        yield return TrashDestroy(transform_1P_Hand);
        yield return TrashDestroy(transform_2P_Hand);
    }
    private IEnumerator TrashDestroy(Transform trashTransform){
        // Walking from the last child keeps the indices of the children not yet visited valid if a
        // destroyed card leaves the parent. Each discarded card's name goes to that player's trash
        // list, and the 0.2 s wait spaces out the removals.
        for (var i = trashTransform.childCount - 1; i >= 0; i--){
            CardController cardController = trashTransform.GetChild(i).GetComponent<CardController>();
            if(cardController.isSelected){
                if(trashTransform == transform_1P_Hand){playerData_1P.trash.Add(cardController.model.name);}
                if(trashTransform == transform_2P_Hand){playerData_2P.trash.Add(cardController.model.name);}

                cardController.Destroy();
                AudioManager.instance.PlaySE("cancel");
                yield return new WaitForSeconds(0.2f);
            }
        }
    }


    //ゲーム終了フラグ管理
    public bool IsGameEnd(){
        // Reports true when either player has decked out or has health at or below zero.
        var isGameEnd = false;
        if(playerData_1P.deckOut){
            isGameEnd = true;
        }
        if(playerData_2P.deckOut){
            isGameEnd = true;
        }
        if(playerData_1P.health <= 0){
            isGameEnd = true;
        }
        if(playerData_2P.health <= 0){
            isGameEnd = true;
        }
        return isGameEnd;
    }

    //ゲーム進行周りの関数

    private IEnumerator Setup(){
        // Each deck goes through four interleaving passes of DeckShuffle before the opening hands
        // are dealt.
        for(int i=0; i<4; i++){
            DeckShuffle(playerData_1P.deck);
        }
        for(int i=0; i<4; i++){
            DeckShuffle(playerData_2P.deck);
        }
        // Deals four cards to each player, alternating between sides, with a 0.2 s pause per pair.
        for (int i = 0; i < 4; i++)
        {
            CreateCard(transform_1P_Hand, DrawCard(playerData_1P), CardPlayer._1P);
            CreateCard(transform_2P_Hand, DrawCard(playerData_2P), CardPlayer._2P);
            
            yield return new WaitForSeconds(0.2f);
        }

        yield return new WaitForSeconds(0.5f);
    }
    
    private IEnumerator Standby_1P(){
        // Max cost rises by one each turn and is capped at 10; current cost is refilled to the new
        // maximum and every field card's act is reset to 1.
        playerData_1P.maxCost++;
        if(playerData_1P.maxCost > 10){playerData_1P.maxCost = 10;}
        playerData_1P.cost = playerData_1P.maxCost;

        foreach (Transform child in transform_1P_Field)
        {
            child.GetComponent<CardController>().model.act = 1;
        }
        //ぬるぽ対策
        yield return new WaitForSeconds(0.1f);
        // Standby-timed chain abilities on 1P's field fire only after the short wait above.
        AbilityManager.instance.CheckFieldChainAbility(CardPlayer._1P, null, ChainAbility.ChainTiming.ChainTimingType.Standby);

        turnEndFlag = false;
    }
    public IEnumerator DrawCard_1P(int draw){
        // Stops drawing early once the game has ended, for example after the deck runs out partway
        // through a multi-card draw.
        for(int i = 0; i < draw && !IsGameEnd(); i++){
            CreateCard(transform_1P_Hand, DrawCard(playerData_1P), CardPlayer._1P);
            yield return new WaitForSeconds(0.1f);
        }
    }
    private IEnumerator Standby_2P(){
        playerData_2P.maxCost++;
        if(playerData_2P.maxCost > 10){playerData_2P.maxCost = 10;}
        playerData_2P.cost = playerData_2P.maxCost;

        foreach (Transform child in transform_2P_Field)
        {
            child.GetComponent<CardController>().model.act = 1;
        }
        //ぬるぽ対策
        yield return new WaitForSeconds(0.1f);
        AbilityManager.instance.CheckFieldChainAbility(CardPlayer._2P, null, ChainAbility.ChainTiming.ChainTimingType.Standby);

        turnEndFlag = false;
    }
    public IEnumerator DrawCard_2P(int draw){
        for(int i = 0; i < draw && !IsGameEnd(); i++){
            CreateCard(transform_2P_Hand, DrawCard(playerData_2P), CardPlayer._2P);
            yield return new WaitForSeconds(0.1f);
        }
    }

    public IEnumerator Main_2P(){
        while(true){
            // Waits while a card is resolving or attacking, or while the buffer is empty, and
            // stops waiting as soon as the game ends.
            while(!IsGameEnd() && (isStackCard || isAttackCard || networkManager.receiveBuffer.Count == 0)){
                yield return null;
            }
            if(IsGameEnd()){break;}
            string label = networkManager.receiveBuffer[0].label;
            string[] value = networkManager.receiveBuffer[0].value;
            
            if(label == "TurnEnd"){
                networkManager.receiveBuffer.RemoveAt(0);
                break;
            }else if(label == "UseHand"){
                if(value == null || value.Length == 0){
                    networkManager.receiveBuffer.RemoveAt(0);
                    continue;
                }
                foreach (Transform child in transform_2P_Hand){
                    CardController cardController = child.GetComponent<CardController>();
                    if(cardController.model.name == value[0])
                    {
                        cardController.stackExecutionType = StackExecutionType.UseHand;
                        cardController.move.GoToStack();
                        break;
                    }
                }
            }else if(label == "UseAbility"){
                CardController user = GetFieldCard(transform_2P_Field, value, 0);
                if(user != null){
                    user.UseAbility();
                }
            }else if(label == "Attack"){
                CardController attacker = GetFieldCard(transform_2P_Field, value, 0);
                CardController target = GetFieldCard(transform_1P_Field, value, 1);
                if(attacker != null && target != null){
                    attacker.Attack(target);
                    yield return new WaitForSeconds(1.1f);
                }
            }else if(label == "Surrender"){
                // A surrender sets 2P's health to 0, so IsGameEnd ends the loop on the next pass.
                playerData_2P.health = 0;
            }else if(label == "AvatarAttack"){
                CardController attacker = GetFieldCard(transform_2P_Field, value, 0);
                if(attacker != null){
                    attacker.AvatarAttack();
                    yield return new WaitForSeconds(1.1f);
                }
            }

            // Every handled message, and any unrecognised label, is removed from the buffer here.
            networkManager.receiveBuffer.RemoveAt(0);
        }
    }

    //受信した番号からフィールドのカードを取得
    private CardController GetFieldCard(Transform field, string[] value, int position){
        int index;
        // Returns null when value is missing, too short, not an integer, or outside the field's
        // child range. For example, with value ["2","0"], position 1 gives the field's first
        // child.
        if(value == null || position >= value.Length || !int.TryParse(value[position], out index)){return null;}
        if(index < 0 || index >= field.childCount){return null;}
        return field.GetChild(index).GetComponent<CardController>();
    }
    
    public IEnumerator AvatarDamage_1P(int damage){
        // Health is lowered at once; the explosion and the floating damage number follow, with the
        // number appearing after 0.2 s.
        playerData_1P.health -= damage;
        AudioManager.instance.PlaySE("attack");
        //エフェクトを生成
        BattleEffect battleEffect = Instantiate(effectObject, canvasTransform);
        Transform avatar = GameObject.Find("1P_Avatar").transform;
        battleEffect.transform.position = avatar.position;
        //爆発
        battleEffect.Init(attackEffect, 0.2f);
        yield return new WaitForSeconds(0.2f);
        DamageShowText(avatar, damage);
        yield return null;
    }

    public IEnumerator AvatarDamage_2P(int damage){
        playerData_2P.health -= damage;
        AudioManager.instance.PlaySE("attack");
        //エフェクトを生成
        BattleEffect battleEffect = Instantiate(effectObject, canvasTransform);
        Transform avatar = GameObject.Find("2P_Avatar").transform;
        battleEffect.transform.position = avatar.position;
        //爆発
        battleEffect.Init(attackEffect, 0.2f);
        yield return new WaitForSeconds(0.2f);
        DamageShowText(avatar, damage);
        yield return null;
    }

    /// <summary>
    /// Refreshes the usable highlight on 1P's cards; outside Main_1P, every card is marked
    /// unusable.
    /// </summary>
    public void CheckCanUse(){
        CheckCanUseHand();
        CheckCanUseField();
    }
    public void CheckCanUseHand(){
        foreach (Transform child in transform_1P_Hand)
        {
            CardController cardController = child.GetComponent<CardController>();
            CardModel model = cardController.model;
            var canUse = true;
            if(model.cost > playerData_1P.cost){canUse = false;}
            if(gamePhase != GamePhase.Main_1P){canUse = false;}
            if(!sacrificeManager.CheckCanSacrifice(model.sacrifice, model, CardPlayer._1P)){canUse = false;}
            cardController.isCanUse = canUse;
        }
    }
    public void CheckCanUseField(){
        foreach (Transform child in transform_1P_Field)
        {
            CardController cardController = child.GetComponent<CardController>();
            CardModel model = cardController.model;
            var canUse = true;
            // A field ability is usable only when it is enabled, its cost fits current cost, the
            // card's act is at least the ability's act requirement, its sacrifice can be paid, and
            // the phase is Main_1P.
            if(!model.useAbility.isCanUse){canUse = false;}
            if(model.useAbility.cost > playerData_1P.cost){canUse = false;}
            if(model.useAbility.act > model.act){canUse = false;}
            if(gamePhase != GamePhase.Main_1P){canUse = false;}
            if(!sacrificeManager.CheckCanSacrifice(model.useAbility.sacrifice, model, CardPlayer._1P)){canUse = false;}

            
            cardController.isCanUse = canUse;
        }
    }

    //ターンエンドエフェクト
    private IEnumerator TurnEndEffect(){
        audioManager.PlaySE("start");
        // Each frame moves alpha a fraction of Time.deltaTime*15 toward the target (about 0.25 per
        // frame at 60 fps), and alpha is snapped to the end value once it is within 0.01. The
        // banner holds for 0.5 s between the fade-in and the fade-out.
        while(turnEndPanel.alpha < 0.99f){
            turnEndPanel.alpha = Mathf.Lerp(turnEndPanel.alpha, 1f, Time.deltaTime*15f);
            yield return null;
        }
        turnEndPanel.alpha = 1f;

        yield return new WaitForSeconds(0.5f);

        while(turnEndPanel.alpha > 0.01f){
            turnEndPanel.alpha = Mathf.Lerp(turnEndPanel.alpha, 0f, Time.deltaTime*15f);
            yield return null;
        }
        turnEndPanel.alpha = 0f;
    }

    //ゲーム終了時のエフェクト
    private IEnumerator Winner(){
        yield return new WaitForSeconds(0.5f);
        audioManager.StopBGM();
        audioManager.PlaySE("fanfare");
        while(winnerPanel.alpha < 0.99f){
            winnerPanel.alpha = Mathf.Lerp(winnerPanel.alpha, 1f, Time.deltaTime*15f);
            yield return null;
        }
        winnerPanel.alpha = 1f;

        yield return new WaitForSeconds(0.5f);
        // Campaign rewards are granted only when the battle was started from a campaign entry:
        // that entry's money and optional pack are added, and clearCampaign is raised to this
        // entry's index if it is higher.
        if(gameManager.entryCampaignNum >= 0){
            CampaignEntiy entry = DatabaseManager.instance.GetCampaignDatabase()[gameManager.entryCampaignNum];
            gameManager.money += entry.money;
            if(entry.pack != null){
                gameManager.AddPack(entry.pack.name);
            }
            gameManager.clearCampaign = Mathf.Max(gameManager.clearCampaign, gameManager.entryCampaignNum);
        }
        yield return Result();
    }

    //ゲーム終了時のエフェクト
    private IEnumerator Loser(){
        yield return new WaitForSeconds(0.5f);
        audioManager.StopBGM();
        while(loserPanel.alpha < 0.99f){
            loserPanel.alpha = Mathf.Lerp(loserPanel.alpha, 1f, Time.deltaTime*15f);
            yield return null;
        }
        loserPanel.alpha = 1f;
        yield return new WaitForSeconds(0.5f);
        yield return Result();
    }

    private IEnumerator Result(){
        // The loop yields before testing the mouse, so a click in the frame the result starts is
        // not counted. The next scene depends on how the battle was entered.
        do{
            yield return null;
        }while(!Input.GetMouseButtonDown(0));
        if(gameManager.entryCampaignNum >= 0){
            // Resetting the campaign index keeps later non-campaign battles from granting this
            // entry's rewards.
            gameManager.entryCampaignNum = -1;
            TransitionManager.instance.TransitionScene("CampaignScene");
        }else if(gameManager.isUseAI){
            TransitionManager.instance.TransitionScene("MenuScene");
        }else{
            TransitionManager.instance.TransitionScene("LobbyScene");
        }
    }






    //エフェクトを生成する関数（接触）
    public void DamageEffect(Transform my, Transform enemy){
        // Spawns the contact effect at the first transform and hands the second one to it.
        DamageObj tempDamageObj = Instantiate(damageObj, effectPanel);
        tempDamageObj.transform.position = my.position;
        tempDamageObj.Init(enemy);
    }
    //エフェクトを生成する関数（ダメージ数）
    public void DamageShowText(Transform target, int damage){
        DamageText text = Instantiate(damageText, effectPanel);
        text.transform.position = target.position;
        text.Init(damage);
    }

    public void SettingsButton()
    {
        settingsPanel.SetActive(true);
    }

    public void SettingsBackButton()
    {
        settingsPanel.SetActive(false);
    }

    public void Surrender()
    {
        settingsPanel.SetActive(false);
        //進行中のゲームを止め、相手に投了を伝える
        StopAllCoroutines();
        networkManager.Send("Surrender:");
        StartCoroutine(Loser());
    }
}
