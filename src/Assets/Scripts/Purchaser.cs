/*
 * Connects the game to Unity IAP as its store listener. InitializePurchasing registers every SKU
 * in Globals.gRealPurchases as a consumable. OnInitialized then keeps the controller and
 * extensions in static fields, copies localized prices onto the matching RealPurchase entries and
 * refreshes an open store dialog. BuyConsumable records the additional-coins value and starts the
 * purchase behind a wait dialog; the store answers with ProcessPurchase or OnPurchaseFailed, and
 * both close that dialog. ProcessPurchase checks the receipt, grants the purchase and sends
 * analytics and Facebook purchase events.
 */
using System;
using UnityEngine.Purchasing;
using UnityEngine;
using UnityEngine.Purchasing.Security;

public class Purchaser : MonoBehaviour, IStoreListener
{
    
    /// <summary>
    /// Static, so initialization done through one instance is seen by all; OnInitialized sets both
    /// fields together.
    /// </summary>
    private static IStoreController m_StoreController;

    private static IExtensionProvider m_StoreExtensionProvider;

    /// <summary>
    /// Set by each BuyConsumable and read in the next ProcessPurchase, so it belongs to the most
    /// recently started purchase.
    /// </summary>
    private int m_additionalCoinsOffer = 0;
    
    void Start()
    {
        
    }

    public void InitializePurchasing()
    {
      // Returns early once the store has answered, so repeated calls don't rebuild the catalog.
      if (IsInitialized())
      {
        return;
      }
  
      var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

      for (int i = 0; i < Globals.gRealPurchases.Count; ++i)
      {
        ProductType productType = UnityEngine.Purchasing.ProductType.Consumable;
        builder.AddProduct(Globals.gRealPurchases[i].m_sku, productType);
      }
    
      UnityPurchasing.Initialize(this, builder);
    }
    
