/*
 * Form-encodes text with HttpUtility.UrlEncode, which turns spaces into plus signs.
 */
using System;
using System.Web;

namespace nsoftware.core.j2cs{
sealed class JavaUrlEncoder {
  internal static String Encode(String value) {
    String result = HttpUtility.UrlEncode(value);
    return result;
  }
}
} //package
