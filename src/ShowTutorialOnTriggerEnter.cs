/*
 * Shows a tutorial when an object tagged Player enters the trigger and invokes OnShow. It then
 * deactivates its own object, so it does not fire again while inactive.
 */
using UnityEngine;
using UnityEngine.Events;

public class ShowTutorialOnTriggerEnter : MonoBehaviour
{
    public tutos TutoToShow;
    public UnityEvent OnShow;

    public void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
        {
            PlayerGlobalData.Instance.TUTORIALS.Show(TutoToShow);

            OnShow?.Invoke();

            gameObject.SetActive(false);
        }
    }
}
