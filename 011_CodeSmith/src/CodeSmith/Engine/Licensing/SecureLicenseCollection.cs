namespace ZaltaVex.Licensing.v5
{
	#region Using

	using System;
	using App.Imaging;

	#endregion

	/// <summary>
	/// A collection of <see cref="SecureLicense"/>s.
	/// </summary>
	[Serializable]
	internal sealed class SecureLicenseCollection : WithEventsCollection
	{
		#region Fields

		/// <summary>
		/// The license file given to every license inserted into this collection. It stays null
		/// when the parameterless constructor is used.
		/// </summary>
		internal LicenseFile _licenseFile;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance <see cref="SecureLicenseCollection"/> class.
		/// </summary>
		public SecureLicenseCollection() { }

		/// <summary>
		/// Initializes a new instance <see cref="SecureLicenseCollection"/> class.
		/// </summary>
		internal SecureLicenseCollection(LicenseFile licenseFile)
		{
			_licenseFile = licenseFile;
		}

		#endregion

		#region Public Properties

		public LicenseFile LicenseFile
		{
			get { return (_licenseFile); }
		}

		/// <summary>
		/// Indexer accessing an item by numeric index.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The property was set on a negative index or an index greater then <see cref="Count"/>.
		/// </exception>
		public SecureLicense this[int index]
		{
			get { return (List[index] as SecureLicense); }
			set { List[index] = value; }
		}

		/// <summary>
		/// Indexer accessing an item by string index.
		/// </summary>
		/// <exception cref="SecureLicenseException">
		/// The property was set with a license whose id differs from <paramref name="key"/>.
		/// </exception>
		public SecureLicense this[string key]
		{
			get
			{
				int index = IndexOf(key);
				// An unknown id gives null rather than throwing.
				if (index == -1) return (null);
				return (this[index]);
			}
			set
			{
				// The key must equal the license's own id, so that lookup by id and the stored
				// license always agree.
				if (value.LicenseId != key) throw (new SecureLicenseException("E_InvalidIdForLicense"));
				int index = IndexOf(key);
				// An unknown key appends the license. A known key replaces the first license with
				// that id, in place.
				if (index == -1)
					Add(value);
				else
					this[index] = value;
			}
		}

		#endregion

		#region OnEvent Methods

		/// <summary>
		/// Base handling runs first. Then the inserted license is pointed at this collection's
		/// license file, so a license always refers to the file of the collection that holds it.
		/// </summary>
		protected override void OnElementInserted(CollectionEventArgs eventArgs)
		{
			base.OnElementInserted(eventArgs);
			var license = eventArgs.Element as SecureLicense;
			if(license != null)
				license._licenseFile = _licenseFile;
		}

		#endregion

		#region Public Instance Methods

		/// <summary>
		/// Add a license item.
		/// </summary>
		/// <param name="license">The <see cref="SecureLicense"/> to add to this collection.</param>
		/// <returns>The index of the added item.</returns>
		public int Add(SecureLicense license)
		{
			return (List.Add(license));
		}

		/// <summary>
		/// Add an array of license items.
		/// </summary>
		/// <param name="secureLicense">
		/// An array of <see cref="SecureLicense"/> objects to add to the collection.
		/// </param>
		public void AddRange(SecureLicense[] secureLicense)
		{
			// A null array is ignored rather than treated as an error.
			if (secureLicense == null) return;
			foreach (SecureLicense resource in secureLicense)
				Add(resource);
		}

		/// <summary>
		/// Add a <see cref="SecureLicenseCollection"/> to the current collection.
		/// </summary>
		public void AddRange(SecureLicenseCollection secureLicenseCollection)
		{
			if (secureLicenseCollection == null) return;
			foreach (SecureLicense item in secureLicenseCollection)
				Add(item);
		}

		/// <summary>
		/// Insert an element at a given index.
		/// </summary>
		/// <param name="index">The location to insert the value.</param>
		/// <param name="license">The <see cref="SecureLicense"/> to insert.</param>
		public void Insert(int index, SecureLicense license)
		{
			List.Insert(index, license);
		}

		/// <summary>
		/// Remove a particular <see cref="SecureLicense"/> from the list.
		/// </summary>
		/// <param name="license">The value to remove.</param>
		public void Remove(SecureLicense license)
		{
			List.Remove(license);
		}

		/// <summary>
		/// Removes an element with the specified key from the <see cref="SecureLicenseCollection"/>.
		/// </summary>
		/// <param name="licenseId">The key of the element to remove.</param>
		public void Remove(string licenseId)
		{
			// Removing an id that isn't present does nothing.
			int index = IndexOf(licenseId);
			if (index != -1)
				RemoveAt(index);
		}

		/// <summary>
		/// Copies a collection of <see cref="SecureLicense"/> objects to an array.
		/// </summary>
		/// <param name="secureLicense">The destination array.</param>
		/// <param name="index">The index to start copying from.</param>
		/// <exception cref="ArgumentNullException"><paramref name="secureLicense"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="index"/> is less than zero or too large for the array.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// There is not enough space in <paramref name="secureLicense"/> to copy all the items
		/// starting at <paramref name="index"/>.
		/// </exception>
		public void CopyTo(SecureLicense[] secureLicense, int index)
		{
			List.CopyTo(secureLicense, index);
		}

		/// <summary>
		/// Return the index of a specified <see cref="SecureLicense"/> object.
		/// </summary>
		/// <param name="secureLicense">The element to find.</param>
		/// <returns>The zero-based index of the element.</returns>
		public int IndexOf(SecureLicense secureLicense)
		{
			return (List.IndexOf(secureLicense));
		}

		/// <summary>
		/// Returns the zero-based index of the first occurrance of an element.
		/// </summary>
		/// <param name="licenseId">The key of the element to find.</param>
		/// <returns>The zero-based index of the first occurrence of the element.</returns>
		public int IndexOf(string licenseId)
		{
			// Linear search using exact, case-sensitive id comparison. With duplicate ids, only
			// the first can be reached by id.
			for (int index = 0; index < Count; index++)
				if (this[index].LicenseId == licenseId) return (index);
			return (-1);
		}

		/// <summary>
		/// Returns <see langword="true"/> if the specified element exists in
		/// the collection.
		/// </summary>
		public bool Contains(SecureLicense license)
		{
			return (List.Contains(license));
		}

		/// <summary>
		/// Returns the elements of the collection as an array of <see cref="SecureLicense"/> elements.
		/// </summary>
		/// <returns>The elements of the collection, as an array.</returns>
		public SecureLicense[] ToArray()
		{
			// An empty collection gives null, not an empty array, so callers must check for null.
			if (Count == 0) return (null);
			SecureLicense[] items = new SecureLicense[Count];
			CopyTo(items, 0);
			return (items);
		}

		#endregion
	}
}
