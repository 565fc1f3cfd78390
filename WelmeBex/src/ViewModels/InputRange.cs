/*
 * Describes the constraints on a popup input: an integer minimum and maximum, the checks to apply,
 * an optional regular expression and the keyboard to show. Constructors that take no regex leave
 * Regex null. The regex-only constructor leaves MinValue and MaxValue at 0 and requests only the
 * REGEX check.
 */
namespace WelmeBex.ViewModels
{
public class InputRange
{
		public int MinValue { get; set;}
		public int MaxValue { get; set;}
		public string Regex { get; set; }
		public InputCheckType[] CheckTypes { get; set;}

		public Xamarin.Forms.Keyboard KeyboardType { get; set; }

		/// <summary>
		/// Wraps the single check type in a one-element array.
		/// </summary>
		public InputRange(int minValue,int maxValue,InputCheckType type,Xamarin.Forms.Keyboard keyboardType)
		{
				MinValue = minValue;
				MaxValue = maxValue;
				CheckTypes = new InputCheckType[]{type};
				KeyboardType = keyboardType;
		}

		public InputRange(int minValue,int maxValue,InputCheckType[] types,string regex,Xamarin.Forms.Keyboard keyboardType)
		{
				MinValue = minValue;
				MaxValue = maxValue;
				CheckTypes = types;
				KeyboardType = keyboardType;
				Regex = regex;
		}

		/// <summary>
		/// Same as the regex constructor but leaves Regex null, so it suits check lists without
		/// REGEX.
		/// </summary>
		public InputRange(int minValue,int maxValue,InputCheckType[] types,Xamarin.Forms.Keyboard keyboardType)
		{
				MinValue = minValue;
				MaxValue = maxValue;
				CheckTypes = types;
				KeyboardType = keyboardType;
		}

		public InputRange(string regex,Xamarin.Forms.Keyboard keyboardType)
		{
				Regex = regex;
				CheckTypes = new InputCheckType[]{ InputCheckType.REGEX };
				KeyboardType = keyboardType;
		}
}
}
