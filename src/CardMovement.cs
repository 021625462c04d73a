/*
 * Handles pointer interaction on a card: dragging, dropping, clicking and hovering. In
 * BattleScene, Awake caches the hand, field and search-panel transforms. The drag handlers use
 * them to decide what a release means: playing a hand card, moving a card between the two search
 * lists, or attacking the opposing avatar. OnDrop on an opposing field card starts a card attack.
 * GoToStack sends a played card toward the stack, and Update animates it there before handing
 * control to StackManager. Update also opens the information panel after a second of hovering and
 * fades the card out after Destroy is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CardMovement : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IDropHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    LineRenderer lineRenderer;
    CanvasGroup canvasGroup;
    CardController cardController;
    RectTransform rect;
    CardModel model;
    /// <summary>
    /// While true, the card is flying to the stack: Update moves it, and the drag handlers leave
    /// its position and parent alone.
    /// </summary>
    public bool isActive;//Magicの時は使用、Summonでは召喚する時
    /// <summary>
    /// Set by Destroy(). Update then only fades the card out and removes it.
    /// </summary>
    bool isDestroy;//Stackで破壊される時

    /// <summary>
    /// Target anchoredPosition for the stack flight, taken from the Stack object in GoToStack.
    /// </summary>
    public Vector3 movePosition;
    /// <summary>
    /// Where the card returns when a drag ends. OnEndDrag may switch it between the two search
    /// lists before reparenting.
    /// </summary>
    public Transform defaultParent;
    public Transform nextParent;

    //参照
    Transform transform_Canvas;
    Transform transform_1P_Hand;
    Transform transform_1P_Field;
    Transform transform_2P_Hand;
    Transform transform_2P_Field;
    Transform transform_SearchPanel;
    Transform transform_DeckCards;
    Transform transform_SelectCards;

    /// <summary>
    /// Hover state, tracked only for face-up cards. Update adds to onCursorTime while it is set.
    /// </summary>
    bool onCursor;
    float onCursorTime;//onCursorの経過時間
    bool isShowedInformation;//InformationManagerが出ているかどうか
    private void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
        canvasGroup = GetComponent<CanvasGroup>();
        cardController = GetComponent<CardController>();
        rect = GetComponent<RectTransform>();

        // Starts invisible, and the last line of Update raises alpha toward 1 so a new card fades
        // in.
        canvasGroup.alpha = 0;
        lineRenderer.startWidth = 1;
        lineRenderer.endWidth = 0.1f;
        lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
        lineRenderer.startColor = Color.white;
        lineRenderer.endColor = Color.red;

        // The area transforms are looked up only in BattleScene. Elsewhere they stay null, so the
        // drag handlers return early outside that scene.
        if (SceneManager.GetActiveScene().name == "BattleScene")
        {
            transform_Canvas = GameObject.Find("Canvas").transform;
            transform_1P_Hand = transform_Canvas.Find("1P_Hand").transform;
            transform_1P_Field = transform_Canvas.Find("1P_Field").transform;
            transform_2P_Hand = transform_Canvas.Find("2P_Hand").transform;
            transform_2P_Field = transform_Canvas.Find("2P_Field").transform;
            transform_SearchPanel = transform_Canvas.Find("SearchPanel").transform;
            transform_DeckCards = transform_SearchPanel.Find("SourceCards").transform;
            transform_SelectCards = transform_SearchPanel.Find("DestinationCards").transform;
        }
    }

    private void Start()
    {
        model = cardController.model;
        // defaultParent starts as the parent the card was created under.
        defaultParent = transform.parent;
    }

    // ドラッグを始めた時
    public void OnBeginDrag(PointerEventData eventData)
    {
        if(SceneManager.GetActiveScene().name != "BattleScene") return;

        // Only cards in the player's hand or in either search list can be picked up. Field cards
        // keep their parent and draw an attack line in OnDrag instead.
        if (transform.parent == transform_1P_Hand || transform.parent == transform_DeckCards || transform.parent == transform_SelectCards)
        {
            defaultParent = transform.parent;
            // Lifting the card to its grandparent takes it out of its list so it can follow the
            // pointer. Its local values are kept relative to the new parent.
            transform.SetParent(defaultParent.parent, false);

            // Lets the pointer raycast pass through the dragged card, so the object under it can
            // receive OnDrop.
            canvasGroup.blocksRaycasts = false;
        }
    }

    //ドラッグで動かしている時
    public void OnDrag(PointerEventData eventData)
    {
        if(SceneManager.GetActiveScene().name != "BattleScene") return;

        if (!isActive)
        {
            // For a hand card, defaultParent is the hand. For a search-list card, the current
            // parent is SearchPanel after OnBeginDrag lifted it one level.
            if(defaultParent == transform_1P_Hand || transform.parent == transform_SearchPanel){
                Vector3 worldPoint = Camera.main.ScreenToWorldPoint(eventData.position);//スクリーン座標をワールド座標に変換
                worldPoint.z = 0;
                transform.position = worldPoint;
            }
        }

        //線
        if (!cardController.isBattleNow && !BattleManager.instance.isStackCard && !BattleManager.instance.isAttackCard)
        {
            Vector3[] posInfo;

            // A line appears only for a player-1 field card with at least one action and no bind,
            // during player 1's main phase. Both ends share the depth -9.5.
            if (transform.parent == transform_1P_Field && model.act >= 1 && !model.parameter.bind && BattleManager.instance.gamePhase == BattleManager.GamePhase.Main_1P)
            {
                var mPos = Camera.main.ScreenToWorldPoint(eventData.position);//スクリーン座標をワールド座標に変換
                posInfo = new Vector3[] { new Vector3(transform.position.x,transform.position.y,-9.5f), new Vector3(mPos.x,mPos.y,-9.5f)};
            }
            else
            {
                // Putting both ends at the card's position collapses the line to nothing, which
                // hides it.
                posInfo = new Vector3[] { transform.position, transform.position };
            }

            lineRenderer.SetPositions(posInfo);
        }
    }

    //ドラッグを終えた時
    public void OnEndDrag(PointerEventData eventData)
    {
        if(SceneManager.GetActiveScene().name != "BattleScene") return;

        // Only the pointer's screen height matters, and the fixed thresholds below split the
        // screen into drop zones.
        float mousePos = Input.mousePosition.y;

        if(BattleManager.instance.gamePhase == BattleManager.GamePhase.Main_1P){
            // A hand card released above 200 pixels is played. For example, a release at y = 250
            // plays it if GetCanUseCard allows, while a release at y = 150 sends it back to the
            // hand.
            if (defaultParent == transform_1P_Hand && mousePos > 200)
            {
                //カードを使う（手札から戦場）
                if (BattleManager.instance.GetCanUseCard(model,CardPlayer._1P)){
                    // GoToStack sets isActive, so the reparenting below is skipped and the card
                    // flies to the stack instead of returning to the hand.
                    GoToStack();
                    NetworkManager.instance.Send("UseHand:" + model.name);
                }
            }
            else if(defaultParent == transform_DeckCards && mousePos < 240)
            {
                // Only defaultParent changes here, and the actual move into the other list happens
                // in the reparent step below.
                defaultParent = transform_SelectCards;
                AudioManager.instance.PlaySE("paper");
            }else if(defaultParent == transform_SelectCards && mousePos > 300){
                defaultParent = transform_DeckCards;
                AudioManager.instance.PlaySE("paper");
            }
            // An avatar attack needs an empty opposing field, no pending stack or attack, an
            // action left and no bind. The card must also be a summon or token released above 300
            // pixels.
            if (!BattleManager.instance.isStackCard && !BattleManager.instance.isAttackCard){
                if (model.act > 0 && !model.parameter.bind){
                    if (transform_2P_Field.childCount == 0){
                        if (mousePos > 300)
                        {
                            if (model.cardType == CardType.Summon || model.cardType == CardType.Token)
                            {
                                cardController.AvatarAttack();
                                // The sibling index sent with the message gives the attacker's
                                // position among its siblings.
                                NetworkManager.instance.Send("AvatarAttack:" + transform.GetSiblingIndex().ToString());
                            }
                        }
                    }
                }
            }
        }

        // A card flying to the stack keeps its Canvas parent. Any other card goes back to
        // defaultParent, and the hand is re-sorted when the card returns there.
        if (!isActive)
        {
            transform.SetParent(defaultParent, false);
            if (transform.parent == transform_1P_Hand) GameManager.instance.SortGameObject(transform_1P_Hand);
        }

        //ブロックされるものをもう戻す
        canvasGroup.blocksRaycasts = true;

        //線
        if (!cardController.isBattleNow)
        {
            Vector3[] posInfo = new Vector3[] { transform.position, transform.position };
            lineRenderer.SetPositions(posInfo);
        }

        // Recomputes which cards can be used, since the drag may have spent mana or moved cards.
        BattleManager.instance.CheckCanUse();
    }

    //ドロップされた時
    public void OnDrop(PointerEventData eventData)
    {
        if(SceneManager.GetActiveScene().name != "BattleScene") return;

        if(BattleManager.instance.gamePhase == BattleManager.GamePhase.Main_1P){
            // This card is the drop target, and the dragged object, if it has a CardController, is
            // the attacker.
            CardController attackController = eventData.pointerDrag.GetComponent<CardController>();
            if (attackController != null)
            {
                // The attacker must be on player 1's field with an action left and no bind, and
                // the target must be a card with health above 0 on player 2's field.
                if (attackController.transform.parent == transform_1P_Field && transform.parent == transform_2P_Field && attackController.model.act > 0 && !attackController.model.parameter.bind && model.health > 0){
                    if (attackController.model.cardType == CardType.Summon || attackController.model.cardType == CardType.Token){
                        if (!cardController.isBattleNow && !attackController.isBattleNow && !BattleManager.instance.isStackCard && !BattleManager.instance.isAttackCard){
                            // mobParent is the field opposite the attacker, which is scanned for
                            // guardian cards.
                            Transform mobParent = null;
                            if(attackController.cardPlayer == CardPlayer._1P)
                            {
                                mobParent = transform_2P_Field;
                            }
                            else if(attackController.cardPlayer == CardPlayer._2P)
                            {
                                mobParent = transform_1P_Field;
                            }

                            //相手側に守護カードがあるか確認する
                            bool _IsGuardian = false;
                            foreach (Transform obj in mobParent)
                            {
                                if (obj.GetComponent<CardController>().model.parameter.guardian == true){
                                    _IsGuardian = true;
                                    break;
                                }
                            }
                            // Guardian rule: if the opposite field holds any guardian, only a
                            // guardian may be attacked. For example, with guardian A and ordinary
                            // card B opposite, dropping on A attacks and dropping on B does
                            // nothing.
                            if (cardController.model.parameter.guardian || !_IsGuardian){
                                attackController.Attack(cardController);
                                // Both sibling indexes are sent, giving attacker and target by
                                // their positions.
                                NetworkManager.instance.Send("Attack:" + attackController.transform.GetSiblingIndex().ToString() + "," + transform.GetSiblingIndex().ToString());
                            }
                        }
                    }
                }
            }
        }

        BattleManager.instance.CheckCanUse();
    }
    

    public void GoToStack()
    {
        // Fetched lazily so GoToStack also works when it is called before Start has run.
        if (cardController == null) cardController = GetComponent<CardController>();
        if (model == null) model = cardController.model;
        cardController.isCanUse = false;
        cardController.isBack = false;
        // playerData ends up pointing at the owner's PlayerData held by BattleManager, so the cost
        // deduction below changes that object's mana.
        PlayerData playerData = new PlayerData();
        if(cardController.cardPlayer == CardPlayer._1P)
        {
            playerData = BattleManager.instance.playerData_1P;
        }
        else if (cardController.cardPlayer == CardPlayer._2P)
        {
            playerData = BattleManager.instance.playerData_2P;
        }
        

        // While isStackCard is set, the click, drag and drop handlers skip attacks and ability
        // use. StackExecutionWait counts cards still in flight and is decremented in Update when
        // the card arrives.
        BattleManager.instance.isStackCard = true;
        StackManager.instance.StackExecutionWait += 1;

        // Mana is spent only for cards played from the hand. Other stack execution types put the
        // card on the stack without paying its cost.
        if(cardController.stackExecutionType == StackExecutionType.UseHand)
        {
            playerData.cost -= model.cost;
        }

        isActive = true;
        // The card is lifted to the Canvas root and given the Stack's anchoredPosition as its
        // flight target.
        defaultParent = GameObject.Find("Canvas").transform;
        nextParent = transform_1P_Field;
        var stackPositionObj = GameObject.Find("Stack").GetComponent<RectTransform>();
        movePosition = stackPositionObj.anchoredPosition;
        transform.SetParent(defaultParent, false);

        AudioManager.instance.PlaySE("entry");
    }

    private void Update()
    {
        if (isDestroy)
        {
            // Fades at rate 15 per second. Once the card is nearly invisible, the object is
            // destroyed and the information panel is closed. The return skips hover and movement
            // handling.
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0, Time.deltaTime * 15);
            if (canvasGroup.alpha < 0.01f)
            {
                Destroy(gameObject);
                GameManager.instance.CardInformationClose();
            }
            return;
        }
        else
        {
            // After more than one second over a face-up card, the information panel opens once and
            // stays open until OnPointerExit closes it.
            if(!isShowedInformation){
                if (onCursor)
                {
                    onCursorTime += Time.deltaTime;
                }
                if(onCursorTime > 1)
                {
                    onCursorTime = 0;
                    GameManager.instance.CardInformationOpen(model);
                    isShowedInformation = true;
                }
            }
        }
        
        if (isActive)
        {
            // Each frame moves the card by a fraction Time.deltaTime * 15 of the remaining
            // distance. At 60 fps that fraction is 0.25, so a 100-unit gap shrinks to 75, then
            // 56.25, and falls under 0.1 after about 24 frames.
            Vector3 pos = rect.anchoredPosition;
            pos.x = Mathf.Lerp(pos.x, movePosition.x, Time.deltaTime * 15);
            pos.y = Mathf.Lerp(pos.y, movePosition.y, Time.deltaTime * 15);
            pos.z = Mathf.Lerp(pos.z, movePosition.z, Time.deltaTime * 15);
            rect.anchoredPosition = pos;

            Vector2 scale = rect.localScale;
            scale.x = Mathf.Lerp(scale.x, 1, Time.deltaTime * 15);
            scale.y = Mathf.Lerp(scale.y, 1, Time.deltaTime * 15);
            rect.localScale = scale;

            // Once x and y are both within 0.1, the card is reparented to Stack at a fixed slot
            // with scale 1. Its wait count is released and StackManager is asked to execute.
            if (Mathf.Abs(movePosition.x - pos.x) < 0.1f && Mathf.Abs(movePosition.y - pos.y) < 0.1f)
            {
                transform.SetParent(GameObject.Find("Stack").transform, false);
                rect.anchoredPosition = new Vector3(125,-175,0);
                rect.localScale = new Vector2(1,1);
                isActive = false;
                StackManager.instance.StackExecutionWait -= 1;
                StackManager.instance.StackExecution();
            }
        }
        // Fades in from the alpha of 0 set in Awake, on every frame outside the destroy path.
        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1, Time.deltaTime * 10);
    }

    /// <summary>
    /// Does not remove the card at once and only starts the fade-out handled in Update. The
    /// Destroy(gameObject) call in Update resolves to Object.Destroy, not to this method.
    /// </summary>
    public void Destroy()
    {
        isDestroy = true;
    }

    // クリック
    public void OnPointerClick(PointerEventData eventData)
    {
        if(eventData.button == PointerEventData.InputButton.Left){
            if(SceneManager.GetActiveScene().name == "BattleScene"){
                // In battle, each left click first goes to ability target selection and sacrifice
                // selection, before the stack and attack guard, so those choices still work while
                // a card resolves.
                BattleManager.instance.nowSelectCardController = cardController;
                AbilityManager.instance.FieldSelect_Card(cardController);
                SacrificeManager.instance.SelectSacrifice(cardController);
                if (BattleManager.instance.isStackCard || BattleManager.instance.isAttackCard) return;

                // Activating an ability needs the card on player 1's field, usable, with its
                // sacrifice requirement met. The message is sent before the ability runs locally.
                if (transform.parent == GameObject.Find("1P_Field").transform && cardController.isCanUse && SacrificeManager.instance.CheckCanSacrifice(model.useAbility.sacrifice,model,CardPlayer._1P))
                {
                    NetworkManager.instance.Send("UseAbility:" + transform.GetSiblingIndex().ToString());
                    cardController.UseAbility();
                }
            }
        }
    }
    public void OnPointerEnter(PointerEventData eventData){
        // Face-down cards never start the hover timer.
        if(!cardController.isBack){
            onCursor = true;
        }
        // In PackScene the first hover flips a face-down card. Commons and epics get a different
        // zoom and sound, and other rarities flip with no effect.
        if(SceneManager.GetActiveScene().name == "PackScene" && cardController.isBack){
            cardController.isBack = false;
            if(cardController.model.rarity == Rarity.COMMON){
                GetComponent<HighlightZoom>().Highlight(0.3f,1f,1.05f);
                AudioManager.instance.PlaySE("paper");
            }
            else if(cardController.model.rarity == Rarity.EPIC){
                GetComponent<HighlightZoom>().Highlight(0.5f,1f,1.25f);
                AudioManager.instance.PlaySE("epic");
                PackManager.instance.OpenEpicCard();
            }
        }
    }
    public void OnPointerExit(PointerEventData eventData){
        // Leaving resets the timer, so a full second of continuous hover is needed each time.
        onCursor = false;
        onCursorTime = 0;
        if(isShowedInformation){
            GameManager.instance.CardInformationClose();
            isShowedInformation = false;
        }
    }
}
