/*
 * Changes scenes behind a fading overlay with a loading bar, using the phases WAIT, CLOSE, LOAD
 * and OPEN. TransitionScene starts CLOSE, which fades the overlay in for 0.5 seconds. LoadScene
 * then loads the next scene asynchronously while updating the bar. After loading, OPEN fades the
 * overlay out for 0.2 seconds and returns to WAIT. The overlay is a child of each scene's Canvas,
 * so CheckObject finds or recreates it after every load.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Unity.Mathematics;

public class TransitionManager : MonoBehaviour
{
    public static TransitionManager instance;

    [SerializeField]
    GameObject transitionObject;

    float transitionAlpha;
    string transitionPhase = "WAIT";
    /// <summary>
    /// Holds seconds, not frames: the time left before the current phase moves on.
    /// </summary>
    float waitFrame = 1;

    GameObject transition;
    string sceneName;

    Slider loadSlider;
    
    CanvasGroup canvasGroup;
    bool isBlocksRaycasts;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
            return;
        }
        Destroy(this.gameObject);
    }

    void Start()
    {
        CheckObject();
        canvasGroup.alpha = 0;
    }

    void Update()
    {
        // A scene load destroys the old Canvas and the overlay with it, so the overlay is rebuilt
        // here.
        if (transition == null)
        {
            CheckObject();
        }

        if (transitionPhase == "CLOSE")
        {
            transitionAlpha = Mathf.Lerp(transitionAlpha, 1, Time.deltaTime * 15);
            // Blocks clicks while the screen closes and through LOAD, because LOAD does not change
            // this flag.
            isBlocksRaycasts = true;
        }

        if (transitionPhase == "OPEN")
        {
            transitionAlpha = Mathf.Lerp(transitionAlpha, 0, Time.deltaTime * 10);
            isBlocksRaycasts = false;
        }

        canvasGroup.alpha = transitionAlpha;
        canvasGroup.blocksRaycasts = isBlocksRaycasts;

        // 待機フレームを経過しているか確認
        if (waitFrame > 0)
        {
            waitFrame -= Time.deltaTime;
            waitFrame = math.max(0, waitFrame);
        }
        else
        {
            if (transitionPhase == "OPEN")
            {
                Open();
            }

            if (transitionPhase == "CLOSE")
            {
                SceneChange();
            }
        }
    }

    // シーン遷移
    public void TransitionScene(string scene)
    {   
        if (transitionPhase == "WAIT")
        {
            if (SceneManager.GetActiveScene().name != scene)
            {
                AudioManager.instance.StopBGM();
                AudioManager.instance.PlaySE("scene");

                sceneName = scene;
                CheckObject();

                transitionPhase = "CLOSE";
                waitFrame = 0.5f;
            }
        }
    }

    // 開く
    void Open()
    {
        transitionAlpha = 0;
        transitionPhase = "WAIT";
    }

    // シーン変更
    void SceneChange()
    {
        transitionAlpha = 1;
        transitionPhase = "LOAD";
        StartCoroutine(LoadScene());
    }

    IEnumerator LoadScene()
    {
        // 非同期でシーンをロードする
        AsyncOperation async = SceneManager.LoadSceneAsync(sceneName);
        async.allowSceneActivation = false;
        
        // ロードが完了するまで、進行バーを進める
        while (!async.isDone)
        {
            loadSlider.value = async.progress * 10f / 9f;
        
            // 読み込みが完了したら、sceneをアクティブにする
            if (async.progress >= 0.9f)
            {
                async.allowSceneActivation = true;
            }
            yield return null;
        }

        transitionPhase = "OPEN";
        CheckObject();

        waitFrame = 0.2f;
    }

    /// <summary>
    /// Finds or creates the overlay under "Canvas" and resets the bar, which is shown full during
    /// OPEN.
    /// </summary>
    void CheckObject()
    {
        if (GameObject.Find("Canvas/transition") == null)
        {
            GameObject parent = GameObject.Find("Canvas");
            transition = Instantiate(transitionObject, parent.transform.position, Quaternion.identity);
            transition.transform.SetParent(parent.transform);
            transition.transform.localScale = new Vector3(1, 1, 1);
            transition.name = "transition";
        } else
        {
            transition = GameObject.Find("Canvas/transition").gameObject;
        }
        canvasGroup = transition.GetComponent<CanvasGroup>();

        loadSlider = transition.transform.Find("LoadSlider").GetComponent<Slider>();
        loadSlider.value = 0;
        if (transitionPhase == "OPEN")
        {
            loadSlider.value = 1;
        }
        canvasGroup.alpha = transitionAlpha;
    }
}
