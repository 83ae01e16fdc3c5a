/*
 * Stores ActivationProfile objects in the List inherited from WithEventsCollection, with typed
 * add, insert and search, lookup by a reference id given as a string, and bulk adds that call Add
 * once per item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaltaVex.Licensing.v5
{
	[Serializable]
	internal sealed class ActivationProfileCollection : WithEventsCollection
	{
		public ActivationProfileCollection()
		{ }
		
		/// <summary>
		/// The getter casts with 'as', so an element that is not an ActivationProfile reads as null
		/// instead of throwing.
		/// </summary>
		public ActivationProfile this[int index] { get { return List[index] as ActivationProfile; } set { List[index] = value; } }
		public ActivationProfile this[string referenceId]
		{
			get
			{
				// The key is parsed once; the scan then returns the first profile with that
				// ReferenceId, so among duplicates the earliest wins, and null when none match.
				int intReferenceId = Toolbox.FastParseInt32(referenceId);
				foreach(ActivationProfile activation in this)
				{
					if(activation.ReferenceId == intReferenceId)
						return activation;						
				}
				return null;
			}
		}		
		public int Add(ActivationProfile profile) { return List.Add(profile); }
		public void AddRange(ActivationProfile[] profiles)
		{
			// A null array adds nothing rather than throwing.
			if(profiles == null) return;			
			foreach(ActivationProfile profile in profiles)
				this.Add(profile);
		}
		public void AddRange(ActivationProfileCollection profiles)
		{
			if(profiles == null) return;			
			foreach(ActivationProfile profile in profiles)
				this.Add(profile);
		}
		public void Insert(int index, ActivationProfile profile) { List.Insert(index, profile); }
		public void Remove(ActivationProfile profile) { List.Remove(profile); }
		public void CopyTo(ActivationProfile[] array, int index) { List.CopyTo(array, index); }
		public int IndexOf(ActivationProfile profile) { return List.IndexOf(profile); }
		public bool Contains(ActivationProfile profile) { return List.Contains(profile); }
	}
}
