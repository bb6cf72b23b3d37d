/*
 * Sells atom skins through Unity IAP. Start registers five non-consumable products, and BuyAtom
 * turns an atom number into a product id and starts the store purchase. ProcessPurchase then
 * unlocks the matching entry in cellDetails.atomDetails and refreshes the shop. The store
 * controller and extension provider are static, so OnInitialized fills them once and every
 * Purchaser shares them. Purchases are refused with a log message until that callback has run.
 */
using System;
using Stores;
using Stores.Platforms;
using UnityEngine;
using UnityEngine.Purchasing;

public class Purchaser : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Both stay null until OnInitialized runs, and IsInitialized needs both to be set.
    /// </summary>
    private static IStoreController m_StoreController; 
    private static IExtensionProvider m_StoreExtensionProvider;

    /// <summary>
    /// Store product ids; the digit in each id equals the number passed to BuyAtom.
    /// </summary>
    public static readonly string atom2 = "atom2";
    public static readonly string atom3 = "atom3";
    public static readonly string atom4 = "atom4";
    public static readonly string atom5 = "atom5";
    public static readonly string atom6 = "atom6";

    public CellDetails cellDetails;
    public ShopManager shopManager;
    
    /// <summary>
    /// Skips setup when a controller is already present from an earlier Purchaser, because the
    /// field is static.
    /// </summary>
    void Start()
    {
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }
    }
    

    /// <summary>
    /// Registers all five ids and passes this object to UnityPurchasing as the listener. The result
    /// arrives later through OnInitialized or OnInitializeFailed, so IsInitialized stays false
    /// until then.
    /// </summary>
    public void InitializePurchasing() 
    {
        if (IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        builder.AddProduct(atom2, ProductType.NonConsumable);
        builder.AddProduct(atom3, ProductType.NonConsumable);
        builder.AddProduct(atom4, ProductType.NonConsumable);
        builder.AddProduct(atom5, ProductType.NonConsumable);
        builder.AddProduct(atom6, ProductType.NonConsumable);

        UnityPurchasing.Initialize(this, builder);
    }


    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }


    /// <summary>
    /// Accepts only 2 to 6, so BuyAtom(4) buys "atom4". Any other number logs an error and buys
    /// nothing.
    /// </summary>
    public void BuyAtom(int atomNumber)
    {
        switch (atomNumber)
        {
            case 2:    BuyProductID(atom2); break;
            case 3:    BuyProductID(atom3); break;
            case 4:    BuyProductID(atom4); break;
            case 5:    BuyProductID(atom5); break;
            case 6:    BuyProductID(atom6); break;
            default:Debug.LogError("Incorrent Atom Number for Purchase: " + atomNumber);
                break;
        }
    }

    /// <summary>
    /// Starts a purchase only when the store is ready and the product exists and is available, and
    /// otherwise only logs. The outcome comes back later through ProcessPurchase or
    /// OnPurchaseFailed.
    /// </summary>
    void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }
    
    /// <summary>
    /// Storing these static references is what lets BuyProductID proceed from now on.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
        
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }

    /// <summary>
    /// Only logs, so the static fields stay null and later purchases are refused.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Compares the purchased id ordinally against each known id and unlocks the atom at the index
    /// one below the id's digit, so atomDetails[0] is never changed here. Each branch also reads
    /// the product's receipt and price metadata and parses the receipt JSON and its payload.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (String.Equals(args.purchasedProduct.definition.id, atom2, StringComparison.Ordinal))
        {
		    var product = m_StoreController.products.WithID(atom2);
            var receipt = product.receipt;
            var currency = product.metadata.isoCurrencyCode;
            var cost = decimal.ToInt32( product.metadata.localizedPrice) * 100;

            Receipt receipt_obj = JsonUtility.FromJson<Receipt>(receipt);
            PayloadAndroid payload_obj = JsonUtility.FromJson<PayloadAndroid>(receipt_obj.Payload);


            // "atom2" maps to atomDetails[1] and "atom6" to atomDetails[5], so atomDetails needs
            // at least six entries.
            cellDetails.atomDetails[1].lockStatus = AtomDetails.AtomLockStatus.Unlocked;
        }
        else if (String.Equals(args.purchasedProduct.definition.id, atom3, StringComparison.Ordinal))
        {
            var product = m_StoreController.products.WithID(atom3);
            var receipt = product.receipt;
            var currency = product.metadata.isoCurrencyCode;
            var cost = decimal.ToInt32( product.metadata.localizedPrice) * 100;

            Receipt receipt_obj = JsonUtility.FromJson<Receipt>(receipt);
            PayloadAndroid payload_obj = JsonUtility.FromJson<PayloadAndroid>(receipt_obj.Payload);

            cellDetails.atomDetails[2].lockStatus = AtomDetails.AtomLockStatus.Unlocked;
        }
        else if (String.Equals(args.purchasedProduct.definition.id, atom4, StringComparison.Ordinal))
        {
            var product = m_StoreController.products.WithID(atom4);
            var receipt = product.receipt;
            var currency = product.metadata.isoCurrencyCode;
            var cost = decimal.ToInt32( product.metadata.localizedPrice) * 100;

            Receipt receipt_obj = JsonUtility.FromJson<Receipt>(receipt);
            PayloadAndroid payload_obj = JsonUtility.FromJson<PayloadAndroid>(receipt_obj.Payload);

            cellDetails.atomDetails[3].lockStatus = AtomDetails.AtomLockStatus.Unlocked;
        }
        else if (String.Equals(args.purchasedProduct.definition.id, atom5, StringComparison.Ordinal))
        {
            var product = m_StoreController.products.WithID(atom5);
            var receipt = product.receipt;
            var currency = product.metadata.isoCurrencyCode;
            var cost = decimal.ToInt32( product.metadata.localizedPrice) * 100;

            Receipt receipt_obj = JsonUtility.FromJson<Receipt>(receipt);
            PayloadAndroid payload_obj = JsonUtility.FromJson<PayloadAndroid>(receipt_obj.Payload);

            cellDetails.atomDetails[4].lockStatus = AtomDetails.AtomLockStatus.Unlocked;
        }
        else if (String.Equals(args.purchasedProduct.definition.id, atom6, StringComparison.Ordinal))
        {
            var product = m_StoreController.products.WithID(atom6);
            var receipt = product.receipt;
            var currency = product.metadata.isoCurrencyCode;
            var cost = decimal.ToInt32( product.metadata.localizedPrice) * 100;

            Receipt receipt_obj = JsonUtility.FromJson<Receipt>(receipt);
            PayloadAndroid payload_obj = JsonUtility.FromJson<PayloadAndroid>(receipt_obj.Payload);

            cellDetails.atomDetails[5].lockStatus = AtomDetails.AtomLockStatus.Unlocked;
        }
        else 
        {
            Debug.LogError("Unknow Reward:" + args.purchasedProduct.definition.id);
        }

        // Runs for known and unknown ids alike, so the shop redraws from the current lock states.
        shopManager.RefreshShop();

        // Complete tells Unity IAP that this purchase is fully handled, unrecognised ids included,
        // so it is not kept pending.
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Only logs the store-specific id and the reason; no lock state changes.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }
    
    
    
    /// <summary>
    /// Mirrors the Store, TransactionID and Payload fields of the receipt JSON read by JsonUtility.
    /// The parameterless constructor leaves every field empty rather than null.
    /// </summary>
    public class Receipt
    {
        public string Store;
        public string TransactionID;
        public string Payload;

        public Receipt()
        {
            this.Store = this.TransactionID = this.Payload = string.Empty;
        }

        public Receipt(string store, string transactionID, string payload)
        {
            this.Store = store;
            this.TransactionID = transactionID;
            this.Payload = payload;
        }
    }
    
    /// <summary>
    /// Holds the json and signature strings parsed out of Receipt.Payload; both default to empty.
    /// </summary>
    public class PayloadAndroid
    {
        public string json;
        public string signature;

        public PayloadAndroid()
        {
            this.json = this.signature = string.Empty;
        }

        public PayloadAndroid(string _json, string _signature)
        {
            this.json = _json;
            this.signature = _signature;
        }
    }
}
