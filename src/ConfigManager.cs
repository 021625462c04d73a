/*
 * Keeps the volume settings in static fields and stores them in an INI file under the game's data
 * folder through the Windows profile-string functions. ConfigSetup runs once: it loads the file if
 * present and otherwise writes the defaults. Loading pushes the new values to AudioManager, and
 * the volume getters turn the stored levels into playback factors.
 */
using UnityEngine;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

//ゲームの設定を保存するクラス
public class ConfigManager
{
    private static ConfigManager m_Instance = null;
    private static ConfigManager Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new ConfigManager();
            }

            return m_Instance;
        }
    }

    /// <summary>
    /// Static initializers run in textual order, so directoryPath is set before filePath uses it.
    /// </summary>
    static string directoryPath = Application.dataPath + "/save";
    static string filePath = directoryPath + "/config.ini";

    public static GameConfig gameConfig = new GameConfig();
    public static AudioConfig audioConfig = new AudioConfig();

    [DllImport("kernel32")]
    private static extern long WritePrivateProfileString(string name, string key, string val, string filePath);
 
    [DllImport("kernel32")]
    private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

    static bool isSetuped = false;

    public static void ConfigSetup()
    {
        if(isSetuped) return;
        isSetuped = true;
        // Load returns 0 only when the file is missing, and in that case the defaults in
        // audioConfig are written out.
        if(Load() == 0) Save();
    }

    public static void Save()
    {
        DirectoryInfo dir = new DirectoryInfo(directoryPath);
        dir.Create();

        Write("AudioConfig","Main_Volume",audioConfig.Main_Volume.ToString());
        Write("AudioConfig","BGM_Volume",audioConfig.BGM_Volume.ToString());
        Write("AudioConfig","SE_Volume",audioConfig.SE_Volume.ToString());
    }

    public static int Load()
    {
        if(!File.Exists(filePath)) return 0;
        
        // Each key must be present and numeric, because a missing key reads back as an empty
        // string and int.Parse then throws.
        audioConfig.Main_Volume = int.Parse( Read("AudioConfig","Main_Volume") );
        audioConfig.BGM_Volume = int.Parse( Read("AudioConfig","BGM_Volume") );
        audioConfig.SE_Volume = int.Parse( Read("AudioConfig","SE_Volume") );
        AudioManager.instance.UpdateConfig();
        return 1;
    }

    public static void Write(string name, string key, string value)
    {
        WritePrivateProfileString(name,key,value,filePath);
    }

    public static string Read(string name, string key)
    {
        // Values are read into a 255-character buffer, so longer values are cut off.
        StringBuilder tmp = new StringBuilder(255);
        GetPrivateProfileString(name,key,"",tmp,255,filePath);
        return tmp.ToString();
    }

    public static float GetSEVolume()
    {
        // The main and SE levels are multiplied and then divided by 10000. With the defaults, 50 *
        // 30 / 10000 = 0.15.
        return (audioConfig.Main_Volume * audioConfig.SE_Volume) / 10000f;
    }

    public static float GetBGMVolume()
    {
        return (audioConfig.Main_Volume * audioConfig.BGM_Volume) / 10000f;
    }
}
