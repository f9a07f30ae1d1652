/*
 * Turns an enum type into an array of anonymous objects, each pairing an enum value with its
 * Description attribute text run through TranslateExtension.Translate, or with the value itself
 * when it has no Description.
 */
using System;
using System.Linq;

using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
namespace TalraNia.util
{
    public class EnumTranslateExtension : MarkupExtension
    {
        [ConstructorArgument("enumType")]
        public Type EnumType
        {
            get;
            set;
        }

        public EnumTranslateExtension()
        {
        }

        public EnumTranslateExtension(Type enumType)
        {
            EnumType = enumType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (EnumType == null)
                throw new ArgumentException("The enum type is not set");

            // Enum.GetValues keeps declaration order, and GetMember(value.ToString())[0] finds the
            // value's field; for example, a member marked Description("Red") yields
            // Translate("Red").
            return (from object value in Enum.GetValues(EnumType).Cast<object>() select new
            {
                Value = value,
                Description = value.GetType().GetMember(value.ToString())[0].GetCustomAttributes(true).OfType<DescriptionAttribute>().Count() > 0 ?
                    TranslateExtension.Translate(value.GetType().GetMember(value.ToString())[0].GetCustomAttributes(true).OfType<DescriptionAttribute>().First().Description) : value
            }).ToArray();
        }
    }
}
