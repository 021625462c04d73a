//スタック時に発揮する効果
public enum StackExecutionType
{
    /// <summary>
    /// UseHand is 0, so an unset StackExecutionType reads as UseHand.
    /// </summary>
    UseHand,
    Chain,
    Ability,
}
