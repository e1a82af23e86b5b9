using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

/// <summary>
/// The store listener for the paid summons. A processed purchase stays pending until consume()
/// confirms it, so a summon interrupted after payment can be resumed.
/// </summary>
public class IAPManager : MonoBehaviour, IStoreListener
{
    public const string SUMMON1 = "summon1";
    public const string SUMMON6 = "summon6";

    // 唯一のインスタンス
    private static IAPManager instance;

    // シングルトンオブジェクトへのアクセス
    public static IAPManager Instance
    {
        get
        {
            if (null == instance)
            {
                // シーン上から本クラスのオブジェクトを探す
                instance = (IAPManager)FindObjectOfType(typeof(IAPManager));

                if (null == instance)
                {
                    Debug.Log(" IAPManager Instance Error ");
                }
            }

            return instance;
        }
    }

    private IStoreController controller;

    // 購入処理中の商品
    public Product purchasingProduct { get; private set; }

    private UnityAction<Product> successAction;
    private UnityAction<PurchaseFailureReason> failureAction;

    // 支払い済みで未消費の商品
    private List<Product> pendingProducts = new List<Product>();

    //---------------------------------------------------
    // 起動時の処理
    //---------------------------------------------------
    void Awake()
    {
        //IAPManagerが複数あったら自身を削除
        GameObject[] objs = GameObject.FindGameObjectsWithTag("IAPManager");
        if (1 < objs.Length)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);

            // ストアの初期化
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            builder.AddProduct(SUMMON1, ProductType.Consumable);
            builder.AddProduct(SUMMON6, ProductType.Consumable);
            UnityPurchasing.Initialize(this, builder);
        }
    }

    /// <summary>
    /// The store's product, or null until the store is ready.
    /// </summary>
    public Product product(string productId)
    {
        if (controller == null)
        {
            return null;
        }
        return controller.products.WithID(productId);
    }

    /// <summary>
    /// A paid product that has not been consumed yet, or null.
    /// </summary>
    public Product checkResumeProduct(string productId)
    {
        foreach (Product p in pendingProducts)
        {
            if (p.definition.id == productId)
            {
                return p;
            }
        }
        return null;
    }

    public void purchase(Product product, UnityAction<Product> onSuccess, UnityAction<PurchaseFailureReason> onFailure)
    {
        if (controller == null || product == null)
        {
            onFailure(PurchaseFailureReason.PurchasingUnavailable);
            return;
        }
        purchasingProduct = product;
        successAction = onSuccess;
        failureAction = onFailure;
        controller.InitiatePurchase(product);
    }

    /// <summary>
    /// Confirms the pending purchase once its summon has been saved.
    /// </summary>
    public void consume(Product product)
    {
        Product pending = checkResumeProduct(product.definition.id);
        if (pending != null)
        {
            pendingProducts.Remove(pending);
        }
        controller.ConfirmPendingPurchase(product);
    }

    //---------------------------------------------------
    // IStoreListener
    //---------------------------------------------------
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("IAPManager OnInitializeFailed : " + error);
    }

    // Kept pending: consume() confirms it. A purchase handed over again by the store (not the one
    // being bought now) waits for checkResumeProduct.
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Product p = e.purchasedProduct;
        if (checkResumeProduct(p.definition.id) == null)
        {
            pendingProducts.Add(p);
        }

        if (purchasingProduct != null && purchasingProduct.definition.id == p.definition.id)
        {
            UnityAction<Product> action = successAction;
            clearPurchasing();
            if (action != null)
            {
                action(p);
            }
        }
        return PurchaseProcessingResult.Pending;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log("IAPManager OnPurchaseFailed : " + reason);
        UnityAction<PurchaseFailureReason> action = failureAction;
        clearPurchasing();
        if (action != null)
        {
            action(reason);
        }
    }

    private void clearPurchasing()
    {
        purchasingProduct = null;
        successAction = null;
        failureAction = null;
    }
}
