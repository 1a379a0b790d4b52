/*
 * Ties an ad item and a banner position to a component on a scene object, and passes attach,
 * detach and destroy to ValuePotionManager.
 */
using UnityEngine;

namespace ValuePotion
{
	public class BannerView : MonoBehaviour
    {
        private AdItem adItem;
        private BannerPosition position;

        private BannerView() { }

        /// <summary>
        /// The constructor is private, so instances come only from here, added with AddComponent to
        /// the given scene's GameObject.
        /// </summary>
        public static BannerView CreateOn(MonoBehaviour scene, AdItem adItem, BannerPosition position)
        {
            var bannerView = scene.gameObject.AddComponent<BannerView>();
            bannerView.adItem = adItem;
            bannerView.position = position;
            return bannerView;
        }

        public AdItem GetAdItem(){ return adItem; }
        public BannerPosition GetBannerPosition(){ return position; }

        public void Attach()
        {
            ValuePotionManager.AttachBannerView(this);
        }

		public void Detach()
        {
            // An explicit Detach passes false; OnDestroy makes the same call with true.
            ValuePotionManager.DetachBannerView(this, false);
        }

		public void OnDestroy()
        {
            ValuePotionManager.DetachBannerView(this, true);
        }
	}
}
