/*
 * Collection of variables indexed by Key, with a linear search by value that returns the first
 * match in insertion order.
 */
using System;
using System.Collections.ObjectModel;

namespace CodeSmith.Engine.Schema
{
	[Serializable]
	public class VariableCollection : KeyedCollection<string, Variable>
	{
		/// <summary>
		/// Adding a second variable with a key already present throws, as KeyedCollection requires
		/// unique keys.
		/// </summary>
		protected override string GetKeyForItem(Variable item)
		{
			return item.Key;
		}

		public bool TryGetByValue(string value, out Variable variable)
		{
			variable = null;

			foreach (var v in Items)
			{
				if (v.Value == value)
				{
					variable = v;
					return true;
				}
			}

			return false;
		}
	}
}
