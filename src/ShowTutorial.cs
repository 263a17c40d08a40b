/*
 * Shows a chosen tutorial after a delay, either on request or after the player's next conversation
 * ends.
 */
using UnityEngine;

public class ShowTutorial : MonoBehaviour
{
    public tutos targetTuto;
    public float delay;
    public void ShowTuto()
    {
        Invoke("callTuto", delay);
    }

    void callTuto()
    {
        PlayerGlobalData.Instance.TUTORIALS.Show(targetTuto);
    }

    public void CanShowAtEndOfConv()
    {
        PlayerGlobalData.Instance.PLAYER.OnConversationEnd += ShowAtEndOfConversation;
    }

    void ShowAtEndOfConversation()
    {
        Invoke("callTuto", delay);

        // Unsubscribing here makes the end-of-conversation trigger fire only once for each
        // subscription.
        PlayerGlobalData.Instance.PLAYER.OnConversationEnd -= ShowAtEndOfConversation;
    }
}
