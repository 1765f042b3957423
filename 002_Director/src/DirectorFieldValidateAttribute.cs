/*
 * Abstract base for the attributes that mark classes or fields for validation.
 */
using System;

namespace Director
{
	public abstract class DirectorFieldValidateAttribute : Attribute
	{
	}
}
