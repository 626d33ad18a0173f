/*
 * Attaches a method name to a field; two attributes are equal when their names match, and one with
 * an empty name counts as the default.
 */
using System;

namespace PrivOffUpload.ePochta
{
	[AttributeUsage(AttributeTargets.Field)]
	internal class MethodAttribute : Attribute
	{
		public static readonly MethodAttribute Default = new MethodAttribute();
		public virtual string Method
		{
			get { return MethodValue; }
		}
		protected string MethodValue { get; set; }
		public MethodAttribute()
			: this(string.Empty)
		{
		}
		public MethodAttribute(string method)
		{
			MethodValue = method;
		}
		public override bool Equals(object obj)
		{
			if (obj == this)
				return true;

			var other = obj as MethodAttribute;
			return (other != null) && other.Method == Method;
		}
		public override int GetHashCode()
		{
			// Hashes the same string Equals compares, so equal attributes hash alike.
			return Method.GetHashCode();
		}
		public override bool IsDefaultAttribute()
		{
			return Equals(Default);
		}
	}
}
