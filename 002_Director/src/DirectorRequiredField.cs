/*
 * Field validation attribute with no data; its presence alone marks the field.
 */
using System;

namespace Director
{
	[AttributeUsage(AttributeTargets.Field)]
	public class DirectorRequiredField : DirectorFieldValidateAttribute
	{
	}
}
