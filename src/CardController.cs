/*
 * Runs one card in play: it holds the card's runtime model, view and movement, runs fights against
 * other cards or the opposing avatar as coroutines, and takes the card off the field by bounce or
 * destruction. An attack first changes health on the models, then refreshes the views, shows
 * damage, applies lifesteal and fires attack-timing chain abilities through AbilityManager.
 * BattleManager supplies effects, avatar damage, card creation and player data, and its
 * isAttackCard flag stays true while an attack coroutine runs. Update matches the glow and face
 * objects to the flags every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CardController : MonoBehaviour
{
    public CardView view;
    public CardModel model;
    public CardMovement move;

    private GameObject act;               //行動可能時に発光するオブジェクト
    private GameObject canUse;            //使用可能時に発光するオブジェクト
    private GameObject select;            //選択時に発光するオブジェクト

    private GameObject front;             //カード表時に表示するオブジェクト
    private GameObject back;              //カード裏時に表示するオブジェクト

    public bool isBattleNow { get; set; } = false; //カードが戦闘時かどうか

    public bool isSelected { get; set; } = false; //カードが選択中かどうか

    public bool isCanUse { get; set; } = false; //カードが使用可能状態かどうか

    public bool isBack { get; set; } = false; //カードが裏向きかどうか

    public bool isToken { get; set; } = false; //カードがトークンかどうか

    public bool isDestroyed { get; set; } = false; //無駄な破壊が起こらないように

    public CardController thisFieldCard { get; set; } = null; //スタックとして場のカードの参照を持つ

    public CardModel chainModel { get; set; } = null; //チェーン時のカード情報

    public int chainAbilityNumber{ get; set; } = -1; //スタック時に能力発揮時の保存

    public CardPlayer cardPlayer{ get; set; } //このカードの所持プレイヤー

    public StackExecutionType stackExecutionType { get; set; }  //スタックの時どの効果を発揮するか

    private LineRenderer lineRenderer;    //攻撃ラインを表示するため

    private void Awake()
    {
        view = GetComponent<CardView>();
        move = GetComponent<CardMovement>();
        // The children must be named Act, CanUse, Select, Front and Back; if one is missing, Find
        // returns null and reading gameObject throws.
        act = transform.Find("Act").gameObject;
        canUse = transform.Find("CanUse").gameObject;
        select = transform.Find("Select").gameObject;

        front = transform.Find("Front").gameObject;
        back = transform.Find("Back").gameObject;
        lineRenderer = transform.GetComponent<LineRenderer>();
    }

    public void Init(string cardName,CardPlayer cardPlayer)
    {
        // Finds the card asset by name in the database, then calls the asset overload.
        this.Init(DatabaseManager.instance.GetCardDatabase()[cardName], cardPlayer);
    }

    /// <summary>
    /// Gets view, move and lineRenderer again so the card can be set up before Awake has run; the
    /// model is built fresh from the asset, so battle changes to its values stay off the asset.
    /// </summary>
    public void Init(CardEntiy cardEntiy, CardPlayer cardPlayer)
    {
        gameObject.name = cardEntiy.name;
        view = GetComponent<CardView>();
        move = GetComponent<CardMovement>();
        lineRenderer = transform.GetComponent<LineRenderer>();
        this.cardPlayer = cardPlayer;

        model = new CardModel(cardEntiy);
        view.Show(model);
    }

    public void Attack(CardController target)
    {
        StartCoroutine(AttackCoroutine(target));
    }

    /// <summary>
    /// Order of steps: spend one act, draw the attack line, wait 0.3 s, apply both sides' damage,
    /// resolve deathtouch and trample, then hide the line and refresh views and abilities.
    /// </summary>
    IEnumerator AttackCoroutine(CardController target)
    {
        BattleManager.instance.isAttackCard = true;
        BattleManager.instance.DamageEffect(transform, target.transform);
        // The act is spent before any damage, so an attacker that dies has still used its action.
        model.act--;
        isBattleNow = true;
        target.isBattleNow = true;

        // Waits one frame before reading both positions for the attack line.
        yield return null;
        Vector3[] vector3 = new Vector3[] { new Vector3(transform.position.x, transform.position.y, -9.5f), new Vector3(target.transform.position.x, target.transform.position.y, -9.5f) };
        lineRenderer.SetPositions(vector3);
        yield return new WaitForSeconds(0.3f);

        //相手が攻撃側にダメージを与える
        int myDamage = Mathf.Max(0, target.model.attack - model.parameter.armor);
        // Counter damage is the target's attack minus this card's armor, never below 0: target
        // attack 3 against armor 1 deals 2, against armor 4 deals 0.
        model.health -= myDamage;

        // Deathtouch destroys the target whatever the damage, before this card's damage to it is
        // applied.
        if (model.parameter.deathtouch)
        {
            target.Destroy();
        }


        //自分が相手にダメージを与える
        int enemyDamage = Mathf.Max(0, model.attack - target.model.parameter.armor);
        // Overflow is measured against the target's health before the hit: attack 5 against armor
        // 2 and health 1 gives enemyDamage 3 and carryOver 2.
        int carryOver = Mathf.Max(0, enemyDamage - target.model.health);
        target.model.health -= enemyDamage;

        // A target with deathtouch destroys this card in return, so both cards can fall in the
        // same exchange.
        if (target.model.parameter.deathtouch)
        {
            Destroy();
        }

        //トランプル
        if (carryOver > 0 && model.parameter.trample)
        {
            // Trample sends the overflow to the opposing avatar, and the coroutine waits until
            // that avatar damage has finished.
            if (cardPlayer == CardPlayer._1P)
            {
                yield return BattleManager.instance.AvatarDamage_2P(carryOver);
            }
            else if (cardPlayer == CardPlayer._2P)
            {
                yield return BattleManager.instance.AvatarDamage_1P(carryOver);
            }
        }

        isBattleNow = false;
        target.isBattleNow = false;
        // Putting both line ends on this card hides the attack line without turning off the
        // renderer.
        vector3 = new Vector3[] { new Vector3(transform.position.x, transform.position.y, -9.5f), new Vector3(transform.position.x, transform.position.y, -9.5f) };
        lineRenderer.SetPositions(vector3);

        AudioManager.instance.PlaySE("attack");

        target.view.Show(target.model);
        BattleManager.instance.DamageShowText(target.transform, enemyDamage);
        // Counter damage text shows only when the target is Summon or Token, although myDamage was
        // applied whatever the target's type.
        if (target.model.cardType == CardType.Summon || target.model.cardType == CardType.Token)
        {
            BattleManager.instance.DamageShowText(transform, myDamage);
        }
        // The 0.6 s pause lets a dying target's damage be seen before the rest resolves; a card
        // already destroyed (deathtouch) skips it, since its fade would end this coroutine first.
        if (target.model.health<=0 && !isDestroyed)
        {
            yield return new WaitForSeconds(0.6f);
        }

        view.Show(model);

        // Lifesteal heals by the card's full attack, not by the damage dealt, and only for a side
        // still above 0 health and not destroyed: a survivor at 2 health with attack 3 ends at 5.
        if (target.model.health > 0 && !target.isDestroyed && target.model.parameter.lifeSteal)
        {
            target.model.health += target.model.attack;
            target.view.Show(target.model);
        }
        if (model.health > 0 && !isDestroyed && model.parameter.lifeSteal)
        {
            model.health += model.attack;
            view.Show(model);
        }

        // Attack-timing abilities fire only if this card survived (not destroyed by deathtouch); the
        // field check gets a model copy that holds the attacker's values at this moment.
        if(model.health > 0 && !isDestroyed)
        {
            //攻撃時発動能力
            AbilityManager.instance.CheckThisChainAbility(this, ChainAbility.ChainTiming.ChainTimingType.Attack);
            AbilityManager.instance.CheckFieldChainAbility(cardPlayer,model.Copy(), ChainAbility.ChainTiming.ChainTimingType.Attack);

            yield return new WaitForSeconds(0.2f);
        }

        // Hand and field usability are worked out again last, after health and abilities have
        // settled.
        BattleManager.instance.CheckCanUseHand();
        BattleManager.instance.CheckCanUseField();

        // The flag is cleared only at the very end, so it stays true through every wait in the
        // coroutine.
        BattleManager.instance.isAttackCard = false;
    }

    /// <summary>
    /// Puts a new card with the same name into the owner's hand, so damage and other model changes
    /// are lost; isDestroyed makes a later Destroy do nothing, and no trash entry or destroy
    /// ability is produced.
    /// </summary>
    public void Bounce()
    {
        if (isDestroyed)
            return;
        move.Destroy();
        isDestroyed = true;

        Transform player = null;
        if (cardPlayer == CardPlayer._1P)
        {
            player = GameObject.Find("1P_Hand").transform;
        }
        else if (cardPlayer == CardPlayer._2P)
        {
            player = GameObject.Find("2P_Hand").transform;
        }

        BattleManager.instance.CreateCard(player, model.name, cardPlayer);
        AudioManager.instance.PlaySE("cancel");
    }

    /// <summary>
    /// The guard makes repeat calls do nothing. Destroy-timing abilities and trash entries happen
    /// only in BattleScene and only for a card whose parent is a field; anywhere else the card is
    /// just removed and flagged.
    /// </summary>
    public void Destroy()
    {
        if (isDestroyed)
            return;

        move.Destroy();

        if (SceneManager.GetActiveScene().name == "BattleScene")
        {
            if (transform.parent == GameObject.Find("1P_Field").transform || transform.parent == GameObject.Find("2P_Field").transform)
            {
                //破壊された時発動能力
                AbilityManager.instance.CheckThisChainAbility(this, ChainAbility.ChainTiming.ChainTimingType.Destroy);
                AbilityManager.instance.CheckFieldChainAbility(cardPlayer, model.Copy(), ChainAbility.ChainTiming.ChainTimingType.Destroy);
                // Only Summon and Artifact names go to the trash, so tokens and other types leave
                // no record there.
                if (model.cardType == CardType.Summon || model.cardType == CardType.Artifact)
                {
                    //カードが墓場に行くとき（その場にとどまった場合）
                    if (cardPlayer == CardPlayer._1P)
                    {
                        BattleManager.instance.playerData_1P.trash.Add(model.name);
                    }
                    else if (cardPlayer == CardPlayer._2P)
                    {
                        BattleManager.instance.playerData_2P.trash.Add(model.name);
                    }
                }
            }
        }

        // The flag is set on every path that reaches this line, after the abilities have been
        // checked.
        isDestroyed = true;
    }

    public void AvatarAttack()
    {
        StartCoroutine(AvatarAttackCoroutine());
    }

    /// <summary>
    /// Attacks the opposing avatar, found by name from the owner: the avatar takes the card's full
    /// attack with no armor step, and the attacker takes no damage back.
    /// </summary>
    IEnumerator AvatarAttackCoroutine()
    {
        BattleManager.instance.isAttackCard = true;
        Transform target = null;
        if (cardPlayer == CardPlayer._1P)
        {
            target = GameObject.Find("2P_Avatar").transform;
        }
        else if (cardPlayer == CardPlayer._2P)
        {
            target = GameObject.Find("1P_Avatar").transform;
        }
        BattleManager.instance.DamageEffect(transform, target.transform);

        model.act--;

        isBattleNow = true;
        yield return null;

        Vector3 targetPosition = target.transform.position;
        targetPosition.z = -9.5f;

        Vector3[] vector3 = new Vector3[] { new Vector3(transform.position.x, transform.position.y, -9.5f), targetPosition };
        lineRenderer.SetPositions(vector3);

        yield return new WaitForSeconds(0.3f);


        // Here lifesteal heals by the attack value before the avatar damage runs.
        if (model.parameter.lifeSteal)
        {
            model.health += model.attack;
            view.Show(model);
        }

        if (cardPlayer == CardPlayer._1P)
        {
            yield return BattleManager.instance.AvatarDamage_2P(model.attack);
        }
        else if (cardPlayer == CardPlayer._2P)
        {
            yield return BattleManager.instance.AvatarDamage_1P(model.attack);
        }

        yield return new WaitForSeconds(0.3f);

        vector3 = new Vector3[] { new Vector3(transform.position.x, transform.position.y, -9.5f), new Vector3(transform.position.x, transform.position.y, -9.5f) };
        lineRenderer.SetPositions(vector3);

        isBattleNow = false;

        // Attack abilities always fire here, since nothing in this exchange lowers the attacker's
        // health.
        AbilityManager.instance.CheckThisChainAbility(this, ChainAbility.ChainTiming.ChainTimingType.Attack);
        AbilityManager.instance.CheckFieldChainAbility(cardPlayer, model.Copy(), ChainAbility.ChainTiming.ChainTimingType.Attack);

        BattleManager.instance.isAttackCard = false;
    }

    /// <summary>
    /// Takes the ability cost from the owner's player data and the act price from this card, then
    /// refreshes usability before the stack entry is made.
    /// </summary>
    public void UseAbility()
    {
        PlayerData player = null;
        if (cardPlayer == CardPlayer._1P)
        {
            player = BattleManager.instance.playerData_1P;
        }
        else if (cardPlayer == CardPlayer._2P)
        {
            player = BattleManager.instance.playerData_2P;
        }

        player.cost -= model.useAbility.cost;
        model.act -= model.useAbility.act;
        BattleManager.instance.CheckCanUse();

        // The spawned same-named card starts at this card's position, anchored top-left at 0.75
        // scale, and is marked as an Ability entry with thisFieldCard pointing back to the field
        // card that owns the ability.
        CardController tempCard = BattleManager.instance.CreateCard(GameObject.Find("Canvas").transform, model.name, cardPlayer);
        tempCard.transform.position = transform.position;
        RectTransform rectTransform = tempCard.GetComponent<RectTransform>();
        rectTransform.SetAnchorWithKeepingPosition(new Vector2(0,1), new Vector2(0, 1));
        rectTransform.localScale = new Vector2(0.75f,0.75f);
        tempCard.stackExecutionType = StackExecutionType.Ability;
        tempCard.thisFieldCard = this;

        tempCard.move.GoToStack();
 
        // The stack runs right after the entry is moved onto it.
        StackManager.instance.StackExecution();
    }

    void Update()
    {
        canUse.SetActive(isCanUse);
        // The act glow needs act above 0, no bind, and a Summon or Token type; front and back are
        // always shown opposite each other.
        act.SetActive(model.act > 0 && !model.parameter.bind && (model.cardType == CardType.Summon || model.cardType == CardType.Token));
        select.SetActive(isSelected);
        back.SetActive(isBack);
        front.SetActive(!isBack);
    }
}
