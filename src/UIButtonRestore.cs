using System;
using UnityEngine;

/// <summary>
/// Restore-purchases button: asks the store and raises OnRestore for each product it gives back.
/// </summary>
public class UIButtonRestore : MonoBehaviour
{
    public event Action<string> OnRestore;

    //Call by button
    public void Restore()
    {
        UILogView.Log("[Restore] Restoring purchases...");
        AppStore.Restore((productIds) =>
        {
            foreach (var productId in productIds)
            {
                if (OnRestore != null)
                {
                    OnRestore(productId);
                }
            }
        });
    }
}
