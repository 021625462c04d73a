/// <summary>
/// Main, BGM and sound-effect volume levels, with defaults 50, 10 and 30.
/// </summary>
public class AudioConfig
{
    public int Main_Volume = 50;
    public int BGM_Volume = 10;
    public int SE_Volume = 30;
}
