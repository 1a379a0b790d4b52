// Stand-in for the ValuePotion banner ad SDK (ValuePotion is not here): banner views attached and detached are recorded in the
// host log and printed. The game's BannerView (Game assembly) comes in as a MonoBehaviour.
using UnityEngine;

namespace ValuePotion
{
    public enum BannerAlign { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }

    // Answer to a banner request: code is the game's AdRequest.Code, adItem its AdItem.
    public delegate void RequestBannerAdCallback(int code, object adItem);

    public static class ValuePotionManager
    {
        public static void AttachBannerView(MonoBehaviour bannerView) => HostLog.Write("[ValuePotion] AttachBannerView " + bannerView.name);

        public static void DetachBannerView(MonoBehaviour bannerView, bool destroyed) =>
            HostLog.Write("[ValuePotion] DetachBannerView " + bannerView.name + (destroyed ? " (destroyed)" : ""));
    }
}
