/*
 * Reads text attached to enum fields through DescriptionAttribute and formats ErrorType values as
 * error codes. GetDescription finds the field matching the enum value by name and returns its
 * attribute text. It returns an empty string when the field has no attribute, and null for a null
 * value.
 */
using System;

namespace GalreBex
{
    [AttributeUsage(AttributeTargets.Field)]
    public class DescriptionAttribute : Attribute
    {
        public string Description { get; set; }

        public override string ToString()
        {
            return Description;
        }

        public DescriptionAttribute(string description)
        {
            Description = description;
        }
    }

    public static class EnumExtensions
    {
        public static string GetDescription(this Enum value)
        {
            if (value == null) return null;

            // Get the type of the enum
            var type = value.GetType();
            if (!type.IsEnum)
            {
                throw new ApplicationException("Value parameter must be an enum.");
            }

            // Get the value of passed enum
            var field = type.GetField(value.ToString());

            var attributes = field.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes == null || attributes.Length == 0) return "";

            // When several attributes are found, they are joined with newlines, each prefixed with
            // a number.
            if (attributes.Length > 1)
            {
                string descriptions = "1. " + attributes[0];
                for(int i = 1; i < attributes.Length; i++)
                {
                    descriptions += "\n" + i + ". " + attributes[i];
                }
                return descriptions;
            }

            return attributes[0].ToString();
        }

        public static string GetErrorCode(this ErrorType code)
        {
            // Pads the number to four digits, so 7 becomes "E0007". GetErrorMessage in
            // ApplicationAPI reads those digits back.
            return "E" + ((int)code).ToString("D4");
        }
    }
}
