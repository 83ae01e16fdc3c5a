using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace CodeSmith.Core.Helpers
{
	public static class ObjectDumper
	{
		/// <summary>
		/// Writes the target as an element named after its type, holding one element per public
		/// property and field. Text, numbers, dates and enums are written as text; other objects
		/// are expanded depth levels below the target's members and given as their ToString()
		/// beyond that; collections list their items. Members named in exclusions, and members
		/// whose getter throws, are left out. The writer is flushed at the end.
		/// </summary>
		public static void WriteXml(object target, int depth, IEnumerable<string> exclusions, XmlWriter writer)
		{
			var excluded = new HashSet<string>(exclusions ?? Enumerable.Empty<string>());
			WriteValue(target.GetType().Name, target, depth + 1, excluded, writer);
			writer.Flush();
		}

		private static void WriteValue(string name, object value, int depth, HashSet<string> excluded, XmlWriter writer)
		{
			writer.WriteStartElement(XmlConvert.EncodeLocalName(name));

			if (value is IConvertible || value is IFormattable || value is Type || value is Uri)
				writer.WriteString(Convert.ToString(value, CultureInfo.InvariantCulture));
			else if (value != null && depth <= 0)
				writer.WriteString(value.ToString());
			else if (value is IEnumerable)
				foreach (object item in (IEnumerable)value)
					WriteValue(item == null ? "Item" : item.GetType().Name, item, depth - 1, excluded, writer);
			else if (value != null)
				WriteMembers(value, depth, excluded, writer);

			writer.WriteEndElement();
		}

		private static void WriteMembers(object value, int depth, HashSet<string> excluded, XmlWriter writer)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
			IEnumerable<MemberInfo> members = value.GetType().GetProperties(flags)
				.Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
				.Cast<MemberInfo>()
				.Concat(value.GetType().GetFields(flags));

			foreach (MemberInfo member in members.Where(m => !excluded.Contains(m.Name)))
			{
				object memberValue;
				try
				{
					var property = member as PropertyInfo;
					memberValue = property != null ? property.GetValue(value, null) : ((FieldInfo)member).GetValue(value);
				}
				catch (Exception)
				{
					continue;
				}

				WriteValue(member.Name, memberValue, depth - 1, excluded, writer);
			}
		}
	}
}
