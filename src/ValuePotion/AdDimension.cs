/*
 * Holds a banner's width and height, with three preset sizes.
 */
using System;
using UnityEngine;

namespace ValuePotion
{
	[System.Serializable]
	public class AdDimension
	{
		public int placementWidth;
		public int placementHeight;

		public AdDimension(int width, int height)
		{
			placementWidth = width;
			placementHeight = height;
		}

		/* Predefined available banner sizes */

		public static AdDimension Banner { get { return new AdDimension(320, 50); } }

		public static AdDimension LargeBanner { get { return new AdDimension(320, 100); } }

		public static AdDimension MediumRectAngle { get { return new AdDimension(300, 250); } }

	}
}
