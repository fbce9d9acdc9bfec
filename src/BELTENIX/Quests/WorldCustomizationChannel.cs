/*
 * Serializable pairing of a name with a list of quest conditions, which starts out empty.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace BELTENIX.Quests
{
	[System.Serializable]
	public class WorldCustomizationChannel
	{
	    public string Name;
		public List<QuestCondition> Conditions = new List<QuestCondition>();
	}

}
