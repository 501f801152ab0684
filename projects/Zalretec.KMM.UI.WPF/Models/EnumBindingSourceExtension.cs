/*
 * Markup extension that gives XAML the values of an enum type. The setter rejects any type that is
 * not an enum or a nullable enum. For a nullable enum, ProvideValue returns an object array whose
 * first slot stays null, ahead of the values.
 */
using System;
using System.Windows.Markup;

namespace Zalretec.KMM.UI.WPF.Models
{
	public class EnumBindingSourceExtension : MarkupExtension
	{
		private Type _EnumType;
		public Type EnumType
		{
			get { return this._EnumType; }
			set
			{
				if (value != this._EnumType)
				{
					if (null != value)
					{
						Type enumType = Nullable.GetUnderlyingType(value) ?? value;
						if (!enumType.IsEnum)
							throw new ArgumentException("Type must be for an Enum.");
					}

					this._EnumType = value;
				}
			}
		}

		public EnumBindingSourceExtension() { }

		public EnumBindingSourceExtension(Type enumType)
		{
			this.EnumType = enumType;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			if (this._EnumType == null)
				throw new InvalidOperationException("The EnumType must be specified.");

			Type actualEnumType = Nullable.GetUnderlyingType(this._EnumType) ?? this._EnumType;
			Array enumValues = Enum.GetValues(actualEnumType);

			if (actualEnumType == this._EnumType)
				return enumValues;

			// Example: a nullable enum with three members gives four slots. Index 0 stays null and
			// stands for the nullable's null value, and CopyTo fills indexes 1 to 3.
			Array tempArray = Array.CreateInstance(typeof(object), enumValues.Length + 1);
			enumValues.CopyTo(tempArray, 1);
			return tempArray;
		}
	}
}
