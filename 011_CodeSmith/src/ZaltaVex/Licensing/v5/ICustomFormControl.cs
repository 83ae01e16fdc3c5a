/*
 * Component contract that validates a named field and moves values to and from a
 * LicenseValuesDictionary with a prefix.
 */
using System;
using System.ComponentModel;

namespace ZaltaVex.Licensing.v5
{
	internal interface ICustomFormControl : IComponent
	{
		Boolean ValidateField(String field);
		void AddValues(String prefix, LicenseValuesDictionary values);
		void InitializeFields(String prefix, LicenseValuesDictionary values);
	}
}
