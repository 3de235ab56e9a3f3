/*
 * Runs the donation and review screen. DonatePressed opens the store panel and requests a
 * purchase, and the BillingPlugin events subscribed while the menu is enabled report back. A
 * completed purchase is counted in P31Prefs, reported as an achievement and an analytics event,
 * and shown in the times-donated message. In the editor, a two-second coroutine replaces billing.
 */
using UnityEngine;
using System.Collections;

public class InfoMenu : MonoBehaviour
{
    const int _maxRequestRetries = 10;

    [SerializeField]
    private string _donateID = "DONATE";

    [SerializeField]
    private string _androidDonateID = "donate";

    [SerializeField]
    private UIPanelManager _panelManager;

    [SerializeField]
    private GameObject _donateBackButton;

    [SerializeField]
    private SpriteText _donateText;

    [SerializeField]
    private SpriteText _timesDonated;

    [SerializeField]
    private string _thanksMessage = "Thank you!";

    /// <summary>
    /// Indexed by donation count, with the last entry reused for every higher count; the array
    /// needs at least one entry.
    /// </summary>
    [SerializeField]
    private string[] _donationMessages;

    /// <summary>
    /// Stays false until billing reports in, so donating before then shows the connection error; in
    /// the editor it is set true at start.
    /// </summary>
    private bool _donationAvailable;
    private int _numRequestRetries;

    private void Start()
    {
        if (Application.isEditor)
        {
            _donationAvailable = true;
        }
        UpdateTimesDonated();
    }

    private void UpdateTimesDonated()
    {
        if (P31Prefs.HasKey("TIMES_DONATED"))
        {
            var num = P31Prefs.getInt("TIMES_DONATED");
            // Clamps the count to the last message: with three messages and five donations, it
            // shows message 2.
            num = Mathf.Min(num, _donationMessages.Length - 1);
            _timesDonated.Text = _donationMessages[num];
        }
        else
        {
            _timesDonated.Text = _donationMessages[0];
        }
    }

    /// <summary>
    /// Paired with OnDisable, so a disabled menu receives no billing callbacks and the handlers are
    /// not added twice.
    /// </summary>
    private void OnEnable()
    {
        BillingPlugin.onBillingChecked += OnBillingChecked;
        BillingPlugin.onSubscriptionChecked += OnSubscriptionChecked;
        BillingPlugin.onPurchaseStateChange += OnPurchaseStateChange;
        BillingPlugin.onRequestPurchaseResponse += OnRequestPurchaseResponse;
        
    }

    private void OnDisable()
    {
        BillingPlugin.onBillingChecked -= OnBillingChecked;
        BillingPlugin.onSubscriptionChecked -= OnSubscriptionChecked;
        BillingPlugin.onPurchaseStateChange -= OnPurchaseStateChange;
        BillingPlugin.onRequestPurchaseResponse -= OnRequestPurchaseResponse;
    }

    private void OnBillingChecked(bool supported)
    {
        // Set to true whatever the supported flag says.
        _donationAvailable = true;
    }

    private void OnSubscriptionChecked(bool supported) {}

    private void OnPurchaseStateChange(string itemId, BillingPlugin.PurchaseState state)
    {
        if (state == BillingPlugin.PurchaseState.PURCHASED)
        {
            DonationSuccessful();
        }
        else
        {
            // Any state other than PURCHASED returns to the info menu.
            _panelManager.BringIn("Info menu");
        }
    }

    private void OnRequestPurchaseResponse(string itemId, BillingPlugin.ResponseCode response)
    {
        // RESULT_OK changes nothing here; success is handled when OnPurchaseStateChange sees
        // PURCHASED.
        if (response == BillingPlugin.ResponseCode.RESULT_USER_CANCELED)
        {
            _panelManager.BringIn("Info menu");
        }
        else if (response != BillingPlugin.ResponseCode.RESULT_OK)
        {
            DisplayMessage("Oops! There was a problem making a connection. Please try again later!", true);
        }
    }

    private void DonationSuccessful()
    {
        DisplayMessage(_thanksMessage, true);

        if (!P31Prefs.HasKey("FIRST_DONATION_DATE"))
        {
            // Written only on the first donation, so it keeps the earliest date.
            P31Prefs.setString("FIRST_DONATION_DATE", System.DateTime.Now.ToString());
        }

        if (!P31Prefs.HasKey("TIMES_DONATED"))
        {
            P31Prefs.setInt("TIMES_DONATED", 1);
        }
        else
        {
            // The count is incremented before the analytics event, so the event carries the new
            // total.
            P31Prefs.setInt("TIMES_DONATED", P31Prefs.getInt("TIMES_DONATED") + 1);
        }

        AchievementManager.instance.Report("KIND_DONATION", 1);
        AnalyticsManager.instance.logEventWithParameters("DONATION_MADE", new System.Collections.Generic.Dictionary<string, string>() { { "times_donated",  P31Prefs.getInt("TIMES_DONATED").ToString() } }, false);

        UpdateTimesDonated();
    }

    private void DisplayMessage(string message, bool enableButton)
    {
        _donateText.Text = message;
        // Passing false hides the back button, so the player must wait for a result.
        _donateBackButton.SetActiveRecursively(enableButton);
    }

    /// <summary>
    /// In the editor, replaces the billing request: after two seconds it runs the same success
    /// path.
    /// </summary>
    private IEnumerator EditorPurchase(string id)
    {
        yield return new WaitForSeconds(2f);
        DonationSuccessful();
    }

    public void DonatePressed()
    {
        _panelManager.BringIn("Store menu");

        if (!_donationAvailable)
        {
            DisplayMessage("There was a problem making a connection. Please try again later!", true);
        }
        else
        {
            DisplayMessage("Connecting..", false);
            if (Application.isEditor)
            {
                StartCoroutine(EditorPurchase(_donateID));
            }
            else
            {
                BillingPlugin.instance.RequestPurchase(_androidDonateID);
            }
        }
    }

    public void ReviewPressed()
    {
        // The flag and the achievement are recorded before the store page opens, so both happen
        // even if no review is left.
        P31Prefs.setBool("PLAYER_LEFT_REVIEW", true);
        AchievementManager.instance.Report("LEAVE_REVIEW", 1);
        AnalyticsManager.instance.logEvent("LEAVE_REVIEW", false);
        Application.OpenURL("market://details?id=com.dalvetro.dinojoust");
    }
}
