/*
 * Resolves the card stack: cards held as children of this object are executed last in, first out
 * by one coroutine. For each top card it shows a cursor at the card's source field card and stores
 * the stats AbilityManager uses for its calculations. It then pays any sacrifice and either
 * creates the summoned card or runs the ability, for the local player, the AI or the network
 * opponent. After the card is destroyed, magic cards go to the trash and chain abilities on the
 * field are triggered. Each pass waits while StackExecutionWait is above zero, and
 * BattleManager.isStackCard stays true for the whole run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StackManager : MonoBehaviour
{
    //インスタンス化
    public static StackManager instance;

    //プロパティ
    /// <summary>
    /// カードがスタック上でのコンボが終了するまでの待ち時間
    /// </summary>
    public int StackExecutionWait { get; set; } = 0;

    [SerializeField] private GameObject stackCursorIcon;

    //キャッシュ
    private BattleManager battleManager;
    private GameManager gameManager;
    private SacrificeManager sacrificeManager;
    private AIManager aiManager;
    private AbilityManager abilityManager;
    private Transform canvasTransform;
    private Transform transform_1P_Hand;
    private Transform transform_1P_Field;
    private Transform transform_2P_Hand;
    private Transform transform_2P_Field;
    private GameObject searchPanel;

    //スタック上にある全てのカードの効果を発動しているかどうか
    private bool isRunning = false;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        //キャッシュ
        canvasTransform = GameObject.Find("Canvas").transform;
        // The scene needs a Canvas object with these four areas and SearchPanel as direct
        // children. Find returns null for a missing child, and reading from that result then
        // throws.
        transform_1P_Hand = canvasTransform.Find("1P_Hand").transform;
        transform_1P_Field = canvasTransform.Find("1P_Field").transform;
        transform_2P_Hand = canvasTransform.Find("2P_Hand").transform;
        transform_2P_Field = canvasTransform.Find("2P_Field").transform;
        searchPanel = canvasTransform.Find("SearchPanel").gameObject;
    }

    private void Start()
    {
        // Singleton references are read in Start, after their Awake calls have set them.
        battleManager = BattleManager.instance;
        gameManager = GameManager.instance;
        sacrificeManager = SacrificeManager.instance;
        aiManager = AIManager.instance;
        abilityManager = AbilityManager.instance;
    }


    //自身の子オブジェクトの数を返す
    public int GetStackCount()
    {
        // The stack is this object's children, and the last child is the top.
        return transform.childCount;
    }

    //スタック発動用コルーチンを始める
    public void StackExecution()
    {
        // The flag is set even when a run is already active. In that case the new coroutine exits
        // at once, and the running one clears the flag when it finishes.
        battleManager.isStackCard = true;
        StartCoroutine(StackExecutionCoroutine());
    }

    //一番上のカードが消滅するのを追うコルーチン
    private IEnumerator StackExecutionCoroutine()
    {
        //何度も呼ばれることを防ぐように
        if (isRunning)
        {
            // A call during an active run does nothing. Cards added meanwhile are still resolved
            // because the loop below rereads the child count on each pass.
            yield break;
        }
        isRunning = true;

        //前のスタックの効果発動が終わるまで待機
        while (StackExecutionWait > 0)
        {
            yield return null;
        }

        //どんどん生成されたカードがStackの上に積まれる為、それを全て削除するまで while で実行する
        while (GetStackCount() > 0)
        {
            AudioManager.instance.PlaySE("keyitem");
            //一番上に積まれているカードを取得する
            CardController card = transform.GetChild(GetStackCount() - 1).GetComponent<CardController>();

            //フィールドのカード = 召喚条件や効果の場合は、左に選択中マークを生成する
            GameObject cursor = null;
            if (card.thisFieldCard != null)
            {
                // The source field card's cost, attack and health go into calc_this, and a chain
                // model's stats go into calc_chain, before any ability runs.
                AbilityManager.instance.calc_this_cost = card.thisFieldCard.model.cost;
                AbilityManager.instance.calc_this_attack = card.thisFieldCard.model.attack;
                AbilityManager.instance.calc_this_health = card.thisFieldCard.model.health;
                cursor = Instantiate(stackCursorIcon, canvasTransform, false);
                cursor.GetComponent<FollowPosition>().Follow(card.thisFieldCard.transform);
            }

            //chainAbilitiesの効果の場合は、計算用の値を更新する
            //typeがChainAbilitiesなら、計算用の値にそれぞれ作られたカードの情報を突っ込む
            if (card.chainModel != null)
            {
                AbilityManager.instance.calc_chain_cost = card.chainModel.cost;
                AbilityManager.instance.calc_chain_attack = card.chainModel.attack;
                AbilityManager.instance.calc_chain_health = card.chainModel.health;
            }


            //もし効果が召喚時効果なら生贄に捧げる
            CardController samonCard = null;
            // A card played from hand pays its sacrifice before it takes effect. The choice comes
            // from the local player, from the AI, or from the network when the AI is off.
            if (card.stackExecutionType == StackExecutionType.UseHand)
            {
                //参加者ナンバーを生贄に捧げるカードを取得する
                if (card.cardPlayer == CardPlayer._1P) yield return sacrificeManager.Sacrifice_1P(card.model.sacrifice);
                if (card.cardPlayer == CardPlayer._2P)
                {
                    if (gameManager.isUseAI)
                    {
                        yield return aiManager.Sacrifice_AI(card.model.sacrifice);
                    }
                    else
                    {
                        yield return sacrificeManager.Sacrifice_2P(card.model.sacrifice);
                    }
                }
            }

            if (card.stackExecutionType == StackExecutionType.UseHand)
            {
                //効果処理
                Transform fieldTransform = null;
                if(card.cardPlayer == CardPlayer._1P) fieldTransform = transform_1P_Field;
                if (card.cardPlayer == CardPlayer._2P) fieldTransform = transform_2P_Field;

                // Summon and artifact cards create a card of the same name on the owner's field,
                // while other types played from hand run their ability instead.
                if (card.model.cardType == CardType.Summon || card.model.cardType == CardType.Artifact)
                {
                    samonCard = battleManager.CreateCard(fieldTransform, card.model.name, card.cardPlayer);
                }
                else if (card.cardPlayer == CardPlayer._1P)
                {
                    yield return abilityManager.CheckAbility_1P(card.model.ability);
                }
                else if (card.cardPlayer == CardPlayer._2P)
                {
                    if (gameManager.isUseAI)
                    {
                        yield return aiManager.CheckAbility_AI(card.model.ability);
                    }
                    else
                    {
                        yield return abilityManager.CheckAbility_2P(card.model.ability);
                    }
                }
            }

            //もし効果がチェイン効果なら能力処理を発動
            if (card.stackExecutionType == StackExecutionType.Chain)
            {
                // A chain entry runs the ability at chainAbilityNumber in the model's
                // chainAbilities after a half-second pause, passing along the source field card.
                yield return new WaitForSeconds(0.5f);
                //既にフィールドに存在しているカードを、「あなた」の影響をもつカード号 card.model.ability
                Ability ability = card.model.chainAbilities[card.chainAbilityNumber].ability;

                if (card.cardPlayer == CardPlayer._1P) yield return abilityManager.CheckAbility_1P(ability, card.thisFieldCard);
                if (card.cardPlayer == CardPlayer._2P)
                {
                    if (gameManager.isUseAI)
                    {
                        yield return aiManager.CheckAbility_AI(ability, card.thisFieldCard);
                    }
                    else
                    {
                        yield return abilityManager.CheckAbility_2P(ability, card.thisFieldCard);
                    }
                }
            }

            //もし効果がアビリティいずなら能力処理を発動
            if (card.stackExecutionType == StackExecutionType.Ability)
            {
                // An activated ability pays the sacrifice set in useAbility first, then runs the
                // model's main ability.
                if (card.cardPlayer == CardPlayer._1P) yield return sacrificeManager.Sacrifice_1P(card.model.useAbility.sacrifice);
                if (card.cardPlayer == CardPlayer._2P)
                {
                    if (gameManager.isUseAI)
                    {
                        yield return aiManager.Sacrifice_AI(card.model.useAbility.sacrifice);
                    }
                    else
                    {
                        yield return sacrificeManager.Sacrifice_2P(card.model.useAbility.sacrifice);
                    }
                }

                yield return new WaitForSeconds(0.5f);
                //既にフィールドに存在しているカードを、「あなた」の影響をもつカード号 card.model.ability
                Ability ability = card.model.ability;

                if (card.cardPlayer == CardPlayer._1P) yield return abilityManager.CheckAbility_1P(ability, card.thisFieldCard);
                if (card.cardPlayer == CardPlayer._2P)
                {
                    if (gameManager.isUseAI)
                    {
                        yield return aiManager.CheckAbility_AI(ability, card.thisFieldCard);
                    }
                    else
                    {
                        yield return abilityManager.CheckAbility_2P(ability, card.thisFieldCard);
                    }
                }
            }

            //スタックから消滅
            card.Destroy();

            //きっちり目に消滅を確認
            while (card != null)
            {
                yield return null;
            }

            // After Destroy, the card compares equal to null, but fields such as model can still
            // be read, so its type and owner still decide the trash list.
            if (card.model.cardType == CardType.Magic)
            {
                //カードをトラッシュに送る
                if (card.cardPlayer == CardPlayer._1P) battleManager.playerData_1P.trash.Add(card.model.name);
                if (card.cardPlayer == CardPlayer._2P) battleManager.playerData_2P.trash.Add(card.model.name);
            }

            //==========チェインタイミングの効果発動処理==========

            if (card.stackExecutionType == StackExecutionType.UseHand)
            {
                // A summon triggers the new field card's own Samon-timing chain abilities first,
                // then those of the owner's other field cards. Artifacts trigger no chain here.
                if (card.model.cardType == CardType.Summon)
                {
                    //召喚したカードが持つチェインタイミングの効果処理
                    //フィールドにあなたがコントロールしている（自身の効果）[Samon]の影響を受けるカードがあるか
                    abilityManager.CheckThisChainAbility(samonCard, ChainAbility.ChainTiming.ChainTimingType.Samon);

                    //フィールドにあなたがコントロールしている（あなたの効果）[Samon]の影響を受けるカードがあるか
                    abilityManager.CheckFieldChainAbility(card.cardPlayer, card.model, ChainAbility.ChainTiming.ChainTimingType.Samon);
                }

                if (card.model.cardType == CardType.Magic)
                {
                    //フィールドにあなたがコントロールしている(あなたの効果)[Magic]の影響を受けるカードがあるか
                    abilityManager.CheckFieldChainAbility(card.cardPlayer, card.model, ChainAbility.ChainTiming.ChainTimingType.Magic);
                }
            }

            //スタックから削除されたのを、相手も分かるようにするには、1フレーム要する為 => StackExecutionWait を追加して、対応（設計的にも強引ではある。）
            yield return null;

            //以前の召喚時効果が終わるまで待機する
            while (StackExecutionWait > 0)
            {
                // The next card waits while StackExecutionWait is above zero, so whatever raised
                // it can finish first.
                yield return null;
            }

            // Card playability is recomputed after each resolved card, before that card's cursor
            // is removed.
            battleManager.CheckCanUse();
            if (cursor != null) Destroy(cursor);
            cursor = null;
            samonCard = null;
        }

        //isRunning を戻す
        isRunning = false;
        // Both flags are cleared only once the stack is empty.
        battleManager.isStackCard = false;
    }
}
