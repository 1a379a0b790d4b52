/*
 * Describes where a banner sits: an alignment plus padding on each side, built from one uniform
 * value or four separate values.
 */
using System;
using UnityEngine;

namespace ValuePotion
{
	[System.Serializable]
	public class BannerPadding
    {
        public int left, top, right, bottom;

        /// <summary>
        /// Gives all four sides the same padding value.
        /// </summary>
        public BannerPadding(int padding)
        {
            left = padding;
            top = padding;
            right = padding;
            bottom = padding;
        }

        public BannerPadding(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }
    }

	[System.Serializable]
	public class BannerPosition
    {
        public BannerAlign align;
        public BannerPadding padding;

        /// <summary>
        /// With only an alignment, padding is 0 on every side.
        /// </summary>
        public BannerPosition(BannerAlign align)
        {
            this.align = align;
            this.padding = new BannerPadding(0);
        }

        /// <summary>
        /// The passed BannerPadding is stored by reference, so later changes to that object affect
        /// this position.
        /// </summary>
        public BannerPosition(BannerAlign align, BannerPadding padding)
        {
            this.align = align;
            this.padding = padding;
        }

        public BannerPosition(BannerAlign align, int padding)
        {
            this.align = align;
            this.padding = new BannerPadding(padding);
        }

        /// <summary>
        /// Builds its own BannerPadding from four per-side values.
        /// </summary>
        public BannerPosition(BannerAlign align, int leftPadding, int topPadding, int rightPadding, int bottomPadding)
        {
            this.align = align;
            this.padding = new BannerPadding(leftPadding, topPadding, rightPadding, bottomPadding);
        }
	}
}
