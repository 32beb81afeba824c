/*
 * Match screen for one client: two score texts, a result panel, a notification line, and retry and
 * quit buttons. Start clears the notification, wires the buttons and shows 0 to 0. Other code
 * shows messages and scores through the public methods. The game-start message clears itself after
 * three seconds, and quit asks the local player's PlayerNetwork to leave the room through a server
 * RPC.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIRender : MonoBehaviour
{
    [SerializeField] Text yourScore;
    [SerializeField] Text enemyScore;
    [SerializeField] GameObject resultPanel;
    [SerializeField] TextMeshProUGUI notifyTxt;
    [SerializeField] Button retryBtn;
    [SerializeField] Button quitBtn;
    void Start()
    {
        // A missing notifyTxt is only logged; the two buttons below are used without a check, so
        // both must be assigned.
        if (notifyTxt == null)
        {
            Debug.LogError("notifyTxt is not assigned in UIRender!");
        }
        else
            notifyTxt.text = ""; // Clear initial notification

        retryBtn.onClick.AddListener(OnRetryClick);

        UpdateScore(0, 0);
        quitBtn.onClick.AddListener(OnQuitClick);
    }
    public void SetNotifyText(string text)
    {
        if (notifyTxt != null)
        {
            notifyTxt.text = text;
        }
        else
        {
            Debug.LogError("notifyTxt is not assigned in UIRender!");
        }
    }
    public void UpdateScore(int yourScoreValue, int enemyScoreValue)
    {
        // Each score text is optional and is skipped when unassigned.
        if (yourScore != null)
        {
            yourScore.text = "Your Score: " + yourScoreValue.ToString();
        }
        if (enemyScore != null)
        {
            enemyScore.text = "Enemy Score: " + enemyScoreValue.ToString();
        }
    }
    public void EndGame()
    {
        resultPanel.SetActive(true);
    }

    public void OnRetryClick()
    {
        resultPanel.SetActive(false);
        SetNotifyText("Waiting other...");
        // Finds the first HoleControllerOn in the loaded scenes, which need not be the local
        // player's.
        HoleControllerOn holeController = FindFirstObjectByType<HoleControllerOn>();
        if (holeController != null)
        {
            holeController.Owner.IsLocalClient.ToString();
        }
    }
    public void ShowGameStartNotification()
    {
        SetNotifyText("Game Start!");
        // Invoke takes the method by name, so renaming ClearNotifyText breaks it without a compile
        // error; any message set within those three seconds is cleared too.
        Invoke("ClearNotifyText", 3f);
    }

    public void ShowWaitNotification()
    {
        SetNotifyText("Waiting other...");
    }

    // Clear notification after a few seconds
    private void ClearNotifyText()
    {
        SetNotifyText("");
    }
    private void OnQuitClick()
    {
        // The notice is shown even if the local connection has no FirstObject or no PlayerNetwork.
        PlayerNetwork playerNetwork = FishNet.InstanceFinder.ClientManager.Connection.FirstObject?.GetComponent<PlayerNetwork>();
        if (playerNetwork != null)
        {
            playerNetwork.LeaveRoomServerRpc(true);
        }
        SetNotifyText("Leaving room...");
    }
}
