//スタック時に発揮する効果 (手札から使われたカードは UseHand / Samon / Hand のいずれの名前でも同じ値)
public enum StackExecutionType
{
    UseHand,
    Samon = UseHand,
    Hand = UseHand,
    Chain,
    Ability,
}
