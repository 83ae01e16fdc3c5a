/*
 * A typed collection of IPRange built on WithEventsCollection. Its change hook keeps each range's
 * link to the collection that owns it. Adding a range that already belongs to a collection throws
 * NotSupportedException, so one range can't be shared. Removing a range clears the link, so the
 * range may be added elsewhere. The typed members forward to the underlying List.
 */
namespace CodeSmith.Engine.Licensing
{
	using System;
	using System.ComponentModel;

	using App.Imaging;

	[Serializable]
	internal sealed class IPRangeCollection : WithEventsCollection
	{
		public IPRangeCollection() {}

		public new IPRange this[int index]
		{
			// An element that is not an IPRange comes back as null.
			get { return List[index] as IPRange; }
			set { List[index] = value; }
		}

		protected override void ApplyCollectionChange(CollectionItemEventArgs e)
		{
			IPRange range = e.Element as IPRange;

			if (e.Action == CollectionChangeAction.Add)
			{
				// A range still linked to a collection cannot be added again, whether to another
				// collection or to this one.
				if (range._collection != null)
				{
					throw new NotSupportedException();
				}

				range._collection = this;
			}
			else if (e.Action == CollectionChangeAction.Remove)
			{
				range._collection = null;
			}

			// The ownership link is updated before the base class applies the change.
			base.ApplyCollectionChange(e);
		}

		public void Add(IPRange range)
		{
			List.Add(range);
		}

		public void Insert(Int32 index, IPRange iprange)
		{
			List.Insert(index, iprange);
		}

		public void Remove(IPRange iprange)
		{
			List.Remove(iprange);
		}

		public void CopyTo(IPRange[] iprange, Int32 index)
		{
			List.CopyTo(iprange, index);
		}

		public Int32 IndexOf(IPRange iprange)
		{
			return List.IndexOf(iprange);
		}

		public Boolean Contains(IPRange iprange)
		{
			return List.Contains(iprange);
		}
	}
}
