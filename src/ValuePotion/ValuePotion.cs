/*
 * Holds a container id with a list of ad item ids, and hands the ids out one at a time as AdItem
 * values.
 */
using System;
using UnityEngine;

namespace ValuePotion
{
	[System.Serializable]
	public class AdContainer
	{
		public string containerId;
		public int[] itemIds;

		public AdContainer(string containerId, int[] itemIds)
		{
			this.containerId = containerId;
			this.itemIds = itemIds;
		}

        public bool isAdEmpty()
        {
            // True when no ids remain, e.g. after PopAd has taken every one.
            return itemIds.Length == 0;
        }

        /// <summary>
        /// Takes the first id and keeps the rest in a new, shorter array, e.g. ids [4, 7, 9] return
        /// item 4 and leave [7, 9]. Returns null once no ids remain.
        /// </summary>
        public AdItem PopAd()
        {
            if (itemIds.Length == 0)
                return null;
            int[] newItemIds = new int[itemIds.Length - 1];
            for (int i = 0; i < newItemIds.Length; i++)
                newItemIds[i] = itemIds[i + 1];
            AdItem a = new AdItem(containerId, itemIds[0]);
            itemIds = newItemIds;
            return a;
        }
	}

	[System.Serializable]
	public class AdItem
	{
        public string containerId;
        public int itemId;

        /// <summary>
        /// The internal constructor means only code in this assembly, such as PopAd, creates items.
        /// </summary>
        internal AdItem(string containerId, int itemId)
        {
            this.containerId = containerId;
            this.itemId = itemId;
        }
    }
}
