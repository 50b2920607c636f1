/*
 * Player list row that turns name and ready values into UnityEvents for its visuals and sends the
 * local ready choice to RoundClient.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerPanel : MonoBehaviour
{
    public UnityEvent<string> OnNameChange = new UnityEvent<string>();
    public UnityEvent OnReady = new UnityEvent();
    public UnityEvent OnNotReady = new UnityEvent();
    public RoundClient RoundClient;

    public void ChangeNameChange(string name) => OnNameChange.Invoke(name);

    public void ChangeReady(bool isReady)
    {
        if (isReady)
            OnReady.Invoke();
        else
            OnNotReady.Invoke();
    }

    /// <summary>
    /// Unlike ChangeReady, this only sends the choice to RoundClient and leaves the display to
    /// later updates.
    /// </summary>
    public void SetReady(bool isReady)
    {
        Debug.Log("ChangeReady");
        RoundClient.SetPlayerReady(isReady);
    }
}