    private bool IsInitialized()
    {
      return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void BuyConsumable(string productName, int additionalCoinsOffer = 0)
    {
      Globals.gGameApp.StartNoInternetDialogIfNeed();
      m_additionalCoinsOffer = additionalCoinsOffer;
      BuyProductID(productName);
    }

    void BuyProductID(string productId)
    {
      if (IsInitialized())
      {
        // The start event is logged before the product is checked, so it also counts attempts that
        // fail below.
        DevToDevRealization.CustomEventWithParams("start_real_purchase", "item", productId);
        Product product = m_StoreController.products.WithID(productId);
        if (product != null && product.availableToPurchase)
        {
          // The wait dialog appears only when a purchase is actually initiated; the failure
          // branches below just log.
          Globals.gGameApp.CreateDialog("wait_dialog", 0.0f, string.Empty);
          Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
          m_StoreController.InitiatePurchase(product);
        }
        else
        {
          Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
        }
      } else {
        Debug.Log("BuyProductID FAIL. Not initialized.");
      }
    }
    
    public void RestorePurchases()
    {
      if (!IsInitialized())
      {
        Debug.Log("RestorePurchases FAIL. Not initialized.");
        return;
      }
      
      // Restore runs only on Apple platforms here; restored transactions are delivered to
      // ProcessPurchase like new ones.
      if (Application.platform == RuntimePlatform.IPhonePlayer ||
          Application.platform == RuntimePlatform.OSXPlayer)
      {
        Debug.Log("RestorePurchases started ...");
        var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
        apple.RestoreTransactions((result) => {
            Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
        });
      } else {
        Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
      }
    }
    
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
      Globals.gRealPurchasesWasInitialized = true;
      m_StoreController = controller;
      m_StoreExtensionProvider = extensions;
      
      foreach (var product in controller.products.all) 
      {
        string prodCode = product.definition.id;
        RealPurchase realPurchase = CommonFunctions.GetRealPurchaseBySKU(prodCode);
        // Unknown product ids assert. Known ones get the price string, currency code and decimal
        // price, replacing the defaults from the RealPurchase constructor.
        if (realPurchase != null)
        {
          realPurchase.m_priceStr = product.metadata.localizedPriceString;
          realPurchase.m_isoCurrencyCode = product.metadata.isoCurrencyCode;
          realPurchase.m_isoPrice = product.metadata.localizedPrice;
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
      Dialog dlg = Globals.gGameApp.GetDialog(DialogTypes.STORE_DIALOG);
      if (dlg != null)
      {
        // A dialog of the store type that is not a StoreDialog asserts; otherwise its buttons are
        // refreshed to show the prices just loaded.
        StoreDialog storeDlg = dlg as StoreDialog;
        if (storeDlg != null)
        {
          storeDlg.SetCostTextOnButtons();
        }
        else
        {
          CommonFunctions.myassert(false);
        }
      }
    }
    
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }
    
    
    public void ValidatePurchaseAndSendFBEvent(PurchaseEventArgs args)
    {
      // Amazon builds send no Facebook purchase event.
      if (Globals.gAmazonBuild)
        return;
  
      var validPurchase = IsReceiptValid(args);
      
      if (validPurchase)
      {
        var fPrice = (float)args.purchasedProduct.metadata.localizedPrice;
        var sCurrency = args.purchasedProduct.metadata.isoCurrencyCode;
        Facebook.Unity.FB.LogPurchase(fPrice, sCurrency);
        Debug.Log(string.Format("FB.LogPurchase '{0}' '{1}'", fPrice, sCurrency));
        DevToDevRealization.CustomEvent("valid_receipt");
      }
      else
      {
        Debug.Log(string.Format("Invalid purchase"));
        DevToDevRealization.CustomEvent("invalid_receipt");
      }
    }
    
    private bool IsReceiptValid(PurchaseEventArgs args)
    {
      // Amazon builds skip validation and count every receipt as valid.
      if (Globals.gAmazonBuild)
        return true;
  
      // The validator uses the Google Play and Apple tangle data with the app identifier; Validate
      // throws IAPSecurityException for a bad receipt, which maps to false.
      var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
  
      try
      {
        // On Google Play, result has a single product ID.
        // On Apple stores, receipts contain multiple products.
        var result = validator.Validate(args.purchasedProduct.receipt);
        Debug.Log("Receipt is valid. Contents:");
        return true;
      }
      catch (IAPSecurityException)
      {
        Debug.Log("Invalid receipt, not unlocking content");
        return false;
      }
    }
    
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
      Globals.gGameApp.CloseWaitDialog();
      Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

      if (!IsReceiptValid(args))
      {
        Debug.Log(string.Format("Invalid purchase"));
        DevToDevRealization.CustomEvent("invalid_receipt");
        // An invalid receipt still returns Complete, so the store treats the transaction as
        // finished and does not redeliver it, but nothing is granted.
        return PurchaseProcessingResult.Complete;
      }

      string sku = args.purchasedProduct.definition.storeSpecificId;
      // Grants by the store-specific id, passing the transaction id and the remembered
      // additional-coins value.
      CommonFunctions.WasRealPurchase(sku, args.purchasedProduct.transactionID, m_additionalCoinsOffer);

      // отсылаем эвент о платеже
      var fPrice = (float)args.purchasedProduct.metadata.localizedPrice;
      var sCurrency = args.purchasedProduct.metadata.isoCurrencyCode;
      string paymentName = sku;
      // E.g. a purchase started with an additional-coins offer is reported as the SKU followed by
      // "_addcoins".
      if (m_additionalCoinsOffer > 0)
        paymentName += "_addcoins";
      DevToDevRealization.RealPayment(fPrice, paymentName, sCurrency, args.purchasedProduct.transactionID);

      // A purchase made during an adventure sets a persistent user flag and is logged under a
      // separate event.
      if (CommonFunctions.IsPlayerInAdventureNow())
      {
        Globals.gGameApp.User.SetFlag("adventure_payer", "yes");
        DevToDevRealization.CustomEventWithParams("adventure_purchase", "sku", sku);
      }
      else
      {
        DevToDevRealization.CustomEventWithParams("game_purchase", "sku", sku);
      }

      // Validates the receipt again; only a valid one produces the Facebook purchase log.
      ValidatePurchaseAndSendFBEvent(args);

      // Complete tells the store the consumable has been delivered.
      return PurchaseProcessingResult.Complete;
    }
    
    
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
      Globals.gGameApp.CloseWaitDialog();
      Debug.Log(String.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
      // тут ничего вроде бы не нужно делать
    }
}
