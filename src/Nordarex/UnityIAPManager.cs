using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

namespace Nordarex
{
    /// <summary>
    /// Unity IAP listener. The store reports to these methods asynchronously, and each one relays
    /// to the callbacks given to Initialize.
    /// </summary>
    public class UnityIAPManager : IStoreListener
    {
        /// <summary>
        /// Internal product ID. It is registered in Initialize and is the ID passed to the purchase
        /// callbacks.
        /// </summary>
        public const string RemoveAdsProductID = "remove_ads";

        private IStoreController m_storeController;
        private IExtensionProvider m_storeExtensions;

        private Action m_onIAPInitialized;
        private Action<string> m_onIAPInitializeFailed;

        private Action<string> m_onPurchaseCompleted;
        private Action<string, string> m_onPurchaseFailed; // productID, failure reason

        /// <summary>
        /// Buys the product with the internal ID. This is the small case productID we have configured.
        /// This is different from the productID with the App Store or Play Store.
        /// </summary>
        /// <param name="productID">Product ID.</param>
        public void BuyProduct(string productID)
        {
            // get the product first using internal ID
            BuyProduct(GetProductFromID(productID));
        }

        /// <summary>
        /// Buys the product. This is different from BuyProductID in that any Product productID can be supplied,
        /// not just the internal one.
        /// </summary>
        public void BuyProduct(Product product)
        {
            // An unavailable product or a call before initialization is only logged. No failure
            // callback runs.
            if (IsInitialized)
            {
                if (product != null && product.availableToPurchase)
                {
                    DebugUtils.Log("Purchasing product " + product.definition.id);

                    // asynchronously
                    m_storeController.InitiatePurchase(product);
                }
                else
                {
                    DebugUtils.Log("BuyProductID: FAIL. Product " + (product == null ? "not found." : "not available for purchase."));
                }
            }
            else
            {
                DebugUtils.LogWarning("BuyProductID: FAIL. IAP not initialized.");
            }
        }

        // Restoring purchases on iOS

        /// <summary>
        /// Restores made purchases. This is mandatory on iOS platform.
        /// </summary>
        /// <remarks>As this method is called, a OS message appears with Yes/No buttons. If the user selects Yes,
        /// then all purchases are being restored onto his/her device.
        /// </remarks>
        public void RestorePurchases(Action<bool> onRestorePurchasesFinished = null)
        {
            // If Purchasing has not yet been set up ...
            if (!IsInitialized)
            {
                // ... report the situation and stop restoring. Consider either
                // waiting longer, or retrying initialization.
                DebugUtils.LogWarning("RestorePurchases: FAIL. IAP not initialized.");

                // The callback reports false only in this case.
                if (onRestorePurchasesFinished != null)
                {
                    onRestorePurchasesFinished(false);
                }

                return;
            }

            // Both Apple platforms restore through IAppleExtensions.
            if (Application.platform == RuntimePlatform.IPhonePlayer || 
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                DebugUtils.Log("RestorePurchases started...");

                // Fetch the Apple store-specific subsystem.
                var apple = m_storeExtensions.GetExtension<IAppleExtensions>();
                // Begin the asynchronous process of restoring purchases. Expect
                // a confirmation response in the Action<bool> below, and ProcessPurchase if there are previously
                // purchased products to restore.
                apple.RestoreTransactions((result) => {
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then
                    // no purchases are available to be restored.
                    DebugUtils.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");

                    // Runs later on the store's callback, after RestorePurchases has already
                    // returned.
                    if (onRestorePurchasesFinished != null)
                    {
                        onRestorePurchasesFinished(result);
                    }
                });
            }
            else
            {
                DebugUtils.Log("RestorePurchases: FAIL. Not supported on this platform. Current = " + Application.platform);

                if (onRestorePurchasesFinished != null)
                {
                    onRestorePurchasesFinished(true); // result here doesn't matter for non IOS platforms
                }
            }
        }

        /// <summary>
        /// Reads the store controller directly, so call this only after OnInitialized. WithID gives
        /// null for an unknown ID.
        /// </summary>
        public Product GetProductFromID(string productID)
        {
            return m_storeController.products.WithID(productID);
        }

        public void Initialize(
            Action onIAPInitialized, Action<string> onIAPInitializeFailed, 
            Action<string> onPurchaseCompleted, Action<string, string> onPurchaseFailed)
        {
            // Stored before UnityPurchasing.Initialize because the result arrives later through
            // OnInitialized or OnInitializeFailed, which invoke these.
            m_onIAPInitialized = onIAPInitialized;
            m_onIAPInitializeFailed = onIAPInitializeFailed;
            m_onPurchaseCompleted = onPurchaseCompleted;
            m_onPurchaseFailed = onPurchaseFailed;

            // remove_ads is NonConsumable, so the store keeps the ownership and it can be
            // restored.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Add in-app products here
            builder.AddProduct(UnityIAPManager.RemoveAdsProductID, ProductType.NonConsumable);
                
            // And initialize the service for the developer APIs
            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// Setting both references here is what makes IsInitialized true. The initialized callback
        /// must be non-null.
        /// </summary>
        public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
        {
            // Purchasing has succeeded initializing. Collect our Purchasing references.
            DebugUtils.Log("Unity IAP initialized");

            // Overall Purchasing system, configured with products for this application.
            m_storeController = controller;

            // Store specific subsystem; allows purchase restoration
            m_storeExtensions = extensions;

            // tell the manager that it's successfully initialized
            m_onIAPInitialized();
        }

        public void OnInitializeFailed (InitializationFailureReason error)
        {
            // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with user.
            DebugUtils.LogWarning("Unity IAP initialization failed with error " + error);
            // The failure reason is passed as its enum name.
            m_onIAPInitializeFailed(error + "");
        }
            
        /// <summary>
        /// Callback when Purchase is successful on Android/iOS.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            // Returning Complete tells Unity IAP the purchase is finished and will not be
            // delivered again. The completed callback must record the entitlement before this
            // returns.
            DebugUtils.Log("Purchase of product " + e.purchasedProduct.metadata.localizedTitle +  " complete");
            m_onPurchaseCompleted(e.purchasedProduct.definition.id);
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Callback when Purchase fails on Android/iOS.
        /// </summary>
        public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason)
        {
            DebugUtils.LogWarning("Purchase of product " + product.metadata.localizedTitle + " failed with reason " + failureReason);
            // Passes the internal product ID, then the reason's enum name, matching the
            // (productID, reason) order.
            m_onPurchaseFailed(product.definition.id, failureReason + "");
        }

        /// <summary>
        /// True only after OnInitialized. A failed initialization leaves it false.
        /// </summary>
        public bool IsInitialized 
        {
            get
            {
                // Only say we are initialized if both the Purchasing references are set.
                return m_storeController != null && m_storeExtensions != null;
            }
        }
    }
}
