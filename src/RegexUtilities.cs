/*
 * Checks that text looks like an email address: a quoted or dotted local part, then a domain name
 * or a bracketed IPv4 literal, with case ignored; null or empty text is false.
 */
using System.Text.RegularExpressions;

public class RegexUtilities {
	public static bool IsValidEmail(string strIn){
		if(string.IsNullOrEmpty(strIn)) return false;
		
		return Regex.IsMatch(strIn,
			@"^(?("")(""[^""]+?""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
			@"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$",
			RegexOptions.IgnoreCase);
	}
}
