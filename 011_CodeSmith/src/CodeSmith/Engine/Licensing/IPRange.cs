/*
 * An inclusive range of IP addresses used by the IP address limit. The constructor rejects null
 * addresses, mixed families and the None addresses, and it swaps the ends so that First is not
 * above Last. Contains tests an address against both ends. The setters raise Changed. After
 * IChange.MakeReadOnly is called, any further assignment throws.
 */
using System;
using System.Net;
using App.Imaging;

namespace ZaltaVex.Licensing.v5
{
	[Serializable]
	internal sealed class IPRange : IChange
	{
		/// <summary>
		/// This back-reference is set and cleared by IPRangeCollection when the range is added or
		/// removed, and the First setter reads it.
		/// </summary>
		internal IPRangeCollection _collection;

		private bool _isReadOnly;
		private IPAddress _first;
		private IPAddress _last;

		public event ChangeEventHandler Changed;

		private void OnChanged(ChangeEventArgs eventArgs)
		{
			if (Changed != null)
				Changed(this, eventArgs);
		}

		/// <summary>
		/// The parameterless constructor leaves both ends null, and ToString then falls back to the
		/// type name.
		/// </summary>
		public IPRange()
		{
		}

		public IPRange(IPAddress first, IPAddress last)
		{
			Check.NotNull(first, "first");
			Check.NotNull(last, "last");

			if (first.AddressFamily != last.AddressFamily)
				throw new SecureLicenseException("E_IPMustBeSameFamily");

			// The None sentinels are rejected as endpoints.
			if (first == IPAddress.None || first == IPAddress.IPv6None || last == IPAddress.None || last == IPAddress.IPv6None)
				throw new SecureLicenseException("E_InvalidIPRange");

			// If the last is lower than the first, then swap so the last is greater
			if (IPAddressLimit.CompareIPAddresses(first, last) > 0)
			{
				_first = last;
				_last = first;
			}
			else
			{
				_first = first;
				_last = last;				
			}
		}

		public IPAddress First
		{
			get { return _first; }
			set
			{
				ThrowIfImmutable();

				// First also refuses changes while the owning collection is read-only.
				if (_collection != null && _collection.IsReadOnly)
					throw new SecureLicenseException("E_LicenseReadOnly");

				if (value == IPAddress.None || value == IPAddress.IPv6None)
					throw new SecureLicenseException("E_InvalidIPRange");

				if (_first != value)
				{
					_first = value;
					OnChanged(new ChangeEventArgs("First", this));
				}
			}
		}

		public IPAddress Last
		{
			get { return _last; }
			set
			{
				ThrowIfImmutable();

				if (value == IPAddress.None || value == IPAddress.IPv6None)
					throw new SecureLicenseException("E_InvalidIPRange");

				if (_last != value)
				{
					_last = value;
					OnChanged(new ChangeEventArgs("Last", this));
				}
			}
		}

		public bool Contains(IPAddress ipaddress)
		{
			if (IPAddressLimit.CompareIPAddresses(ipaddress, _first) >= 0 && IPAddressLimit.CompareIPAddresses(ipaddress, _last) <= 0)
			{
				return true;
			}

			return false;
		}

		public override string ToString()
		{
			if (_first != null && _last != null)
				return _first.ToString() + " - " + _last.ToString();
			return base.ToString();
		}

		void IChange.MakeReadOnly()
		{
			_isReadOnly = true;
		}

		private void ThrowIfImmutable()
		{
			if (_isReadOnly)
				throw new SecureLicenseException("E_ReadOnlyObject", "IPRange");
		}
	}
}
