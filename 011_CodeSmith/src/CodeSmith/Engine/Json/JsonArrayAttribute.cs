using System;

namespace CodeSmith.Engine.Json
{
	/// <summary>
	/// Instructs the <see cref="JsonSerializer"/> how to serialize the collection.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class|AttributeTargets.Interface, AllowMultiple = false)]
    public sealed class JsonArrayAttribute : JsonContainerAttribute
    {
		/// <summary>
		/// Stays false unless set through the property or the bool constructor.
		/// </summary>
		private bool _allowNullItems;

		/// <summary>
		/// Gets or sets a value indicating whether null items are allowed in the collection.
		/// </summary>
		/// <value><c>true</c> if null items are allowed in the collection; otherwise, <c>false</c>.</value>
		public bool AllowNullItems
		{
			get { return _allowNullItems; }
			set { _allowNullItems = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JsonArrayAttribute"/> class.
		/// </summary>
		public JsonArrayAttribute()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JsonArrayAttribute"/> class with a flag indicating whether null items are allowed in the collection.
		/// </summary>
		/// <param name="allowNullItems">A flag indicating whether null items are allowed in the collection.</param>
		public JsonArrayAttribute(bool allowNullItems)
		{
			// Only constructor that sets the flag. The id overload passes just the id to the base
			// and leaves the flag false.
			_allowNullItems = allowNullItems;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JsonArrayAttribute"/> class with the specified container Id.
		/// </summary>
		/// <param name="id">The container Id.</param>
		public JsonArrayAttribute(string id) : base(id)
		{
		}
	}
}
