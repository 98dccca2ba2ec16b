/*
 * Receives in-app billing events through methods named after each event and writes them to the
 * Unity log. The purchase-failed and consume-failed handlers also hide the PleaseWait singleton's
 * overlay, so it does not stay on screen after a failure.
 */
using UnityEngine;

using UnityEngine.SceneManagement;
using ProjectParadise;


public class GoogleIABEventListener : MonoBehaviour
{
    private const string PUBLIC_KEY_ANDROID_PORTAl = "GOOGLE_PLAY_LICENSE_PUBLIC_KEY_PLACEHOLDER";
    

    /// <summary>
    /// Product identifiers c1 through c33, 33 entries in all.
    /// </summary>
    private string[] skus = new string[] { "c1", "c2", "c3", "c4", "c5","c6","c7","c8","c9","c10",
                                            "c11","c12","c13","c14","c15","c16","c17","c18","c19","c20","c21","c22",
                                            "c23","c24","c25","c26","c27","c28","c29","c30","c31","c32","c33" };
    
    
    void Start()
    {
        
    }


    
    void OnEnable()
    {
        Debug.Log("[DEED 666] - GoogleIABEventListener: OnEnable");
    }

    
    void OnDisable()
    {
        
    }

    // ---- Google Events

    void billingSupportedEvent()
    {
        Debug.Log("[DEED 666] - billingSupportedEvent");
    }


    void billingNotSupportedEvent(string error)
    {
        Debug.Log("[DEED 666] - billingNotSupportedEvent: " + error);
    }


    void queryInventoryFailedEvent(string error)
    {
        Debug.Log("[DEED 666] - queryInventoryFailedEvent: " + error);
    }


    void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
    {
        // Only logs the raw purchase data and signature; nothing is verified or consumed here.
        Debug.Log("purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);
    }

    void purchaseFailedEvent(string error, int response)
    {
        
        // Hides the overlay without logging, so the error text and response code are not recorded.
        SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
    }


    void consumePurchaseFailedEvent(string error)
    {        
        SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
        Debug.Log("consumePurchaseFailedEvent: " + error);
    }

    // ---- END Google Events

    // --- Other Functions

    void LivesCallback(string data)
    {
        
    }
}
