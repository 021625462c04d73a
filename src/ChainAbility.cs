/// <summary>
/// Pairs a trigger with the Ability it runs. The trigger gives its target scope, a tag filter and
/// the timing type.
/// </summary>
[System.Serializable]
public class ChainAbility
{
    public ChainTiming chainTiming;
    public Ability ability;

    [System.Serializable]
    public class ChainTiming
    {
        public ChainTargetType chainTargetType;
        public string chainTargetTags;
        public ChainTimingType chainTimingType;
        
        public enum ChainTargetType { THIS, ALL }
        public enum ChainTimingType { Samon, Magic, Attack, Destroy, Standby }
    }
}
