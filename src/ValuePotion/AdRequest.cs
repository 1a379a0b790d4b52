/*
 * Groups a banner ad request's placement, size and callback with a unique id made when the request
 * is created.
 */
using System;
using UnityEngine;

namespace ValuePotion
{
	public class AdRequest
	{
		private string uuid;
		private string placement;
		private AdDimension dimension;

        private event RequestBannerAdCallback requestAdCallback;

		/// <summary>
		/// Result codes with fixed numeric values: 0 for fill, 1 for no fill, 99 for unknown.
		/// </summary>
		public enum Code
        {
            Fill = 0,
            NoFill = 1,
            Unknown = 99
        }

        public AdRequest(string placement, AdDimension dimension, RequestBannerAdCallback callback)
        {
            this.placement = placement;
            this.dimension = dimension;
            this.requestAdCallback = callback;

            // A new GUID string per request, so two requests with the same placement still get
            // different ids.
            uuid = Guid.NewGuid().ToString();
		}

		public string GetUUID(){ return uuid; }

		public string GetPlacement(){ return placement; }

        public AdDimension GetAdDimension(){ return dimension; }

        public RequestBannerAdCallback GetCallback() { return requestAdCallback; }
	}
}
