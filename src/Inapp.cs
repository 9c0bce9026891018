/*
 * Sets up Unity IAP with one non-consumable no-ads product and records a successful purchase
 * through GameManager. One instance persists across scenes: Start begins initialization,
 * OnInitialized stores the store controller, and BuyNoAds starts a purchase only after that.
 * Purchase and initialization failures are ignored.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class Inapp : MonoBehaviour, IStoreListener
{
	private IStoreController controller;
	private static string product_noads = "duckroll.noads";
	public static Inapp Instance { get; private set; }

	void Awake()
	{
		if (Inapp.Instance == null) {
			Inapp.Instance = this;
            DontDestroyOnLoad(gameObject);
        } else if (Inapp.Instance != this) {
            Destroy (gameObject);
        }
    }

	void Start ()
	{
		var module = StandardPurchasingModule.Instance ();
		var builder = ConfigurationBuilder.Instance (module);
		builder.AddProduct (product_noads, ProductType.NonConsumable);
		UnityPurchasing.Initialize (this, builder);
	}

	public void BuyNoAds ()
	{
		// Before initialization completes, or if it failed, the call does nothing.
		if (controller != null) {
            controller.InitiatePurchase (product_noads);
		}
	}

	public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs args)
	{
		// The no-ads flag is set without checking args.Product, since that is the only product
		// registered. Returning Complete tells the store the purchase is handled.
		GameManager.Instance.SaveNoAds ();
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason)
	{
	}

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
	}

    public void OnInitializeFailed(InitializationFailureReason error)
    {
	}

}
