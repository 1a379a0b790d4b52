// Stand-in for the app store's billing (Unity IAP and the store are not here): buy a product, restore purchases. Nothing is
// paid: a purchase fails and a restore finds nothing, unless a test's own call to SetPaidForTest says a product is paid.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppStore
{
    static readonly HashSet<string> paid = new HashSet<string>();

    static AppStore() => EngineLoop.OnReset += () => { lock (paid) paid.Clear(); };

    public static void Purchase(string productId, Action<string> onPurchased, Action<string> onFailed)
    {
        bool ok;
        lock (paid) ok = paid.Contains(productId);
        HostLog.Write("[AppStore] purchase " + productId + (ok ? ": paid" : ": failed, not paid"));
        EngineLoop.Post(() => (ok ? onPurchased : onFailed)?.Invoke(productId));
    }

    public static void Restore(Action<string[]> onRestored)
    {
        string[] products;
        lock (paid) products = paid.ToArray();
        HostLog.Write("[AppStore] restore: " + products.Length + " product(s)");
        EngineLoop.Post(() => onRestored?.Invoke(products));
    }

    // Only tests call this.
    public static void SetPaidForTest(string productId)
    {
        lock (paid) paid.Add(productId);
    }
}
