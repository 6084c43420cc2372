// Stand-in for the maker's Chukeh library (not to be had): conversions the project calls.
using System;
using System.Globalization;
using System.Web;

namespace Chukeh
{
    public class Base
    {
        public static int ToInt(object Value)
        {
            int Result;
            return int.TryParse(ToString(Value).Trim(), out Result) ? Result : (int)Math.Truncate(ToDouble(Value));
        }

        public static long ToLong(object Value)
        {
            long Result;
            return long.TryParse(ToString(Value).Trim(), out Result) ? Result : (long)Math.Truncate(ToDouble(Value));
        }

        static double ToDouble(object Value)
        {
            double Result;
            return double.TryParse(ToString(Value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Result) && Math.Abs(Result) < long.MaxValue ? Result : 0;
        }

        public static bool ToBool(object Value)
        {
            string Text = ToString(Value).Trim().ToLower();
            return Text == "true" || Text == "1" || Text == "on" || Text == "yes";
        }

        public static DateTime ToDateTime(object Value)
        {
            return ToDateTime(Value, DateTime.MinValue);
        }

        public static DateTime ToDateTime(object Value, DateTime Default)
        {
            if (Value is DateTime) return (DateTime)Value;
            DateTime Result;
            return DateTime.TryParse(ToString(Value).Trim(), out Result) ? Result : Default;
        }

        public static string ToString(object Value)
        {
            return Value == null || Value is DBNull ? string.Empty : Value.ToString();
        }

        public static bool IsNull(object Value)
        {
            return Value == null || Value is DBNull || Value.ToString().Trim() == string.Empty;
        }

        public static bool IsInt(object Value)
        {
            int Result;
            return int.TryParse(ToString(Value).Trim(), out Result);
        }

        public static string[] GetStrings(string Value)
        {
            return Array.FindAll(Array.ConvertAll(ToString(Value).Split(new char[] { ',', '，', '\r', '\n' }), s => s.Trim()), s => s != string.Empty);
        }

        public static int Length(string Value)
        {
            return new StringInfo(ToString(Value)).LengthInTextElements;
        }

        public static string SubString(string Value, int Length)
        {
            StringInfo Info = new StringInfo(ToString(Value));
            return Info.LengthInTextElements <= Length ? Info.String : Info.SubstringByTextElements(0, Length);
        }

        public static string ToHTML(string Value)
        {
            return HttpUtility.HtmlEncode(ToString(Value)).Replace("\r\n", "<br />").Replace("\n", "<br />");
        }

        public static string ToSize(long Bytes)
        {
            string[] Units = { "B", "KB", "MB", "GB", "TB" };
            double Size = Bytes;
            int Unit = 0;
            while (Size >= 1024 && Unit < Units.Length - 1)
            {
                Size /= 1024;
                Unit++;
            }
            return Math.Round(Size, 2).ToString(CultureInfo.InvariantCulture) + " " + Units[Unit];
        }
    }
}
