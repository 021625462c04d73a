/*
 * Saves and loads player progress as an encrypted file under Application.persistentDataPath. Save
 * copies GameManager fields into a SaveData, serializes it to JSON, and encrypts it with AES-CBC.
 * A fresh random IV string is written in front of the Base64 ciphertext. Load reverses these steps
 * and copies the fields back. Load and Delete return 1 on success and 0 when there is no file, and
 * Load returns -1 when decryption or parsing fails.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.Security.Cryptography;

//セーブデータ保存専用の構造体みたいな
[Serializable]
public class SaveData
{
    //プレイヤー保存データ↓
    public string playerName;
    public Dictionary<string,string> friendList;//名前とIPアドレス

    public Dictionary<string,int> cardNumber;//所持カードデータ
    public Dictionary<string,int> packNumber;//所持パックデータ

    public string useDeckName;//今使ってるデッキ
    public Dictionary<string,List<string>> deckPreset;//デッキデータ

    /// <summary>
    /// JSON keys come from these field names, so if a field is renamed, existing saves load it as
    /// its default value.
    /// </summary>
    public long money;
    public int clearCampaign;
}

public class SaveManager
{
    /// <summary>
    /// 暗号化に使用するキー
    /// </summary>
    private const string AesKey = "AES_KEY_16_BYTES";

    /// <summary>
    /// 保存先ディレクトリのパス
    /// </summary>
    private static string directoryPath = Application.persistentDataPath + "/save";
    /// <summary>
    /// 保存するファイルのパス
    /// </summary>
    private static string filePath = directoryPath + "/userData.sav";
     
    /// <summary>
    /// 暗号化用のAes
    /// </summary>
    private static AesCryptoServiceProvider aes = new AesCryptoServiceProvider();

    // シングルトン
    private static SaveManager Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new SaveManager();
            }
            return m_Instance;
        }
    }

    private static SaveManager m_Instance = null;

    //データをセーブするとき
    public static void Save(){

        //ディレクトリない->つくる
        DirectoryInfo info = new DirectoryInfo(directoryPath);
        // Create does nothing when the directory already exists.
        info.Create();

        SaveData saveData = new SaveData();

        saveData.playerName = GameManager.instance.playerName;
        saveData.friendList = GameManager.instance.friendList;

        saveData.cardNumber = GameManager.instance.cardNumber;
        saveData.packNumber = GameManager.instance.packNumber;

        saveData.useDeckName = GameManager.instance.useDeckName;
        saveData.deckPreset = GameManager.instance.deckPreset;

        saveData.money = GameManager.instance.money;
        saveData.clearCampaign = GameManager.instance.clearCampaign;

        //SaveDataをシリアル化
        string saveText = JsonConvert.SerializeObject(saveData);
        // Passing false for append makes every save overwrite the previous file.
        StreamWriter writer = new StreamWriter(filePath,false);

        //暗号化して保存
        string result = Encrypt(saveText);

        //上書き保存
        writer.WriteLine(result);
        
        writer.Flush();
        writer.Close();

    }

    //データを読み込むとき
    public static int Load(){
        //ファイルが存在しない->何もしない
        if(!File.Exists(filePath)){
            Debug.Log("終了コード:0\nセーブデータが見つかりませんでした");
            return 0;
        }

        //セーブデータの読み込み
        StreamReader reader = new StreamReader(filePath);

        string saveData = reader.ReadToEnd();

        reader.Close();

        //復号化して、jsonテキストを読み込んでデシリアレライズする
        SaveData jsonData;
        // Decrypt runs inside the try, so an input that is too short, bad Base64 or bad padding
        // also ends in the catch and returns -1.
        try{
            jsonData = JsonConvert.DeserializeObject<SaveData>(Decrypt(saveData));
        }

        //読み込み失敗
        catch(Exception){
            Debug.Log("終了コード:-1\nセーブデータが破損している。あるいは、バージョン変更によって過去のバージョンのセーブデータを利用できない可能性があります");
            return -1;
        }
        
        //復号、逆シリアライズ成功
        GameManager.instance.playerName = jsonData.playerName;
        GameManager.instance.friendList = jsonData.friendList;
        GameManager.instance.cardNumber = jsonData.cardNumber;
        GameManager.instance.packNumber = jsonData.packNumber;
        GameManager.instance.useDeckName = jsonData.useDeckName;
        GameManager.instance.deckPreset = jsonData.deckPreset;
        GameManager.instance.money = jsonData.money;
        GameManager.instance.clearCampaign = jsonData.clearCampaign;
        
        Debug.Log("終了コード:1\n正常にセーブデータの読み込みが完了しました。");
        return 1;
    }

    //暗号化
    private static string Encrypt(string text)
    {
        SetAes();
        // Each save gets a new 16-character IV. Every pool character is single-byte ASCII, so its
        // UTF-8 bytes form exactly the 16-byte IV that AES needs.
        string iv = GenerateIV();
        aes.IV = System.Text.Encoding.UTF8.GetBytes( iv );
        Byte[] plainByte = System.Text.Encoding.UTF8.GetBytes(text);

        using (ICryptoTransform cryptoTransform = aes.CreateEncryptor())
        {
            Byte[] cipherBytes = cryptoTransform.TransformFinalBlock(plainByte, 0, plainByte.Length);
            // The IV goes first in plain text so that Decrypt can split it off by position.
            return iv + Convert.ToBase64String(cipherBytes);
        }
    }
    
    //複合化
    private static string Decrypt(string text)
    {
        SetAes();
        // 暗号文から使用したIVを抽出
        string iv = text.Substring( 0, 16 ) ;
        text = text.Remove( 0, 16 ) ;
        
        aes.IV = System.Text.Encoding.UTF8.GetBytes(iv);
      Byte[] cipherBytes = Convert.FromBase64String(text);
      
        using(ICryptoTransform decryptor = aes.CreateDecryptor()){
            Byte[] plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
            return System.Text.Encoding.UTF8.GetString(plainBytes);
        }
    }

    private static string GenerateIV()
    {
        // The pool has 73 characters, and each random byte picks one by remainder. Example: byte
        // 200 gives 200 mod 73 = 54.
        string iv_pool = "&()+0123456789<=>ABCDEFGHIJKLMNOPQRSTUVWXYZ[]abcdefghijklmnopqrstuvwxyz{}";

        // IV用のランダム文字列生成
        byte[] randomBytes = new byte[16];
        using (RandomNumberGenerator random = RandomNumberGenerator.Create())
        {
            random.GetBytes(randomBytes);
        }
        string IV = "" ;
        for( int i = 0; i < 16; i ++ )
        {
            IV += iv_pool[randomBytes[i] % iv_pool.Length] ;
        }
        
        return IV;
      }
    
    private static void SetAes(){
        //AESの設定
        aes.BlockSize = 128;
        aes.KeySize = 128;
        aes.Key = System.Text.Encoding.UTF8.GetBytes(AesKey);
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
    }
    
    public static int Delete(){

        //ファイルが存在しない->何もしない
        if(!File.Exists(filePath)){
            Debug.Log("終了コード:0\nセーブデータが見つかりませんでした");
            return 0;
        }

        // Only the file is removed, and the save directory stays in place.
        File.Delete(filePath);
        Debug.Log("終了コード:1\n正常にセーブデータを削除しました");
        return 1;
    }

    //ファイルパス取得
    public static string GetFilepath()
    {
        return filePath;
    }
}
