/*
 * Fades a header bar and a footer bar in and out. SetHeader and SetFooter set the text at once,
 * and Update fades each bar toward full opacity while its message is non-empty. Passing an empty
 * string clears the text and fades that bar out.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessagePanel : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup headerCanvas;
    [SerializeField]
    private Text headerText;

    [SerializeField]
    private CanvasGroup footerCanvas;
    [SerializeField]
    private Text footerText;

    string headerMsg = "";
    string footerMsg = "";

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Each frame, alpha moves deltaTime×10 of the way to its target, so at 60 fps about a
        // sixth of the remaining gap closes per frame.
        if(footerMsg != ""){
            footerCanvas.alpha = Mathf.Lerp(footerCanvas.alpha,1,Time.deltaTime*10f);
        }else{
            footerCanvas.alpha = Mathf.Lerp(footerCanvas.alpha,0,Time.deltaTime*10f);
        }
        //ヘッダー
        if(headerMsg != ""){
            headerCanvas.alpha = Mathf.Lerp(headerCanvas.alpha,1,Time.deltaTime*10f);
        }else{
            headerCanvas.alpha = Mathf.Lerp(headerCanvas.alpha,0,Time.deltaTime*10f);
        }
    }

    public void SetFooter(string msg){
        footerMsg = msg;
        footerText.text = msg;
    }

    public void SetHeader(string msg){
        headerMsg = msg;
        headerText.text = msg;
    }

}
