/*
 * Runs the map HUD. The messages button follows login state and message count, the input blocker
 * follows the UI controller's block events, and the currency UI is shown or hidden every frame
 * according to the transaction decider. Button handlers open the message center, start a Facebook
 * login or open the pause menu.
 */
using UnityEngine;

public class MetaMapHUD : MonoBehaviour {
    public GameObject messagesFacebookButton;
    public GameObject messagesButton;
    public GameObject inputBlocker;
    public UILabel messageCountText;
    public GameObject currencyUI;
    public UISprite overscrollIndicatorTop;
    public UISprite overscrollIndicatorBottom;
    private MetaMapUIController _metaMapUIController;

    private void Start() 
    {
        _metaMapUIController = MetaMapManager.instance.uiController;

        FacebookManager fbMgr = SharedManagers.facebookManager;
        if (fbMgr.IsFBLoggedIn()) 
        {
            messagesFacebookButton.SetActive(false);
            messagesButton.SetActive(true);
        }
        
        SharedManagers.facebookManager.OnLoginChanged += OnFBLoginChanged;
        MessageManager.instance.OnMessageCountUpdated += OnMessageCountUpdated;
        _metaMapUIController.OnUIBlockUpdated += OnUIBlockUpdated;

        // OnUIBlockUpdated only sees later changes, so a block already active at Start is applied
        // here.
        if (_metaMapUIController.inputBlocker.activeSelf)
        {
            OnUIBlockUpdated( true );
        }
        UpdateMessageButtonUI();
    }

    private void UpdateCoinUI() {
        // Runs every frame from Update; a HUD without currencyUI skips it.
        if( currencyUI == null ) {
            return;
        }
        TransactionDecider transactionDecider = SharedManagers.transactionDecider;
        if( !transactionDecider.PreferCoins( ) ) {
            currencyUI.SetActive( false );
        }
        else {
            currencyUI.SetActive( true );
        }
    }

    private void Update() {
        UpdateCoinUI();    
    }

    private void OnDestroy()
    {
        SharedManagers.facebookManager.OnLoginChanged -= OnFBLoginChanged;
        MessageManager.instance.OnMessageCountUpdated -= OnMessageCountUpdated;
    }

    private void OnUIBlockUpdated( bool blockActive )
    {
        inputBlocker.SetActive( blockActive );
    }
    
	public void OnFBLoginChanged(bool isLoggedIn)
    {
        UpdateMessageButtonUI();
    }

	public void OnMessageCountUpdated()
	{
		UpdateMessageButtonUI();
	}

    private void UpdateMessageButtonUI()
    {
        // When logged in, the messages button and count are used; when logged out, the Facebook
        // button shows and the count is blanked.
        if (SharedManagers.facebookManager.IsFBLoggedIn())
        {
            messagesButton.SetActive(true);
            messageCountText.text = MessageManager.instance.GetMessageCountForDisplay();
            messagesFacebookButton.SetActive(false);
            messageCountText.gameObject.SetActive( false );
        }
        else
        {
            messagesFacebookButton.SetActive(true);
            messagesButton.SetActive(false);
            messageCountText.text = string.Empty;
        }
    }

    public void OnMessageButtonRelease()
    {
        FacebookManager fbManager = SharedManagers.facebookManager;
        // Logged in opens the message center, otherwise login starts; the metric is sent either
        // way.
        if (fbManager.IsFBLoggedIn())
        {
            MessageManager msgMgr = MessageManager.instance;
            msgMgr.ShowMessageCenter("MAP");
        }
        else
        {
            _metaMapUIController.FacebookLogin();
        }
        
        MetricsManager.SendPELBERIXCustomEvents("2646", "MESSAGE_CENTER", 
            string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false);
    }

    public void OnSettingsButtonRelease()
    {
        _metaMapUIController.ShowPauseMenuDialog();
    }
}
